/*
 * Runs the title screen's panel navigation, tracking one of the menu, load, options, gallery and
 * exit panels as current. Each button handler hides the current panel, shows its target, records
 * it as current, selects its first button and plays a click sound. Awake turns every child on,
 * because Unity runs Awake only on active objects. Start then hides all but the main menu and
 * fades the overlay out. OnExitNo returns to the main menu and raises a flag that LateUpdate
 * clears, so CanResume is false for the rest of that frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Panel that OnExitNo returns to and that CanResume compares against by name.
    /// </summary>
    public GameObject menu;
    public GameObject load;
    public GameObject options;
    public GameObject gallery;
    public GameObject exit;
    /// <summary>
    /// Overlay shown in Start and faded to full transparency.
    /// </summary>
    public Graphic fadeIn;

    /// <summary>
    /// Must be set before any handler runs, since each handler calls SetActive on it first; Start
    /// sets it to the menu.
    /// </summary>
    private GameObject currentPanel;
    /// <summary>
    /// True from a call to OnExitNo until LateUpdate of the same frame.
    /// </summary>
    private bool backSameFrame;

    public static MainMenu Instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Instance
        Instance = this;

        DataManager.ClearAllData();

        // Enable all menus
        for(int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Set menu and turn off others
        currentPanel = menu;
        if (load)
        {
            load.SetActive(false);
        }
        if (options)
        {
            options.SetActive(false);
        }
        if (gallery)
        {
            gallery.SetActive(false);
        }
        if (exit)
        {
            exit.SetActive(false);
        }

        // Select first button
        AutoSelectFirstButton();

        // Fade In
        fadeIn.gameObject.SetActive(true);
        // Fades alpha to 0 over one second; the third argument ignores Time.timeScale, so the fade
        // runs even while the game is paused.
        fadeIn.CrossFadeAlpha(0, 1, true);
    }

    private void LateUpdate()
    {
        if (backSameFrame)
        {
            backSameFrame = false;
        }
    }

    private void PlayButtonSound()
    {
        // Plays one unit toward negative z from the player; with no player instance, such as on
        // the title screen, it uses the fixed point (0, 1, -9).
        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance != null ? PlayerMovement.Instance.transform.position - Vector3.forward : new Vector3(0f, 1f, -9f));
    }

    /* HELPER METHODS */

    public bool CanResume()
    {
        // Panels are compared by name rather than by reference, and the result is false in the
        // frame a back action landed here.
        return !backSameFrame && currentPanel.name.Equals(menu.name);
    }

    public void OnCancel()
    {
        // Cancel from any panel goes straight back to the main menu.
        OnExitNo();
    }

    public void AutoSelectFirstButton()
    {
        if (currentPanel)
        {
            // Takes the first active Button found under the panel in hierarchy order.
            Button b = currentPanel.GetComponentInChildren<Button>();
            if (b != null)
            {
                b.Select();
            }
        }
    }

    /* BUTTON METHODS */

    public void OnNewGame()
    {
        PlayButtonSound();

        LoadingScreen.LoadScene("Game - Exterior");
    }

    public void OnLoadGame()
    {
        // The load panel is not activated here; ActivateSaveLoadMenu(false) below shows the
        // save/load menu in load mode.
        currentPanel.SetActive(false);
        currentPanel = load;

        SaveLoadMenu.Instance.ActivateSaveLoadMenu(false);

        AutoSelectFirstButton();
        PlayButtonSound();
    }

    public void OnOptions()
    {
        currentPanel.SetActive(false);
        options.SetActive(true);
        currentPanel = options;

        AutoSelectFirstButton();
        PlayButtonSound();
    }

    public void OnGallery()
    {
        currentPanel.SetActive(false);
        gallery.SetActive(true);
        currentPanel = gallery;

        AutoSelectFirstButton();
        PlayButtonSound();
    }

    public void OnExit()
    {
        currentPanel.SetActive(false);
        exit.SetActive(true);
        currentPanel = exit;

        AutoSelectFirstButton();
        PlayButtonSound();
    }

    public void OnExitYes()
    {
        PlayButtonSound();
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    public void OnExitNo()
    {
        // Raised before switching so CanResume stays false for the rest of this frame.
        backSameFrame = true;

        currentPanel.SetActive(false);
        menu.SetActive(true);
        currentPanel = menu;

        AutoSelectFirstButton();
        PlayButtonSound();
    }
}
