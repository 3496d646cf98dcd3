/*
 * Maps named game actions to a keyboard key plus either a joystick button or a joystick axis, and
 * answers held, pressed, released and axis queries by those names. Defaults come from the
 * inspector-set inputs array. LoadConfiguration copies them into finalInputs and overlays the
 * bindings saved in Controls.conf. The Set methods change finalInputs only in memory until
 * SaveConfiguration writes it. LateUpdate records each action's held state for the next frame's
 * edge checks and tracks whether the gamepad was used last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class InputManager : MonoBehaviour {
    private const string SAVE_FILE = "/Controls.conf";

    /// <summary>
    /// One binding. button is an index into JOYSTICK_NAMES when isAxis is false and into AXIS_NAMES
    /// when it is true; negativeAxis names another binding that pulls GetAxis towards -1.
    /// </summary>
    [Serializable]
    public class InputPair
    {
        public string name;
        public KeyCode keyboard;
        public int button;
        public bool isAxis;
        public string negativeAxis;

        public InputPair(string name, KeyCode keyboard, int button, bool isAxis = false, string negativeAxis = "")
        {
            this.name = name;
            this.keyboard = keyboard;
            this.button = button;
            this.isAxis = isAxis;
            this.negativeAxis = negativeAxis;
        }

        /// <summary>
        /// Gives finalInputs its own instances, so rebinding never changes the defaults in inputs.
        /// </summary>
        public InputPair Copy()
        {
            return new InputPair(name, keyboard, button, isAxis, negativeAxis);
        }
    }

    public static InputManager Instance { get; private set; }

    public static string[] JOYSTICK_NAMES = new[] {"joystick button 0", "joystick button 1", "joystick button 2",
                                                    "joystick button 3", "joystick button 4", "joystick button 5",
                                                    "joystick button 6", "joystick button 7", "joystick button 8",
                                                    "joystick button 9", "joystick button 10", "joystick button 11",
                                                    "joystick button 12", "joystick button 13", "joystick button 14",
                                                    "joystick button 15", "joystick button 16", "joystick button 17",
                                                    "joystick button 18", "joystick button 19"};

    public static string[] AXIS_NAMES = new string[] { "Axis0", "Axis1", "Axis2", "Axis3", "Axis4", "Axis5", "Axis6",
                                                       "Axis7", "Axis8", "Axis9", "Axis10", "Axis11", "Axis12",
                                                       "Axis13", "Axis14", "Axis15", "Axis16", "Axis17", "Axis18",
                                                       "Axis19"};

    public InputPair[] inputs;

    public bool IsUsingGamepad { get; private set; }
    public bool playerViewAttacks;
    public bool simplifiedAttacks;
    /// <summary>
    /// Keyed by binding name. Every query method indexes it directly, so an unknown name throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, InputPair> finalInputs;
    /// <summary>
    /// Held state of each binding as of the last LateUpdate, used to find axis press and release
    /// edges.
    /// </summary>
    private Dictionary<string, bool> pastAxisValues;

    void Awake()
    {
        finalInputs = new Dictionary<string, InputPair>();
        pastAxisValues = new Dictionary<string, bool>();
        // LoadConfiguration always starts from the defaults, so finalInputs is only empty here
        // when inputs is empty and no saved binding was read.
        LoadConfiguration();
        if (finalInputs.Count < 1)
            ResetConfiguration();

        Instance = this;
        // Built once, in enum order. GetKeyCodeDown reads it, so that method can only be called
        // after this Awake has run.
        keycodeValues = new List<KeyCode>();
        foreach (var item in Enum.GetValues(typeof(KeyCode)))
        {
            keycodeValues.Add((KeyCode)item);
        }
    }
    private void LateUpdate()
    {
        foreach (KeyValuePair<string, InputPair> item in finalInputs)
        {
            // LateUpdate runs after every Update, so during the next frame's Updates this holds
            // the previous frame's state. It stores the result of GetInput, which includes the
            // keyboard key, not the axis alone.
            pastAxisValues[item.Value.name] = GetInput(item.Value.name);
        }

        KeyCode keyCodeDown = GetKeyCodeDown();
        // Joystick buttons 0 to 19 are taken as gamepad buttons. A mouse click or any other key
        // switches back to keyboard.
        bool isJoystickInput = keyCodeDown >= KeyCode.JoystickButton0 && keyCodeDown <= KeyCode.JoystickButton19;
        // When neither branch applies, for example on a frame with no new input, the flag keeps
        // its last value.
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || (!isJoystickInput && keyCodeDown != KeyCode.None))
            IsUsingGamepad = false;
        else if (isJoystickInput || GetAxisUsed() > -1)
            IsUsingGamepad = true;
    }

    public void ResetConfiguration()
    {
        SetDefaultInput();
        SaveConfiguration();
    }

    void SetDefaultInput()
    {
        finalInputs.Clear();
        // If two defaults share a name, only the first one is kept.
        foreach (InputPair item in inputs)
        {
            if (!finalInputs.ContainsKey(item.name))
                finalInputs.Add(item.name, item.Copy());
        }
    }

    public void SaveConfiguration()
    {
        string localPath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        using (Stream s = new FileStream(localPath, FileMode.OpenOrCreate))
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(s))
                {
                    // Layout: an Int32 count, then for each binding its name, key code as Int32,
                    // button index, isAxis and negativeAxis, then the two attack option bools.
                    // LoadConfiguration reads the same order.
                    writer.Write(finalInputs.Count);
                    foreach (KeyValuePair<string, InputPair> item in finalInputs)
                    {
                        writer.Write(item.Key);
                        writer.Write((int)item.Value.keyboard);
                        writer.Write(item.Value.button);
                        writer.Write(item.Value.isAxis);
                        writer.Write(item.Value.negativeAxis);
                    }
                    
                    writer.Write(playerViewAttacks);
                    writer.Write(simplifiedAttacks);
                }
                s.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                s.Close();
            }
        }
    }

    public void LoadConfiguration()
    {
        // Defaults are set first, so bindings missing from the file keep their default.
        SetDefaultInput();

        string localPath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        if (!File.Exists(localPath))
            return;

        using (Stream s = new FileStream(localPath, FileMode.Open))
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(s))
                {
                    int inputsLen = reader.ReadInt32();
                    for(int i = 0; i < inputsLen; i++)
                    {
                        var pair = new InputPair(reader.ReadString(), (KeyCode)reader.ReadInt32(), reader.ReadInt32(), reader.ReadBoolean(), reader.ReadString());
                        // Saved entries replace defaults by name; a name that isn't among the
                        // defaults is still added.
                        finalInputs[pair.name] = pair;
                    }
                    playerViewAttacks = reader.ReadBoolean();
                    simplifiedAttacks = reader.ReadBoolean();
                }
                s.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                s.Close();
                // Any read error resets everything to defaults and overwrites the file with them,
                // dropping the entries already read.
                ResetConfiguration();
            }
        }
    }
    
    public bool GetInput(string name)
    {
        InputPair input = finalInputs[name];
        bool keyBoard = Input.GetKey(input.keyboard);
        // An axis binding counts as held once the axis is past 0.01 in either direction.
        bool controller = !input.isAxis ? Input.GetKey(JOYSTICK_NAMES[input.button]) : Mathf.Abs(Input.GetAxis(AXIS_NAMES[input.button])) > 0.01f;
        return keyBoard || controller;
    }

    public float GetAxis(string name)
    {
        InputPair input = finalInputs[name];
        float val = 0f;

        if (input.isAxis)
            val = Input.GetAxis(AXIS_NAMES[input.button]);

        // The analog value wins when the axis is moved. Otherwise the digital inputs decide: +1
        // for this binding and -1 for the negative one, so holding both gives 0. For example,
        // holding only the negative key gives -1.
        if (Mathf.Abs(val) < 0.01f)
        {
            if (GetInput(name))
                val++;

            if (!string.IsNullOrEmpty(input.negativeAxis) && GetInput(input.negativeAxis))
                val--;
        }

        return val;
    }

    /// <summary>
    /// Works like GetAxis but reads the unsmoothed axis value.
    /// </summary>
    public float GetRawAxis(string name)
    {
        InputPair input = finalInputs[name];
        float val = 0f;

        if(input.isAxis)
            val = Input.GetAxisRaw(AXIS_NAMES[input.button]);

        if (Mathf.Abs(val) < 0.01f)
        {
            if (GetInput(name))
                val++;

            if (!string.IsNullOrEmpty(input.negativeAxis) && GetInput(input.negativeAxis))
                val--;
        }

        return val;
    }

    public bool GetInputDown(string name)
    {
        InputPair input = finalInputs[name];
        bool axis = false;
        if (input.isAxis)
        {
            bool axisState = Mathf.Abs(Input.GetAxis(AXIS_NAMES[input.button])) > 0.01f;
            // With no recorded state yet, an active axis counts as just pressed.
            if (pastAxisValues.ContainsKey(input.name))
            {
                bool pastState = pastAxisValues[input.name];
                axis = axisState && !pastState;
            }
            else
            {
                axis = axisState;
            }
        }
        // The button index names a joystick button only for bindings that are not axes.
        return Input.GetKeyDown(input.keyboard) || (!input.isAxis && Input.GetKeyDown(JOYSTICK_NAMES[input.button])) || axis;
    }

    public bool GetInputUp(string name)
    {
        InputPair input = finalInputs[name];
        bool axis = false;
        if (input.isAxis)
        {
            bool axisState = Mathf.Abs(Input.GetAxis(AXIS_NAMES[input.button])) > 0.01f;
            if (pastAxisValues.ContainsKey(input.name))
            {
                bool pastState = pastAxisValues[input.name];
                axis = !axisState && pastState;
            }
            else
            {
                // With no recorded state, a release can't be detected, so the axis part is false.
                axis = false;
            }
        }
        return Input.GetKeyUp(input.keyboard) || (!input.isAxis && Input.GetKeyUp(JOYSTICK_NAMES[input.button])) || axis;
    }

    public string GetInputLocalizedName(InputPair ip)
    {
        return TextManager.Instance.GetMenuText(ip.name);
    }

    /// <summary>
    /// Display labels for button indexes 0 to 9; any other index gives "Null".
    /// </summary>
    public string GetControllerButtonName(int n)
    {
        switch (n)
        {
            case 0: return "A";
            case 1: return "B";
            case 2: return "X";
            case 3: return "Y";
            case 4: return "LB";
            case 5: return "RB";
            case 6: return "Back";
            case 7: return "Start";
            case 8: return "LS Click";
            case 9: return "RS Click";
            default: return "Null";
        }
    }

    /// <summary>
    /// Display labels for the listed axis indexes; any other index gives "Null".
    /// </summary>
    public string GetControllerAxisName(int n)
    {
        switch (n)
        {
            case 1: return "LS Horizontal";
            case 2: return "LS Vertical";
            case 4: return "RS Horizontal";
            case 5: return "RS Vertical";
            case 6: return "D-Pad Horizontal";
            case 7: return "D-Pad Vertical";
            case 9: return "LT";
            case 10: return "RT";
            default: return "Null";
        }
    }

    public void SetKeyboardInput(string input, KeyCode key)
    {
        finalInputs[input].keyboard = key;
    }

    /// <summary>
    /// Switches the binding to a joystick button; the index must be within JOYSTICK_NAMES (0 to
    /// 19), or later queries throw.
    /// </summary>
    public void SetControllerButtonInput(string input, int index)
    {
        finalInputs[input].button = index;
        finalInputs[input].isAxis = false;
    }

    /// <summary>
    /// The same field holds the axis index, which must be within AXIS_NAMES.
    /// </summary>
    public void SetControllerAxisInput(string input, int index)
    {
        finalInputs[input].button = index;
        finalInputs[input].isAxis = true;
    }

    static List<KeyCode> keycodeValues;
    /// <summary>
    /// Returns the first key in enum order that went down this frame, or None if no key did.
    /// </summary>
    public static KeyCode GetKeyCodeDown()
    {
        for (int i = 0; i < keycodeValues.Count; i++)
        {
            KeyCode item = keycodeValues[i];
            if (Input.GetKeyDown(item))
            {
                return item;
            }
        }
        return KeyCode.None;
    }

    public static int GetAxisUsed()
    {
        int ret = -1;
        //Check all controller axis
        for (int i = 1; i < 12; i++)
        {
            // Scans Axis1 to Axis11 against a 0.5 threshold without stopping early, so the highest
            // moved index wins. With Axis2 and Axis5 both pushed it returns 5, and -1 means no
            // axis was moved.
            if (Mathf.Abs(Input.GetAxis(AXIS_NAMES[i])) > 0.5f)
            {
                ret = i;
            }
        }
        return ret;
    }
}
