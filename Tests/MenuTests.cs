using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static float Alpha(string path) { return Game.Find(path).GetComponent<Graphic>().canvasRenderer.GetAlpha(); }

    [Fact]
    public void IntroFadesEachTitleThenLoadsTheMainMenu()
    {
        Game.Start("Intro");
        Game.Wait(1.2f);
        Assert.True(Alpha("StudioLogo") > 0.9f);
        Assert.Equal(0f, Alpha("GameTitle"));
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
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Game.Start("MainMenu", "spanish");
            Game.Wait(0.1f);
            Assert.Equal("Nueva partida", Game.Find("NewGame/Text").GetComponent<Text>().text);

            CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
            Game.Start("MainMenu");
            Game.Wait(0.1f);
            Assert.Equal("Nueva partida", Game.Find("NewGame/Text").GetComponent<Text>().text);

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Game.Start("MainMenu");
            Game.Wait(0.1f);
            Assert.Equal("New Game", Game.Find("NewGame/Text").GetComponent<Text>().text);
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
        Game.Wait(0.3f);
        Assert.Equal(Color.black, label.canvasRenderer.GetColor());
        Game.Tap(KeyCode.DownArrow);
        Assert.Equal("LoadGame", Game.Selected);
        Game.Wait(0.3f);
        Assert.NotEqual(Color.black, label.canvasRenderer.GetColor());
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
