/*
 * Builds and drives the options screen, which has controls, sound and graphics sub-panels. Start
 * fills the resolution drop-down with one entry per distinct width×height from Screen.resolutions,
 * keeping each entry's index into that array. It restores fullscreen, resolution and vsync from
 * GraphicManager, and builds one row per input action by cloning a template. Rebinding takes two
 * steps: a row calls ChangeActionControl, then Update waits for the next key, controller button or
 * axis. It stores that through InputManager, refreshes the row and saves. Cancel leaves a
 * sub-panel first, then hands back to MainMenu or PauseMenu, whichever exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    public Dropdown graphicResolution;
    public Toggle fullscreen;
    public Toggle vSync;
    public GameObject controls;
    public GameObject sound;
    public GameObject graphics;
    /// <summary>
    /// Shown while a rebinding waits for input.
    /// </summary>
    public GameObject pressKeyAlert;
    /// <summary>
    /// Row template; it is kept inactive except while UpdateControls clones it, so the clones start
    /// active.
    /// </summary>
    public GameObject controlAction;

    /// <summary>
    /// Rows made by the last UpdateControls call, which destroys and rebuilds them all.
    /// </summary>
    private List<GameObject> controlActions;
    /// <summary>
    /// Row waiting for a new binding, or null when none is pending; its name is the action key used
    /// with InputManager.
    /// </summary>
    private GameObject selectedControl;

    private GameObject currentPanel;
    private Resolution[] resolutions;
    // For each drop-down option, the index of its resolution in Screen.resolutions.
    private List<int> resolutionIndexes = new List<int>();

    /// <summary>
    /// True only in the frame a row was clicked. Update skips capture in that frame, so the press
    /// that clicked the row is not taken as the binding.
    /// </summary>
    private bool changeControlFrame;

    public static OptionsMenu Instance
    {
        get;
        private set;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Instance
        Instance = this;

        currentPanel = controls;
        // Screen.resolutions can list the same size several times, such as once per refresh rate,
        // so sizes are de-duplicated through the set below.
        resolutions = Screen.resolutions;

        List<Dropdown.OptionData> graphicResolutions = new List<Dropdown.OptionData>();

        HashSet<string> resolutionSet = new HashSet<string>();

        int currentResolutionIndex = 0;

        for(int i = 0;  i < resolutions.Length; i++)
        {
            Resolution resolution = resolutions[i];
            string option = resolution.width + "x" + resolution.height;

            // Example: for [1280x720@60, 1280x720@144, 1920x1080@60] the options become "1280x720"
            // and "1920x1080", and resolutionIndexes becomes [0, 2].
            if (resolutionSet.Contains(option))
            {
                continue;
            }
            else
            {
                resolutionSet.Add(option);
                Dropdown.OptionData optionData = new Dropdown.OptionData(option);
                graphicResolutions.Add(optionData);
                resolutionIndexes.Add(i);
            }

            // Reached only for newly added sizes, so Count - 1 is the drop-down position. In the
            // example above, a current 1920x1080 gives position 1.
            if(resolution.width == Screen.currentResolution.width && resolution.height == Screen.currentResolution.height)
            {
                currentResolutionIndex = resolutionIndexes.Count - 1;
            }
        }

        graphicResolution.ClearOptions();
        graphicResolution.AddOptions(graphicResolutions);
        // Set before the resolution below is applied, which saves the toggle's value too.
        fullscreen.isOn = GraphicManager.Instance.fullscreen;
        // Defaults the selection to the current screen size.
        graphicResolution.value = currentResolutionIndex;

        int currentResolution = GraphicManager.Instance.resolution;
        // A saved value above -1 is an index into Screen.resolutions; IndexOf maps it back to its
        // drop-down position before the resolution is applied.
        if (currentResolution > -1)
        {
            graphicResolution.value = resolutionIndexes.IndexOf(currentResolution);
            ApplySelectedResolution();
        }

        vSync.isOn = GraphicManager.Instance.vSync;

        controlActions = new List<GameObject>();
        UpdateControls();
    }

    public void UpdateControls()
    {
        // Destroy is deferred to the end of the frame, so old rows briefly coexist with the new
        // ones.
        foreach (GameObject g in controlActions)
        {
            Destroy(g);
        }
        controlActions.Clear();

        controlAction.SetActive(true);
        string BUTTON = "Button";
        string AXIS = "Axis";
        foreach (KeyValuePair<string, InputManager.InputPair> pair in InputManager.Instance.finalInputs)
        {
            InputManager.InputPair input = pair.Value;
            GameObject newAction = Instantiate(controlAction);
            // The row is named after the action key; ChangeActionControl and Update later pass
            // selectedControl.name back to InputManager.
            newAction.name = pair.Key;
            newAction.transform.SetParent(controlAction.transform.parent);
            // Scale is reset to one after reparenting, so the clone matches its siblings under the
            // layout.
            newAction.transform.localScale = Vector3.one;

            // Texts are taken in hierarchy order: action label, keyboard key, then controller
            // binding.
            Text[] texts = newAction.GetComponentsInChildren<Text>();
            texts[0].text = TextManager.Instance.GetMenuText(pair.Key);
            texts[1].text = input.keyboard.ToString();

            if (input.isAxis)
            {
                // Produces text such as "Axis 3 (name)", where the name comes from InputManager.
                texts[2].text = AXIS + " " + pair.Value.button + " (" + InputManager.Instance.GetControllerAxisName(pair.Value.button) + ")";
            }
            else
            {
                texts[2].text = BUTTON + " " + pair.Value.button + " (" + InputManager.Instance.GetControllerButtonName(pair.Value.button) + ")";
            }

            controlActions.Add(newAction);
        }
        controlAction.SetActive(false);

        // Puts focus on the first row so controller navigation has a starting point.
        controlActions[0].GetComponentInChildren<Selectable>().Select();
    }

    private void UpdateLastControl()
    {
        string BUTTON = "Button";
        string AXIS = "Axis";
        foreach (KeyValuePair<string, InputManager.InputPair> pair in InputManager.Instance.finalInputs)
        {
            // Rewrites the texts of only the clicked row, in the same format as UpdateControls,
            // without rebuilding the list.
            if (pair.Key.Contains(selectedControl.name))
            {
                InputManager.InputPair input = pair.Value;
                GameObject action = selectedControl;
                Text[] texts = action.GetComponentsInChildren<Text>();
                texts[0].text = TextManager.Instance.GetMenuText(pair.Key);
                texts[1].text = input.keyboard.ToString();
                if (input.isAxis)
                {
                    texts[2].text = AXIS + " " + pair.Value.button + " (" + InputManager.Instance.GetControllerAxisName(pair.Value.button) + ")";
                }
                else
                {
                    texts[2].text = BUTTON + " " + pair.Value.button  + " (" + InputManager.Instance.GetControllerButtonName(pair.Value.button) + ")";
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Capture mode: it starts on the frame after a row is clicked and lasts until some input
        // arrives.
        if (selectedControl != null && !changeControlFrame)
        {
            pressKeyAlert.SetActive(true);

            // -1 means no axis moved, as the checks below treat it.
            int axisPressed = InputManager.GetAxisUsed();
            KeyCode pressedKey = InputManager.GetKeyCodeDown();
            string pressedKeyName = pressedKey.ToString();

            if (pressedKey != KeyCode.None || axisPressed > -1)
            {
                // Controller buttons arrive as KeyCode names such as "JoystickButton5" or
                // "Joystick1Button5". The text after "Button" (6 characters) is the button number,
                // here 5. Buttons are checked before axes, and the keyboard comes last.
                int buttonIndex = pressedKeyName.IndexOf("Button");
                if (buttonIndex > -1)
                {
                    InputManager.Instance.SetControllerButtonInput(selectedControl.name, int.Parse(pressedKeyName.Substring(buttonIndex + 6)));
                }
                else if(axisPressed > -1)
                {
                    InputManager.Instance.SetControllerAxisInput(selectedControl.name, axisPressed);
                }
                else
                {
                    InputManager.Instance.SetKeyboardInput(selectedControl.name, pressedKey);
                }
                UpdateLastControl();


                pressKeyAlert.SetActive(false);
                // Saved right after each single change, then capture ends.
                InputManager.Instance.SaveConfiguration();
                selectedControl = null;
            }
        }
        else if(Input.GetButtonDown("Cancel"))
        {
            OnCancel();
        }
        // Cleared every frame, so a click's suppression lasts exactly one frame.
        changeControlFrame = false;
    }

    private void PlayButtonSound()
    {
        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance != null ? PlayerMovement.Instance.transform.position - Vector3.forward : new Vector3(0f, 1f, -9f));
    }

    /* HELPER METHODS */

    public bool insideSubMenu;

    private void OnCancel()
    {
        // Inside a sub-panel, Cancel hides it and focuses the first active Button on the options
        // screen instead of leaving the screen.
        if (insideSubMenu)
        {
            insideSubMenu = false;
            currentPanel.SetActive(false);
            Button b = GetComponentInChildren<Button>();
            b.Select();

            PlayButtonSound();
        }
        else if (MainMenu.Instance)
        {
            MainMenu.Instance.OnExitNo();
        }
        else if (PauseMenu.Instance)
        {
            PauseMenu.Instance.OnExitNo();
        }
    }

    private void AutoSelectFirst()
    {
        // Marks that the next Cancel should close this sub-panel.
        insideSubMenu = true;
        // Selectable rather than Button, so a slider, toggle or drop-down can take focus first.
        Selectable b = currentPanel.GetComponentInChildren<Selectable>();
        if (b != null)
        {
            b.Select();
        }
    }

    /* BUTTON METHODS */

    public void OnControls()
    {
        currentPanel.SetActive(false);
        controls.SetActive(true);
        currentPanel = controls;

        AutoSelectFirst();
        PlayButtonSound();
    }

    public void OnSound()
    {
        currentPanel.SetActive(false);
        sound.SetActive(true);

        // The four sliders are taken in hierarchy order as master, music, fx and ambience.
        Slider[] sliders = sound.GetComponentsInChildren<Slider>();
        sliders[0].value = AudioManager.Instance.masterVolume;
        sliders[1].value = AudioManager.Instance.musicVolume;
        sliders[2].value = AudioManager.Instance.fxVolume;
        sliders[3].value = AudioManager.Instance.ambienceVolume;

        currentPanel = sound;

        AutoSelectFirst();
        PlayButtonSound();
    }

    public void OnGraphics()
    {
        currentPanel.SetActive(false);
        graphics.SetActive(true);
        currentPanel = graphics;

        AutoSelectFirst();
        PlayButtonSound();
    }

    public void ApplySelectedResolution()
    {
        // Maps the drop-down position back to Screen.resolutions. In the earlier example, position
        // 1 gives index 2.
        GraphicManager.Instance.ApplyResolution(resolutionIndexes[graphicResolution.value], fullscreen.isOn);

        PlayButtonSound();
    }

    public void ApplyVsync()
    {
        GraphicManager.Instance.ApplyVsync(vSync.isOn);
        PlayButtonSound();
    }

    public void ChangeActionControl(GameObject action)
    {
        // Capture begins next frame, because changeControlFrame blocks it in this one.
        selectedControl = action;
        changeControlFrame = true;
        PlayButtonSound();
    }

    public void ResetControls()
    {
        InputManager.Instance.ResetConfiguration();
        // Drops any pending rebinding before the rows are rebuilt.
        selectedControl = null;

        UpdateControls();
        PlayButtonSound();
    }

    public void ResetAudio()
    {
        AudioManager.Instance.ResetConfiguration();
        // OnSound reloads the sliders from the reset values.
        OnSound();
    }

    public void SetMasterVolume(Slider sl)
    {
        // normalizedValue maps the slider to 0–1 whatever its range. For example, 5 on a 0–10
        // slider gives 0.5. Each change is applied and saved at once.
        AudioManager.Instance.masterVolume = sl.normalizedValue;
        AudioManager.Instance.SetVolumes();
        AudioManager.Instance.SaveConfiguration();
    }

    public void SetMusicVolume(Slider sl)
    {
        AudioManager.Instance.musicVolume = sl.normalizedValue;
        AudioManager.Instance.SetVolumes();
        AudioManager.Instance.SaveConfiguration();
    }

    public void SetFXVolume(Slider sl)
    {
        AudioManager.Instance.fxVolume = sl.normalizedValue;
        AudioManager.Instance.SetVolumes();
        AudioManager.Instance.SaveConfiguration();
    }

    public void SetAmbienceVolume(Slider sl)
    {
        AudioManager.Instance.ambienceVolume = sl.normalizedValue;
        AudioManager.Instance.SetVolumes();
        AudioManager.Instance.SaveConfiguration();
    }
}
