/*
 * Runs the in-game pause screen, whose inventory, load, options and exit panels share one
 * current-panel slot. The tab button of the shown tab is tinted red and the previous one reset to
 * white, tracked through lastSelectable. After the first tenth of a second of a level, every
 * re-enable resets to the inventory tab, and every disable hides the current panel. Update lets
 * TAB_R step from inventory to options to exit, and TAB_L step from options back to inventory.
 * OnExitNo returns to inventory and raises a flag that LateUpdate clears, so CanResume is false
 * for the rest of that frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public GameObject inventory;
    public GameObject load;
    public GameObject options;
    public GameObject exit;

    private GameObject currentPanel;
    /// <summary>
    /// The tab button currently tinted red.
    /// </summary>
    private Selectable lastSelectable;
    private bool backSameFrame;

    public static PauseMenu Instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Instance
        Instance = this;

        // Activate inter menus
        for (int i = 0; i < transform.childCount; i++)
        {
            // Enables every child so their scripts run Awake; Start hides them again.
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    private void Start()
    {
        // The first active Button under the menu is treated as the inventory tab.
        lastSelectable = GetComponentInChildren<Button>();
        lastSelectable.targetGraphic.color = Color.red;

        // Set inventory and turn off others
        currentPanel = inventory;
        if (load)
        {
            load.SetActive(false);
        }
        if (options)
        {
            options.SetActive(false);
        }
        if (exit)
        {
            exit.SetActive(false);
        }
    }
    private void OnEnable()
    {
        // Skips the reset on the enable that happens while the level loads, before Start has run;
        // Start performs the setup then.
        if (Time.timeSinceLevelLoad > 0.1f)
        {
            if (currentPanel != null)
            {
                currentPanel.SetActive(false);
            }
            inventory.SetActive(true);
            currentPanel = inventory;

            if (lastSelectable != null)
            {
                lastSelectable.targetGraphic.color = Color.white;
            }
            lastSelectable = GetComponentInChildren<Button>();
            lastSelectable.targetGraphic.color = Color.red;
        }
    }

    private void OnDisable()
    {
        // Same load-time guard as OnEnable.
        if (Time.timeSinceLevelLoad > 0.1f && currentPanel != null)
        {
            currentPanel.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        float axis = 0f;
        // Pressing both tabs in one frame sums to zero and does nothing.
        if (InputManager.Instance.GetInputDown("TAB_R"))
        {
            axis += 1f;
        }
        if(InputManager.Instance.GetInputDown("TAB_L"))
        {
            axis -= 1f;
        }

        if(!Mathf.Approximately(axis, 0))
        {
            // Index 0 is taken as the inventory tab and index 1 as the options tab.
            Selectable[] selectables = GetComponentsInChildren<Button>();

            if(axis > 0f)
            {
                if(currentPanel == inventory)
                {
                    OnOptions(selectables[1]);
                }
                else if(currentPanel == options)
                {
                    // Moving to exit does not change the tab tint.
                    OnExit();
                }
            }
            else
            {
                if (currentPanel == options)
                {
                    OnInventory(selectables[0]);
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (backSameFrame)
        {
            backSameFrame = false;
        }
    }

    /* HELPER METHODS */

    public bool CanResume()
    {
        return !backSameFrame;
    }

    public void OnCancel()
    {
        OnExitNo();
    }

    public void AutoSelectFirstButton()
    {
        if (currentPanel)
        {
            Button b = currentPanel.GetComponentInChildren<Button>();
            if (b != null)
            {
                b.Select();
            }
        }
        else
        {
            // With no current panel, focus falls back to the first Button on the whole menu.
            GetComponentInChildren<Button>().Select();
        }
    }

    /* BUTTON METHODS */

    public void OnInventory(Selectable s)
    {
        // Moves the red tint from the previous tab button to this one.
        lastSelectable.targetGraphic.color = Color.white;
        s.targetGraphic.color = Color.red;
        lastSelectable = s;

        if(currentPanel)
        {
            currentPanel.SetActive(false);
        }
        inventory.SetActive(true);
        currentPanel = inventory;

        AutoSelectFirstButton();
    }

    public void OnLoadGame()
    {
        if (currentPanel)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = load;

        // Load mode also pauses the game through SystemManager inside ActivateSaveLoadMenu.
        SaveLoadMenu.Instance.ActivateSaveLoadMenu(false);

        AutoSelectFirstButton();

        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance.transform.position);
    }

    public void OnOptions(Selectable s)
    {
        lastSelectable.targetGraphic.color = Color.white;
        s.targetGraphic.color = Color.red;
        lastSelectable = s;

        if (currentPanel)
        {
            currentPanel.SetActive(false);
        }
        options.SetActive(true);
        currentPanel = options;

        AutoSelectFirstButton();
    }

    public void OnExit()
    {
        if (currentPanel)
        {
            currentPanel.SetActive(false);
        }
        exit.SetActive(true);
        currentPanel = exit;

        AutoSelectFirstButton();

        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance.transform.position);
    }

    public void OnExitYes()
    {
        LoadingScreen.LoadScene("MainMenu");

        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance.transform.position);
    }

    public void OnExitNo()
    {
        lastSelectable.targetGraphic.color = Color.white;
        // Resets the tint to the first button, the inventory tab.
        lastSelectable = GetComponentInChildren<Button>();
        lastSelectable.targetGraphic.color = Color.red;

        // Raised before switching, so CanResume stays false for the rest of this frame.
        backSameFrame = true;
        if (currentPanel)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = inventory;
        currentPanel.SetActive(true);

        AutoSelectFirstButton();

        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance.transform.position);
    }
}
