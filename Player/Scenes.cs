// The scene builders: each creates the objects a Unity scene of that name would hold, with the
// inspector values the scripts need. The menu scenes are here; the game scenes in GameScenes.cs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>
    /// Maps each menu scene name to the method that builds it; Main loads one of these names, Intro
    /// by default, so registration has to come first.
    /// </summary>
    public static void RegisterAll()
    {
        Engine.RegisterScene("Intro", Intro);
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("LoadingScreen", LoadingScreen);
        Engine.RegisterScene("Credits", Credits);
        RegisterGame();
    }

    /// <summary>Every binding the code reads, with a key and a joystick button or axis.</summary>
    public static InputManager.InputPair[] Bindings()
    {
        // A positive direction names its opposite as negative, as RIGHT names LEFT and UP names
        // DOWN; the opposite is then listed on its own with no negative and the same number.
        InputManager.InputPair P(string name, KeyCode key, int button, bool axis = false, string negative = "")
        {
            return new InputManager.InputPair(name, key, button, axis, negative);
        }
        // Submit and Cancel reuse the Return and Escape keys of ACCEPT and CANCEL, and the
        // arrow-key menu pairs share the numbers 6 and 7 with the OBJ pairs, so one key or number
        // serves both a game binding and a UI binding.
        return new[]
        {
            P("RIGHT", KeyCode.D, 1, true, "LEFT"), P("LEFT", KeyCode.A, 1, true),
            P("UP", KeyCode.W, 2, true, "DOWN"), P("DOWN", KeyCode.S, 2, true),
            P("DODGE/RUN", KeyCode.Space, 0), P("SHEATHE", KeyCode.Q, 3), P("AIM", KeyCode.Mouse1, 9, true),
            P("BLOCK", KeyCode.LeftShift, 4), P("LOCK", KeyCode.Tab, 8), P("CHANGE", KeyCode.R, 10),
            P("INTERACT", KeyCode.E, 2), P("ACCEPT", KeyCode.Return, 0), P("CANCEL", KeyCode.Escape, 1),
            P("PAUSE", KeyCode.P, 7), P("MAP", KeyCode.M, 6), P("TAB_L", KeyCode.Alpha1, 4), P("TAB_R", KeyCode.Alpha2, 5),
            P("USE", KeyCode.F, 2), P("OBJ_R", KeyCode.X, 6, true, "OBJ_L"), P("OBJ_L", KeyCode.Z, 6, true),
            P("OBJ_U", KeyCode.C, 7, true, "OBJ_D"), P("OBJ_D", KeyCode.V, 7, true),
            P("Submit", KeyCode.Return, 0), P("Cancel", KeyCode.Escape, 1),
            P("Horizontal", KeyCode.RightArrow, 6, true, "MenuLeft"), P("MenuLeft", KeyCode.LeftArrow, 6, true),
            P("Vertical", KeyCode.UpArrow, 7, true, "MenuDown"), P("MenuDown", KeyCode.DownArrow, 7, true),
        };
    }

    /// <summary>
    /// These clips fill the AudioManager's fx list in this order, with one step clip per cell type
    /// appended after them.
    /// </summary>
    static readonly string[] FxNames =
    {
        "BambooHit", "Load", "SelectionChange", "SavePoint", "SwordCut", "SwordClash", "SwingSmooth", "ArrowHit",
        "ArrowWound", "BowShot", "Shot", "Explosion", "SheatheKatana", "UnsheatheKatana", "Pick", "Death",
        "DoorOpen", "Heal", "Grunt",
    };

    /// <summary>The managers every scene holds: text, input, audio, graphics, system and the event system.</summary>
    public static Transform Managers()
    {
        // Builds one Managers root whose children each hold a manager; MainMenu and Credits call
        // it before building anything else of their own.
        var managers = Go("Managers").transform;
        Go("TextManager", managers).Add<TextManager>(t => t.menuTextFile = Resources.Load<TextAsset>("MenuTexts"));
        Go("InputManager", managers).Add<InputManager>(i => i.inputs = Bindings());
        var audio = Go("AudioManager", managers);
        // The AudioManager object carries two looping sources of its own, apart from the
        // AudioPlayer made below.
        audio.Add<AudioSource>(s => s.loop = true);
        audio.Add<AudioSource>(s => s.loop = true);
        // AudioPlayer is passed through Prefab with a source that does not play on awake, and the
        // manager receives it as audioPlayer.
        var player = Prefab(Go("AudioPlayer"));
        player.Add<AudioSource>(s => s.playOnAwake = false);
        // One mixer is shared: both groups point back at it and it is also the manager's
        // audioMixer.
        var mixer = new AudioMixer { name = "Mixer" };
        audio.Add<AudioManager>(a =>
        {
            a.audioMixer = mixer;
            a.audioMixerSFX = new AudioMixerGroup { name = "SFX", audioMixer = mixer };
            a.audioMixerSteps = new AudioMixerGroup { name = "Steps", audioMixer = mixer };
            a.audioPlayer = player;
            a.totalChannels = 16;
            a.music = new List<AudioClip> { Clip("MainTheme", 60), Clip("Fight", 30), Clip("Exploration", 60), Clip("Boss", 30) };
            a.fx = new List<AudioClip>();
            foreach (var n in FxNames) a.fx.Add(Clip(n, 0.5f));
            // Each CellType name gives one clip, named after the type with Step appended.
            foreach (var n in System.Enum.GetNames(typeof(StepSoundManager.CellType))) a.fx.Add(Clip(n + "Step", 0.2f));
            a.ambience = new List<AudioClip> { Clip("HeartbeatLOOP90bpm", 1), Clip("Wind", 20), Clip("Rain", 20), Clip("Night", 20) };
        });
        Go("GraphicManager", managers).Add<GraphicManager>();
        Go("SystemManager", managers).Add<SystemManager>(s =>
        {
            // Every icon an item or a key may name, as saved games name them.
            var icons = new List<Sprite>();
            foreach (var icon in new[] { "DefaultKey", "DefaultSKey", "KGATE", "Potion", "Bandage", "Whetstone", "Tea", "Quiver" }) icons.Add(Sprite(icon));
            // The icon list goes in through Set, by field name, rather than by direct assignment.
            Set(s, "loadedSprites", icons);
            s.noiseTexture = new Texture2D(8, 8) { name = "Noise" };
        });
        // The EventSystem and its CustomInputModule share one object, as Unity's event system
        // expects its input module beside it.
        var es = Go("EventSystem", managers).Add<EventSystem>();
        es.gameObject.Add<CustomInputModule>();
        return managers;
    }

    /// <summary>
    /// Objects made with the last argument true are cast to RectTransform further on, as in Credits
    /// and ScrollView.
    /// </summary>
    static Transform Canvas() { return Go("Canvas", null, default(Vector3), true).transform; }

    /// <summary>Two titles that fade in and out, then the main menu.</summary>
    static void Intro()
    {
        // Intro builds only an InputManager, without the rest of Managers.
        Go("InputManager").Add<InputManager>(i => i.inputs = Bindings());
        var canvas = Canvas();
        var titles = new List<Graphic>();
        // Each title is an image with a caption naming the same thing; the images reach Intro in
        // this order, StudioLogo first.
        foreach (var name in new[] { "StudioLogo", "GameTitle" })
        {
            var img = Img(canvas, name, name);
            Label(img.transform, "Caption", name);
            titles.Add(img);
        }
        Go("Intro").Add<Intro>(i => i.titles = titles.ToArray());
    }

    /// <summary>
    /// The loading screen holds a label and its script, and no managers.
    /// </summary>
    static void LoadingScreen()
    {
        var canvas = Canvas();
        Label(canvas, "Loading", "Loading...");
        Go("LoadingScreen").Add<LoadingScreen>();
    }

    static void Credits()
    {
        Managers();
        var canvas = Canvas();
        var panel = Go("Credits", canvas, default(Vector3), true);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(1280, 1400);
        Label(panel.transform, "Thanks", "Thanks for playing", "CREDITS");
        // BlackScreen is built after the panel, starts black and is handed to Credits as its
        // blackScreen.
        var black = Img(canvas, "BlackScreen");
        black.color = Color.black;
        panel.Add<Credits>(c => c.blackScreen = black);
    }

    /// <summary>
    /// Five buttons stacked 100 apart from y 200 down to -200 each call the MainMenu method they
    /// name; the load, options, gallery and exit panels are built under the same root and stored on
    /// the menu.
    /// </summary>
    static void MainMenu()
    {
        Managers();
        var canvas = Canvas();
        var root = Go("MainMenu", canvas, default(Vector3), true);
        var menu = root.Add<MainMenu>();

        var main = Go("Menu", root.transform, default(Vector3), true).transform;
        Button(main, "NewGame", new Vector3(0, 200), menu, "OnNewGame", null, "NEW_GAME");
        Button(main, "LoadGame", new Vector3(0, 100), menu, "OnLoadGame", null, "LOAD_GAME");
        Button(main, "Options", new Vector3(0, 0), menu, "OnOptions", null, "OPTIONS");
        Button(main, "Gallery", new Vector3(0, -100), menu, "OnGallery", null, "GALLERY");
        Button(main, "Exit", new Vector3(0, -200), menu, "OnExit", null, "EXIT");

        var load = SaveLoadPanel(root.transform);
        var options = OptionsPanel(root.transform);
        var gallery = GalleryPanel(root.transform);

        var exit = Go("Exit", root.transform, default(Vector3), true).transform;
        Label(exit, "Question", "", "EXIT_QUESTION", new Vector3(0, 100));
        // Only the exit dialog's Yes and No get a CancelTrigger, so Cancel on either one calls the
        // menu's OnCancel.
        CancelTo(Button(exit, "Yes", new Vector3(-100, 0), menu, "OnExitYes", null, "YES"), menu);
        CancelTo(Button(exit, "No", new Vector3(100, 0), menu, "OnExitNo", null, "NO"), menu);

        // The black FadeIn image is made after every panel and stored as the menu's fadeIn.
        var fade = Img(canvas, "FadeIn");
        fade.color = Color.black;
        menu.menu = main.gameObject;
        menu.load = load;
        menu.options = options;
        menu.gallery = gallery;
        menu.exit = exit.gameObject;
        menu.fadeIn = fade;
        MainCamera();
    }

    /// <summary>Wires Cancel on a button to the menu's OnCancel, as the scene's event trigger does.</summary>
    public static void CancelTo(Component button, Object menu)
    {
        // Adds a CancelTrigger with a persistent listener that calls the method named OnCancel on
        // menu whenever the trigger fires.
        button.gameObject.Add<CancelTrigger>().onCancel.AddPersistentListener(menu, "OnCancel");
    }

    /// <summary>The save and load list: a slot template, a new-save slot and the three confirmations.</summary>
    public static GameObject SaveLoadPanel(Transform parent)
    {
        // One panel serves both saving and loading: the load and save titles are both built and
        // stored on the SaveLoadMenu.
        var panel = Go("Load", parent, default(Vector3), true);
        var menu = panel.Add<SaveLoadMenu>();
        menu.titleLoad = Label(panel.transform, "TitleLoad", "", "LOAD_GAME").gameObject;
        menu.titleSave = Label(panel.transform, "TitleSave", "", "SAVE_GAME").gameObject;
        var view = Go("Scroll View", panel.transform, default(Vector3), true);
        view.Add<ScrollRect>();
        var content = Go("Content", view.transform, default(Vector3), true).transform;
        // ListLayout rewrites the children's y positions every LateUpdate, placing the active ones
        // at 0, -160, -320 in child order, so the y values given to Slot and NewSave below do not
        // hold.
        content.gameObject.Add<ListLayout>(l => l.spacing = 160);
        var slot = Go("Slot", content, new Vector3(0, 100), true);
        slot.Add<Image>();
        var slotButton = slot.Add<ButtonMultiTarget>();
        // The slot passes itself to ShowConfirmMessage, and its Delete button passes it to
        // ShowDeleteMessage, so each call receives the slot object.
        slotButton.onClick.AddPersistentListener(menu, "ShowConfirmMessage", slot);
        Label(slot.transform, "Info");
        Go("Screenshot", slot.transform, new Vector3(-200, 0), true).Add<RawImage>();
        Button(slot.transform, "Delete", new Vector3(300, 0), menu, "ShowDeleteMessage", slot, "DELETE");
        menu.slotTemplate = slot;
        var newSave = Go("NewSave", content, new Vector3(0, 200), true);
        newSave.Add<Image>();
        newSave.Add<ButtonMultiTarget>().onClick.AddPersistentListener(menu, "SaveNewSlot");
        Label(newSave.transform, "Text", "", "NEW_SAVE");
        menu.newSave = newSave;
        // End follows Slot and NewSave as the last child and carries the Ignore tag.
        var end = Go("End", content, default(Vector3), true);
        end.tag = "Ignore";
        // Navigation mode None keeps the scrollbar out of keyboard and joystick navigation.
        Go("Scrollbar", view.transform, new Vector3(400, 0), true).Add<Scrollbar>(s => s.navigation = new Navigation { mode = Navigation.Mode.None });
        // Save and load confirmations both answer Yes with SaveLoadSlot; the delete confirmation
        // answers with DeleteSlot.
        menu.saveMessage = Confirm(panel.transform, "SaveMessage", "SAVE_QUESTION", menu, "SaveLoadSlot");
        menu.loadMessage = Confirm(panel.transform, "LoadMessage", "LOAD_QUESTION", menu, "SaveLoadSlot");
        menu.deleteMessage = Confirm(panel.transform, "DeleteMessage", "DELETE_QUESTION", menu, "DeleteSlot");
        return panel;
    }

    /// <summary>
    /// Builds a dialog with its question label, a Yes button calling the given method and a No
    /// button calling HideConfirmMessage, all hidden until shown.
    /// </summary>
    static GameObject Confirm(Transform parent, string name, string textId, SaveLoadMenu menu, string yesMethod)
    {
        var box = Go(name, parent, default(Vector3), true);
        Label(box.transform, "Question", "", textId);
        Button(box.transform, "Yes", new Vector3(-100, -50), menu, yesMethod, null, "YES");
        Button(box.transform, "No", new Vector3(100, -50), menu, "HideConfirmMessage", null, "NO");
        box.SetActive(false);
        return box;
    }

    /// <summary>Controls, sound and graphics, each a sub-panel behind its tab button.</summary>
    public static GameObject OptionsPanel(Transform parent)
    {
        // Three tab buttons sit at x -300, 0 and 300; of the three sub-panels only ControlsPanel
        // is left active, so controls show first.
        var panel = Go("Options", parent, default(Vector3), true);
        var options = panel.Add<OptionsMenu>();
        Button(panel.transform, "Controls", new Vector3(-300, 300), options, "OnControls", null, "CONTROLS");
        Button(panel.transform, "Sound", new Vector3(0, 300), options, "OnSound", null, "SOUND");
        Button(panel.transform, "Graphics", new Vector3(300, 300), options, "OnGraphics", null, "GRAPHICS");

        var controls = Go("ControlsPanel", panel.transform, default(Vector3), true);
        var list = Go("List", controls.transform, new Vector3(0, 250), true).transform;
        list.gameObject.Add<ListLayout>(l => l.spacing = 40);
        // Action is the template row: its Name, Key and Joystick labels sit at x 0, 200 and 400,
        // and clicking the row passes the row to ChangeActionControl.
        var action = Go("Action", list, new Vector3(0, 200), true);
        action.Add<Image>();
        var actionButton = action.Add<ButtonMultiTarget>();
        actionButton.onClick.AddPersistentListener(options, "ChangeActionControl", action);
        Label(action.transform, "Name");
        Label(action.transform, "Key", "", null, new Vector3(200, 0));
        Label(action.transform, "Joystick", "", null, new Vector3(400, 0));
        options.controlAction = action;
        Button(controls.transform, "Reset", new Vector3(0, -300), options, "ResetControls", null, "RESET");
        // The press-key prompt is stored on the menu and starts hidden.
        options.pressKeyAlert = Label(controls.transform, "PressKey", "", "PRESS_KEY").gameObject;
        options.pressKeyAlert.SetActive(false);
        options.controls = controls;

        var sound = Go("SoundPanel", panel.transform, default(Vector3), true);
        string[] volumes = { "Master", "Music", "FX", "Ambience" };
        // One slider per volume, 100 apart from y 150, each calling Set<name>Volume; e.g. i = 2
        // gives FX at y -50 calling SetFXVolume.
        for (int i = 0; i < volumes.Length; i++)
            Slider(sound.transform, volumes[i], new Vector3(0, 150 - i * 100), options, "Set" + volumes[i] + "Volume");
        Button(sound.transform, "Reset", new Vector3(0, -300), options, "ResetAudio", null, "RESET");
        sound.SetActive(false);
        options.sound = sound;

        var graphics = Go("GraphicsPanel", panel.transform, default(Vector3), true);
        var dropdownGo = Go("Resolution", graphics.transform, new Vector3(0, 100), true);
        dropdownGo.Add<Image>();
        var dropdown = dropdownGo.Add<Dropdown>();
        dropdown.captionText = Label(dropdownGo.transform, "Label");
        // The resolution dropdown and the fullscreen toggle both call ApplySelectedResolution;
        // VSync calls ApplyVsync.
        dropdown.onValueChanged.AddPersistentListener(options, "ApplySelectedResolution");
        options.graphicResolution = dropdown;
        options.fullscreen = Toggle(graphics.transform, "Fullscreen", new Vector3(0, 0), options, "ApplySelectedResolution", true);
        options.vSync = Toggle(graphics.transform, "VSync", new Vector3(0, -100), options, "ApplyVsync", true);
        graphics.SetActive(false);
        options.graphics = graphics;
        return panel;
    }

    /// <summary>Art and Extra buttons in an auto-scrolled list, each opening a scroll view.</summary>
    static GameObject GalleryPanel(Transform parent)
    {
        // Art and Extra sit 200 apart, matching buttonDistance 200, with the down and up arrows
        // 200 below and above them, all at x -400.
        var panel = Go("Gallery", parent, default(Vector3), true);
        var gallery = panel.Add<GalleryMenu>();
        var content = Go("Options", panel.transform, new Vector3(-400, 0), true).transform;
        Button(content, "Art", new Vector3(0, 100), gallery, "OnArt", null, "ART").gameObject.Add<ButtonAutoScroll>();
        Button(content, "Extra", new Vector3(0, -100), gallery, "OnExtra", null, "EXTRA").gameObject.Add<ButtonAutoScroll>();
        var arrows = Go("Arrows", panel.transform, new Vector3(-400, 0), true).transform;
        Img(arrows, "Down", "ArrowDown", new Vector3(0, -200));
        Img(arrows, "Up", "ArrowUp", new Vector3(0, 200));
        panel.Add<AutoScrollController>(a =>
        {
            a.optionsContent = (RectTransform)content;
            a.optionsArrows = (RectTransform)arrows;
            a.buttonDistance = 200;
        });
        // Only the Extra view zooms and moves its pivot; neither view is given a flag, so no flag
        // scrolls are added here.
        gallery.art = ScrollView(panel.transform, "ArtView", "ArtPicture", false);
        gallery.extra = ScrollView(panel.transform, "ExtraView", "ExtraPicture", true);
        return panel;
    }

    /// <summary>A picture in a scroll view; with a flag, the view starts at its far corner once the flag is set.</summary>
    static GameObject ScrollView(Transform parent, string name, string picture, bool zoom, string flag = null)
    {
        // The content is twice the 800 by 600 viewport in each direction and becomes the
        // ScrollRect's content; the view starts inactive.
        var go = Go(name, parent, new Vector3(200, 0), true);
        go.Add<ScrollRect>();
        var viewport = Go("Viewport", go.transform, default(Vector3), true);
        ((RectTransform)viewport.transform).sizeDelta = new Vector2(800, 600);
        var content = Go("Content", viewport.transform, default(Vector3), true);
        ((RectTransform)content.transform).sizeDelta = new Vector2(1600, 1200);
        go.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
        Img(content.transform, "Picture", picture);
        go.Add<Scrollbar>();
        go.Add<ScrollViewControl>(s =>
        {
            s.speed = 400;
            s.useZoom = zoom;
            s.usePivot = zoom;
            // With a flag, a scroll to pivot (1, 1) is registered for that flag.
            if (flag != null) s.flagScrolls.Add(new ScrollViewControl.FlagScroll { flag = flag, pivot = new Vector2(1, 1) });
        });
        go.SetActive(false);
        return go;
    }
}
