/*
 * Drives the pause menu, the map, slow motion and death with simulated input, then checks scene
 * objects, Time.timeScale and the current scene. Each test starts in the exterior through
 * PlayTests.Exterior. An assertion follows each input step, so a failure points to the step whose
 * result differed. ExitToMainMenu is shared with SaveLoadTests as the way back to the main menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PauseTests
{
    /// <summary>
    /// Uses Game.Find's result directly, so a path with no object throws here; SaveLoadTests.Active
    /// returns false instead.
    /// </summary>
    static bool Active(string path) { return Game.Find(path).activeInHierarchy; }

    static string Text(string path) { return Game.Find(path).GetComponent<Text>().text; }

    /// <summary>PAUSE, TAB_R to the Exit tab, and Yes: back to the main menu.</summary>
    public static void ExitToMainMenu()
    {
        // Expects gameplay running with the menu closed. P opens the menu on its Inventory tab,
        // and the two presses of 2 step Inventory, Options, Exit, the order the main test checks.
        // Return then answers Yes.
        Game.Tap(KeyCode.P);
        Game.Wait(0.3f);
        Game.Press(KeyCode.Alpha2);
        Game.Press(KeyCode.Alpha2);
        Game.Press(KeyCode.Return);
        Game.Wait(0.5f);
        Assert.Equal("MainMenu", Game.Scene);
    }

    [Fact]
    public void PauseStopsTheGameItsTabsAndPanelsWorkAndExitLeadsToTheMainMenu()
    {
        PlayTests.Exterior();
        ItemTests.PickUp("Level/KeyDrop");
        Game.Tap(KeyCode.P);
        Game.Wait(0.3f);
        Assert.True(Active("HUD/Pause"));
        // The pause holds time at exactly zero. The first tab shown is the inventory, with
        // Consumables selected and no item named yet.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Active("Pause/Inventory"));
        Assert.Equal("Empty", Text("Inventory/Name"));
        Assert.Equal("Consumables", Game.Selected);

        // Two steps down and Return select the weapons row and name the Katana. Right moves to the
        // Bow, whose help panel opens with Space and closes with Escape.
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal("Katana", Text("Inventory/Name"));
        Game.Press(KeyCode.RightArrow);
        Assert.Equal("Bow", Text("Inventory/Name"));
        Game.Press(KeyCode.Space);
        Assert.True(Active("Inventory/TutorialWEAPON_BOW"));
        Game.Press(KeyCode.Escape);
        Assert.False(Active("Inventory/TutorialWEAPON_BOW"));
        // One row further down and Return select the key items, where the picked-up gate key is
        // named.
        Game.Press(KeyCode.DownArrow);
        Game.Press(KeyCode.Return);
        Assert.Equal("Gate key", Text("Inventory/Name"));

        // 2 moves one tab right and 1 one tab left. From Exit, Escape goes straight back to
        // Inventory, skipping Options.
        Game.Press(KeyCode.Alpha2);
        Assert.True(Active("Pause/Options"));
        Assert.False(Active("Pause/Inventory"));
        Game.Press(KeyCode.Alpha1);
        Assert.True(Active("Pause/Inventory"));
        Game.Press(KeyCode.Alpha2);
        Game.Press(KeyCode.Alpha2);
        Assert.True(Active("Pause/Exit"));
        Game.Press(KeyCode.Escape);
        Assert.True(Active("Pause/Inventory"));

        // Closing the pause restores time to exactly 1.
        Game.Tap(KeyCode.P);
        Game.Wait(0.3f);
        Assert.False(Active("HUD/Pause"));
        Assert.Equal(1f, Time.timeScale);
        // Past the bridge, the map opens at that flag's corner, and pans and zooms while the game stands still.
        PlayTests.PlaceBeside(PlayTests.GameObjectNamed("BridgeFlag").transform, Vector3.zero);
        Game.Tap(KeyCode.M);
        Game.Wait(0.2f);
        Assert.True(Active("HUD/Map"));
        Assert.Equal(0f, Time.timeScale);
        var content = (RectTransform)Game.Find("Map/Viewport/Content").transform;
        // The flag's corner sets the content pivot to (0.75, 0.75).
        Assert.Equal(new Vector2(0.75f, 0.75f), content.pivot);
        // A drag moves the map with the pointer: 120 pixels up are a tenth of its 1200 high.
        Engine.SetMouse(new Vector3(900, 500));
        Engine.Frame();
        Engine.SetKey(KeyCode.Mouse0, true);
        Engine.SetMouse(new Vector3(900, 620));
        Engine.Frame();
        Engine.SetKey(KeyCode.Mouse0, false);
        Engine.Frame();
        Assert.Equal(0.65f, content.pivot.y, 3);
        // Holding A for 0.3 s pans left, lowering pivot.x. One scroll notch up zooms in, raising
        // localScale.x above 1. Only the direction of each change is asserted.
        Engine.SetKey(KeyCode.A, true);
        Game.Wait(0.3f);
        Engine.SetKey(KeyCode.A, false);
        Engine.SetScroll(new Vector2(0, 1));
        Game.Wait(0.1f);
        Assert.True(content.pivot.x < 0.75f);
        Assert.True(content.localScale.x > 1);
        Game.Tap(KeyCode.M);
        Game.Wait(0.2f);
        Assert.False(Active("HUD/Map"));

        PauseTests.ExitToMainMenu();
    }

    [Fact]
    public void SlowMotionSlowsTimeAndEndsOnItsOwn()
    {
        PlayTests.Exterior();
        // The call passes 0.25 and 1. The test brackets the slowdown: time is still 0.25 after 0.5
        // s and back to 1 after 0.6 s more.
        Program.Command("call SystemManager SlowMotion 0.25 1");
        Game.Wait(0.5f);
        Assert.Equal(0.25f, Time.timeScale);
        Game.Wait(0.6f);
        Assert.Equal(1f, Time.timeScale);

        // Ending during the portal's gameplay-only pause, it leaves time running.
        PlayTests.PlaceBeside(PlayTests.GameObjectNamed("Portal").transform, new Vector3(0, 0.5f));
        Game.Tap(KeyCode.E);
        // Steps at most 120 frames waiting for the portal's pause, so the wait is bounded and the
        // next assertion reports a miss.
        for (int i = 0; i < 120 && !SystemManager.Instance.IsPaused; i++) Engine.Frame();
        Assert.True(SystemManager.Instance.IsPaused);
        Program.Command("call SystemManager SlowMotion 0.25 0.2");
        Game.Wait(2);
        Assert.False(SystemManager.Instance.IsPaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void APlayerWhoDiesSeesTheDeathScreenAndIsSentToTheMainMenu()
    {
        Game.Attempts(() =>
        {
            PlayTests.Exterior();
            var ronin = PlayTests.GameObjectNamed("Ronin").GetComponent<CombatantAI>();
            // Keeps the player in the ronin's reach for at most 6000 frames. The player is moved
            // 0.7 units along the ronin's negative up axis only once the gap passes 1, so the
            // frames in between run unhindered.
            for (int i = 0; i < 6000 && !PlayerCombatant.Instance.dead; i++)
            {
                if (Vector3.Distance(ronin.transform.position, PlayerMovement.Instance.transform.position) > 1)
                    PlayerMovement.Instance.transform.position = ronin.transform.position - ronin.transform.up * 0.7f;
                Engine.Frame();
            }
            Assert.True(PlayerCombatant.Instance.dead);
            // Timeline after death: the death screen and its sound by 1.5 s, still the exterior at
            // 4.5 s, and the main menu by 6 s.
            Game.Wait(1.5f);
            Assert.True(Active("HUD/Death"));
            Assert.True(Game.Played("Death"));
            Game.Wait(3);
            Assert.Equal(Scenes.Exterior, Game.Scene);
            Game.Wait(1.5f);
            Assert.Equal("MainMenu", Game.Scene);
        });
    }
}
