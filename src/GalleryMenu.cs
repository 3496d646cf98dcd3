/*
 * Switches between two gallery panels and hands focus between them and the scrolling option list.
 * Opening a panel disables the list's buttons and selects the panel's first Selectable. Cancel
 * closes an open panel and re-enables the list at the stored index, or leaves the menu when no
 * panel is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryMenu : MonoBehaviour
{
    public GameObject art;
    public GameObject extra;

    private GameObject currentPanel;
    /// <summary>
    /// Index of the option that opened the current panel (0 for art, 1 for extra), passed back to
    /// EnableButtons on cancel.
    /// </summary>
    private int optionsIndex;
    private bool insideSubMenu = false;

    // Use this for initialization
    void Start()
    {
        currentPanel = art;
    }

    private void Update()
    {
        if (Input.GetButtonDown("Cancel")) OnCancel();
    }

    private void OnCancel()
    {
        if (insideSubMenu)
        {
            AutoScrollController.Current.EnableButtons(optionsIndex);
            insideSubMenu = false;
            currentPanel.SetActive(false);
        }
        else MainMenu.Instance.OnExitNo();
    }

    private void AutoSelectFirst()
    {
        AutoScrollController.Current.DisableButtons();
        insideSubMenu = true;
        Selectable s = currentPanel.GetComponentInChildren<Selectable>();
        if (s != null) s.Select();
    }

    public void OnArt()
    {
        currentPanel.SetActive(false);
        art.SetActive(true);
        currentPanel = art;
        optionsIndex = 0;
        AutoSelectFirst();
    }

    public void OnExtra()
    {
        currentPanel.SetActive(false);
        extra.SetActive(true);
        currentPanel = extra;
        optionsIndex = 1;
        AutoSelectFirst();
    }
}
