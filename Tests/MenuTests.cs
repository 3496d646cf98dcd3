/*
 * Plays the intro, the main menu, the gallery, the options panels and the credits through key,
 * joystick, axis and scroll input, and checks selections, panel visibility, renderer alpha and
 * color, and the engine log. Each test begins with Game.Start on a fresh save folder. The settings
 * tests then call Game.Restart, which keeps that folder, so any value that comes back after a
 * restart was read from the save.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Reads the CanvasRenderer's alpha rather than the Graphic's color, so fades applied on the
    /// renderer show up.
    /// </summary>
    static float Alpha(string path) { return Game.Find(path).GetComponent<Graphic>().canvasRenderer.GetAlpha(); }

    [Fact]
    public void IntroFadesEachTitleThenLoadsTheMainMenu()
    {
        Game.Start("Intro");
        Game.Wait(1.2f);
        Assert.True(Alpha("StudioLogo") > 0.9f);
        Assert.Equal(0f, Alpha("GameTitle"));
        // Space moves the intro on. At 1.2 seconds the logo was nearly opaque and the title
        // unstarted; 1.5 seconds after the tap the title is past 0.3 alpha, and 4 seconds after
        // that the main menu is active, reached through the loading screen.
        Game.Tap(KeyCode.Space);
        Game.Wait(1.5f);
        Assert.True(Alpha("GameTitle") > 0.3f);
        Game.Wait(4);
        Assert.Equal("MainMenu", Game.Scene);
        Assert.Contains("[scene] LoadingScreen", Game.Log);
    }

    [Fact]
    public void MenuTextsFollowTheSteamLanguageThenTheSystemLanguage()
    {
        // The process-wide UI culture is saved here and put back in finally, so later tests see
        // the original.
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            // The Steam language wins over an en-US system culture.
            Game.Start("MainMenu", "spanish");
            Game.Wait(0.1f);
            Assert.Equal("Nueva partida", Game.Find("NewGame/Text").GetComponent<Text>().text);

            CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
            // With no Steam language given, Game.Start removes the variable, leaving the es-ES
            // culture to choose Spanish; the fr-FR run below gets English.
            Game.Start("MainMenu");
            Game.Wait(0.1f);
            Assert.Equal("Nueva partida", Game.Find("NewGame/Text").GetComponent<Text>().text);

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Game.Start("MainMenu");
            Game.Wait(0.1f);
            Assert.Equal("New Game", Game.Find("NewGame/Text").GetComponent<Text>().text);

            // Menu texts saved with Windows line endings, blank line included, read the same.
            var manager = TextManager.Instance;
            // Destroy takes effect at the end of the frame, so the wait lets the old manager go
            // before a new one is added to the same object.
            Object.Destroy(manager);
            Game.Wait(0.1f);
            // The new component gets the same menu text with every line ending turned to CRLF plus
            // a trailing blank line. The field is set right after AddComponent, before the wait
            // runs a frame.
            manager.gameObject.AddComponent<TextManager>().menuTextFile = new TextAsset(manager.menuTextFile.text.Replace("\n", "\r\n") + "\r\n");
            Game.Wait(0.1f);
            Assert.NotEqual(manager, TextManager.Instance);
            Assert.Equal("New Game", TextManager.Instance.GetMenuText("NEW_GAME"));
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }

    [Fact]
    public void ArrowsMoveTheSelectionReturnOpensAPanelAndCancelComesBack()
    {
        Game.Start("MainMenu");
        Game.Wait(0.2f);
        Assert.Equal("NewGame", Game.Selected);
        var label = Game.Find("NewGame/Text").GetComponent<Graphic>();
        var colors = Game.Find("Menu/NewGame").GetComponent<Button>().colors;
        // The Button's color tint reaches its target over time; the 0.3 second waits let it arrive
        // before the label color is compared.
        Game.Wait(0.3f);
        Assert.Equal(colors.selectedColor * colors.colorMultiplier, label.canvasRenderer.GetColor());
        Game.Tap(KeyCode.DownArrow);
        Assert.Equal("LoadGame", Game.Selected);
        Game.Wait(0.3f);
        Assert.Equal(colors.normalColor * colors.colorMultiplier, label.canvasRenderer.GetColor());
        Game.Tap(KeyCode.Return);
        Game.Wait(0.2f);
        Assert.True(Game.Find("MainMenu/Load").activeInHierarchy);
        Assert.False(Game.Find("MainMenu/Menu").activeSelf);
        Game.Tap(KeyCode.Escape);
        Game.Wait(0.2f);
        Assert.True(Game.Find("MainMenu/Menu").activeInHierarchy);
        Assert.Equal("NewGame", Game.Selected);
    }
}

public class MenuPanelTests
{
    static bool Active(string path) { return Game.Find(path).activeInHierarchy; }

    [Fact]
    public void EachMainMenuButtonOpensItsPanelAndExitYesQuits()
    {
        Game.Start("MainMenu");
        Game.Wait(0.3f);
        // Two steps down reach Options, and four reach Exit, whose panel selects Yes first.
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.True(Active("MainMenu/Options"));
        Game.Press(KeyCode.Escape);
        Assert.True(Active("MainMenu/Menu"));
        Assert.Equal("NewGame", Game.Selected);
        for (int i = 0; i < 4; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.True(Active("MainMenu/Exit"));
        Assert.Equal("Yes", Game.Selected);
        Game.Press(KeyCode.Escape);
        Assert.True(Active("MainMenu/Menu"));
        for (int i = 0; i < 4; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        // The second Return presses Yes, which requests a quit and logs it.
        Game.Press(KeyCode.Return);
        Assert.True(Engine.QuitRequested);
        Assert.Contains("[quit]", Game.Log);
    }

    [Fact]
    public void GalleryCancelClosesTheSubPanelThenLeavesAndTheExtraViewPansAndZooms()
    {
        Game.Start("MainMenu");
        Game.Wait(0.3f);
        // Three steps down reach the gallery button; inside the gallery, one step down moves from
        // Art to Extra.
        for (int i = 0; i < 3; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal("Art", Game.Selected);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.True(Active("Gallery/ExtraView"));
        Assert.False(Game.Find("Gallery/Options/Art").GetComponent<UnityEngine.UI.Button>().interactable);
        var content = (RectTransform)Game.Find("ExtraView/Viewport/Content").transform;
        Vector2 pivot = content.pivot;
        Vector3 scale = content.localScale;
        // Holding D for 0.3 seconds pans the content, seen as its pivot moving right; one upward
        // scroll changes its scale.
        Engine.SetKey(KeyCode.D, true);
        Game.Wait(0.3f);
        Engine.SetKey(KeyCode.D, false);
        Engine.SetScroll(new Vector2(0, 1));
        Game.Wait(0.1f);
        Assert.True(content.pivot.x > pivot.x);
        Assert.NotEqual(scale, content.localScale);
        Game.Press(KeyCode.Escape);
        Assert.False(Active("Gallery/ExtraView"));
        // The first Escape only closes the view and returns the selection to Extra; the second
        // leaves the gallery.
        Assert.Equal("Extra", Game.Selected);
        Game.Press(KeyCode.Escape);
        Assert.True(Active("MainMenu/Menu"));
    }

    static void OpenOptions()
    {
        // Waits 0.3 seconds for the main menu to take input, then opens Options, the third button.
        // Callers find RIGHT selected when it returns.
        Game.Wait(0.3f);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Game.Wait(0.2f);
    }

    [Fact]
    public void ARebindingShowsIsSavedAndHoldsAfterARestartUntilReset()
    {
        Game.Start("MainMenu");
        OpenOptions();
        Assert.Equal("RIGHT", Game.Selected);
        Assert.Equal("Axis 1 (LS Horizontal)", Game.Find("List/RIGHT/Joystick").GetComponent<UnityEngine.UI.Text>().text);
        // Return on an entry shows the PressKey prompt, and the next input becomes that entry's
        // binding.
        Game.Press(KeyCode.Return);
        Assert.True(Active("ControlsPanel/PressKey"));
        Game.Press(KeyCode.K);
        Assert.Equal("K", Game.Find("List/RIGHT/Key").GetComponent<UnityEngine.UI.Text>().text);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Engine.SetKey(KeyCode.JoystickButton5, true);
        // The joystick button is held for 0.2 seconds of frames before release.
        Game.Wait(0.2f);
        Engine.SetKey(KeyCode.JoystickButton5, false);
        Assert.Equal("Button 5 (RB)", Game.Find("List/LEFT/Joystick").GetComponent<UnityEngine.UI.Text>().text);
        for (int i = 0; i < 40 && Game.Selected != "Horizontal"; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        // Pushing axis 6 positive binds it; the entry's name then reads Menu right.
        Engine.SetAxis("Axis6", 1);
        Game.Wait(0.2f);
        Engine.SetAxis("Axis6", 0);
        Assert.Equal("Menu right", Game.Find("List/Horizontal/Name").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("Axis 6 (D-Pad Horizontal)", Game.Find("List/Horizontal/Joystick").GetComponent<UnityEngine.UI.Text>().text);
        // Joystick button 6 is not axis 6: pressing it presses no binding on that axis.
        Engine.SetKey(KeyCode.JoystickButton6, true);
        // Single frames are used, so GetInputDown is checked on the press frame and GetInputUp on
        // the release frame.
        Engine.Frame();
        Assert.False(InputManager.Instance.GetInputDown("Horizontal") || InputManager.Instance.GetInputDown("OBJ_R"));
        Engine.SetKey(KeyCode.JoystickButton6, false);
        Engine.Frame();
        Assert.False(InputManager.Instance.GetInputUp("Horizontal") || InputManager.Instance.GetInputUp("OBJ_R"));

        // RIGHT on keyboard K and LEFT on joystick button 5 must come back before the options
        // panel is opened again.
        Game.Restart("MainMenu");
        Game.Wait(0.2f);
        Assert.Equal(KeyCode.K, InputManager.Instance.finalInputs["RIGHT"].keyboard);
        Assert.Equal(5, InputManager.Instance.finalInputs["LEFT"].button);
        OpenOptions();
        Assert.Equal("K", Game.Find("List/RIGHT/Key").GetComponent<UnityEngine.UI.Text>().text);
        for (int i = 0; i < 40 && Game.Selected != "Reset"; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(KeyCode.D, InputManager.Instance.finalInputs["RIGHT"].keyboard);
    }

    [Fact]
    public void VolumeSlidersSetTheMixerAndAreSavedAndLoaded()
    {
        Game.Start("MainMenu");
        OpenOptions();
        Game.Press(KeyCode.UpArrow);
        Assert.Equal("Sound", Game.Selected);
        Game.Press(KeyCode.Return);
        Assert.Equal("Master", Game.Selected);
        // Two left steps leave master at 0.8, and one step on the next slider leaves music at 0.9.
        Game.Press(KeyCode.LeftArrow);
        Game.Press(KeyCode.LeftArrow);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.LeftArrow);
        Assert.Equal(0.8f, AudioManager.Instance.masterVolume, 3);
        Assert.Equal(0.9f, AudioManager.Instance.musicVolume, 3);
        AudioManager.Instance.audioMixer.GetFloat("MasterVol", out float db);
        // The mixer holds decibels: 20 × log10(0.8) ≈ -1.94 dB, compared to two places.
        Assert.Equal(Mathf.Log(0.8f, 10) * 20, db, 2);
        Game.Press(KeyCode.Escape);
        Assert.False(Active("Options/SoundPanel"));
        Assert.Equal("Controls", Game.Selected);

        Game.Restart("MainMenu");
        Game.Wait(0.1f);
        // Master is 0.8 right after the restart, before the panel opens, so it is loaded at start.
        Assert.Equal(0.8f, AudioManager.Instance.masterVolume, 3);
        OpenOptions();
        Game.Press(KeyCode.UpArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(0.8f, Game.Find("SoundPanel/Master").GetComponent<UnityEngine.UI.Slider>().value, 3);
        for (int i = 0; i < 6 && Game.Selected != "Reset"; i++) Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(1f, AudioManager.Instance.masterVolume);
    }

    [Fact]
    public void GraphicsChoicesApplyAreSavedAndLoadAndABadSavedIndexIsIgnored()
    {
        Game.Start("MainMenu");
        OpenOptions();
        Assert.Equal(1920, Screen.width);
        var dropdown = Game.Find("GraphicsPanel/Resolution").GetComponent<UnityEngine.UI.Dropdown>();
        Assert.Equal(new[] { "1280x720", "1600x900", "1920x1080" }, dropdown.options.ConvertAll(o => o.text).ToArray());
        Game.Press(KeyCode.UpArrow);
        Game.Press(KeyCode.RightArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal("Resolution", Game.Selected);
        // Return opens the dropdown, Up moves to 1600x900, and Return picks it. The next two
        // Down/Return pairs turn fullscreen off and then vsync off.
        Game.Press(KeyCode.Return);
        Game.Press(KeyCode.UpArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(1600, Screen.width);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.False(Screen.fullScreen);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(0, QualitySettings.vSyncCount);

        // Screen and vsync are put back by hand, so whatever the restart shows must come from the
        // saved file.
        Screen.SetResolution(1920, 1080, true);
        QualitySettings.vSyncCount = 1;
        Game.Restart("MainMenu");
        OpenOptions();
        Assert.Equal(900, Screen.height);
        Assert.False(Screen.fullScreen);
        Assert.False(Game.Find("GraphicsPanel/Fullscreen").GetComponent<UnityEngine.UI.Toggle>().isOn);
        Assert.Equal(0, QualitySettings.vSyncCount);
        var conf = Application.persistentDataPath + "/Graphics.conf";
        Assert.Equal(0, System.IO.File.ReadAllBytes(conf)[4]);

        // Overwrites the saved file. The restart must log no error, and both the dropdown and the
        // screen still show 1600x900.
        System.IO.File.WriteAllBytes(conf, new byte[] { 99, 0, 0, 0, 1, 1 });
        Game.Restart("MainMenu");
        Assert.Equal(0, Engine.ErrorCount);
        OpenOptions();
        dropdown = Game.Find("GraphicsPanel/Resolution").GetComponent<UnityEngine.UI.Dropdown>();
        Assert.Equal("1600x900", dropdown.options[dropdown.value].text);
        Assert.Equal(1600, Screen.width);

        // Vsync alone, with no resolution ever chosen (the screen is at the list's first size),
        // holds on the next start too.
        System.IO.File.Delete(conf);
        Screen.SetResolution(1280, 720, true);
        Game.Restart("MainMenu");
        OpenOptions();
        Game.Press(KeyCode.UpArrow);
        Game.Press(KeyCode.RightArrow);
        Game.Press(KeyCode.Return);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // Only vsync was changed, so the manager's resolution stays -1.
        Assert.Equal(-1, GraphicManager.Instance.resolution);
        QualitySettings.vSyncCount = 1;
        Game.Restart("MainMenu");
        // Vsync, put back to 1 by hand, is 0 again after the restart.
        Assert.Equal(0, QualitySettings.vSyncCount);
    }

    [Fact]
    public void CreditsScrollAfterTheFadeAndAnyKeySkipsToTheMainMenu()
    {
        Game.Start("Credits");
        var panel = (RectTransform)Game.Find("Canvas/Credits").transform;
        float start = panel.anchoredPosition.y;
        Game.Wait(1);
        // For the first second the panel stays put; by three seconds it has moved up. A Space tap
        // then reaches the main menu within two seconds.
        Assert.Equal(start, panel.anchoredPosition.y);
        Game.Wait(2);
        Assert.True(panel.anchoredPosition.y > start);
        Game.Tap(KeyCode.Space);
        Game.Wait(2);
        Assert.Equal("MainMenu", Game.Scene);
    }
}
