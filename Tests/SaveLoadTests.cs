/*
 * Runs one long scenario through the save point menu, the save files on disk and the main menu's
 * load list. It creates, overwrites and deletes slots, makes a truncated copy, loads both copies,
 * and checks what the good load restores. Slots reads the slot buttons whose names are integers.
 * LoadDamagedThenGood also uses those names as indexes into DataManager.GetSavedGamesList.
 * OnlyTheBandit is called again after events that bring other fighters out.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveLoadTests
{
    /// <summary>
    /// A path with no object counts as inactive instead of throwing.
    /// </summary>
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }

    static void PressUntilSelected(KeyCode key, string name)
    {
        // Presses at most 10 times and stops as soon as the named entry is selected. The assert
        // then reports a list that never reached it.
        for (int i = 0; i < 10 && Game.Selected != name; i++) Game.Press(key);
        Assert.Equal(name, Game.Selected);
    }

    /// <summary>INTERACT at the save point opens the save menu, with a fresh screenshot.</summary>
    static void OpenSaveMenu()
    {
        PlayTests.PlaceBeside(PlayTests.GameObjectNamed("SavePoint").transform, new Vector3(0, -0.6f));
        // Tries at most three times, 1.5 s apart. The failure message names each unit still in
        // combat.
        for (int i = 0; i < 3 && !Active("HUD/Menus/Load"); i++)
        {
            Game.Tap(KeyCode.E);
            Game.Wait(1.5f);
        }
        Assert.True(Active("HUD/Menus/Load"), "in combat: " + string.Join(",", CombatantAI.UnitsInCombat.Select(u => u.name)));
        Assert.True(Active("Load/TitleSave"));
    }

    /// <summary>Hides every fighter but the bandit, so that no bystander drawn into a fight stands
    /// between the player and the save point or the house.</summary>
    static void OnlyTheBandit()
    {
        // ToList copies the units first, because the loop removes them from UnitsInactive, one of
        // the collections being read.
        foreach (var unit in CombatantAI.UnitsActive.Concat(CombatantAI.UnitsInactive).Where(u => u.name != "Bandit").ToList())
        {
            unit.ToggleHide(true);
            CombatantAI.UnitsInactive.Remove(unit);
        }
    }

    static string[] Slots()
    {
        // Only integer-named buttons count, which leaves out entries such as NewSave and Delete.
        return Game.Find("Load/Scroll View/Content").GetComponentsInChildren<Button>().Select(b => b.name).Where(n => int.TryParse(n, out _)).ToArray();
    }

    [Fact]
    public void SavesAreMadeOverwrittenDeletedAndLoadRestoresTheGameEvenAfterADamagedFile()
    {
        Game.Attempts(() =>
        {
            PlayTests.Exterior();
            OnlyTheBandit();
            ItemTests.PickUp("Level/KeyDrop");
            ItemTests.PickUp("PotionDrop");
            var bandit = PlayTests.GameObjectNamed("Bandit").GetComponent<CombatantAI>();
            // Starts 2.5 units along the bandit's negative up axis before the fight.
            PlayerMovement.Instance.transform.position = bandit.transform.position - bandit.transform.up * 2.5f;
            EnemyTests.Fight(bandit, 60);
            Assert.True(bandit.dead);
            // The bandit's death event tells of nightfall, and it is skipped.
            for (int i = 0; i < 300 && !StoryManager.Instance.IsEventInProgress; i++) Engine.Frame();
            Game.Tap(KeyCode.Escape);
            Game.Wait(3);
            Assert.True(DayNight.Instance.isNight);
            Assert.Contains("BANDIT_DOWN", DataManager.Flags);
            // Nightfall brings the night's fighters out.
            OnlyTheBandit();
            Vector3 deathPlace = bandit.transform.position;
            // The bandage the bandit drops lies within 0.2 of where it died. deathPlace is kept to
            // check the restore later.
            var drop = Engine.RootObjects.First(o => o.name == "BandageDrop(Clone)");
            Assert.True(Vector2.Distance(drop.transform.position, deathPlace) < 0.2f);

            OpenSaveMenu();
            // NewSave is selected when the menu opens. Return makes slot "0" with a caption and a
            // 256-wide screenshot.
            Assert.Equal("NewSave", Game.Selected);
            Game.Press(KeyCode.Return);
            Assert.Single(Slots());
            var slot = Game.Find("Content/0");
            Assert.False(string.IsNullOrEmpty(slot.GetComponentInChildren<Text>().text));
            Assert.Equal(256, slot.GetComponentInChildren<RawImage>().texture.width);
            Game.Press(KeyCode.Escape);
            Assert.False(Active("HUD/Menus/Load"));
            // The interaction's own cooldown runs out before the next one.
            Game.Wait(1);

            // A second save, then the first is overwritten and the second deleted.
            Assert.True(DayNight.Instance.isNight);
            OpenSaveMenu();
            Game.Press(KeyCode.Return);
            Assert.Equal(2, Slots().Length);
            // Return on an existing slot asks to overwrite it, and Return again confirms. Right on
            // slot "1" reaches its Delete button, which is confirmed the same way. After Escape,
            // one file remains under Saves.
            PressUntilSelected(KeyCode.DownArrow, "0");
            Game.Press(KeyCode.Return);
            Assert.True(Active("Load/SaveMessage"));
            Game.Press(KeyCode.Return);
            Assert.False(Active("Load/SaveMessage"));
            PressUntilSelected(KeyCode.DownArrow, "1");
            Game.Press(KeyCode.RightArrow);
            Assert.Equal("Delete", Game.Selected);
            Game.Press(KeyCode.Return);
            Assert.True(Active("Load/DeleteMessage"));
            Game.Press(KeyCode.Return);
            Assert.Single(Slots());
            Game.Press(KeyCode.Escape);
            var saves = Directory.GetFiles(Application.persistentDataPath + "/Saves");
            Assert.Single(saves);

            // A damaged copy: its heading reads, the rest does not.
            var good = File.ReadAllBytes(saves[0]);
            // Cutting the last 40 bytes keeps the start of the file. The Damaged.tptd name is what
            // LoadDamagedThenGood looks for.
            File.WriteAllBytes(Application.persistentDataPath + "/Saves/Damaged.tptd", good.Take(good.Length - 40).ToArray());

            PauseTests.ExitToMainMenu();

            LoadDamagedThenGood();
            // The good load restores the flags, the gate key, night and the potion. Picked-up
            // drops stay gone, and the dead bandit lies within 0.02 of where it fell, with its
            // bandage.
            Assert.Equal(Scenes.Exterior, Game.Scene);
            Assert.Contains("BANDIT_DOWN", DataManager.Flags);
            Assert.Contains("KGATE", DataManager.Keys);
            Game.Wait(0.1f);
            Assert.True(DayNight.Instance.isNight);
            Assert.Equal(1, PlayerCombatant.Instance.inventory.GetQuantity("POTION"));
            // Saved where INTERACT took the player, facing the save point.
            Assert.True(Vector2.Distance(new Vector2(9, 11.5f), PlayerMovement.Instance.transform.position) < 0.05f);
            Assert.Equal(180f, PlayerMovement.Instance.sprite.eulerAngles.z, 0);
            Assert.Null(PlayTests.GameObjectNamed("Level/KeyDrop"));
            Assert.Null(PlayTests.GameObjectNamed("PotionDrop"));
            bandit = PlayTests.GameObjectNamed("Bandit").GetComponent<CombatantAI>();
            Assert.True(bandit.dead);
            Assert.True(Vector2.Distance(bandit.transform.position, deathPlace) < 0.02f);
            Assert.Contains(Engine.RootObjects, o => o.name == "BandageDrop(Clone)");
            OnlyTheBandit();

            // Saved again, then the drop is taken: it stays taken when the scene changes.
            OpenSaveMenu();
            Game.Press(KeyCode.Return);
            Game.Press(KeyCode.Escape);
            Game.Wait(1);
            ItemTests.PickUp("BandageDrop(Clone)");
            // The house round trip reloads the exterior, which must not bring the taken bandage
            // back.
            WorldTests.Interact("HouseEntrance", new Vector3(0, 0.5f));
            Game.Wait(1.5f);
            WorldTests.Interact("HouseExit", new Vector3(0, 0.5f));
            Game.Wait(1.5f);
            Assert.Equal(Scenes.Exterior, Game.Scene);
            Assert.DoesNotContain(Engine.RootObjects, o => o.name == "BandageDrop(Clone)");
        });
    }

    /// <summary>From the main menu, loads first the damaged save and then the good one.</summary>
    static void LoadDamagedThenGood()
    {
        // Each pass reopens Load from the main menu and searches for the damaged slot again,
        // without assuming a slot order.
        foreach (var pass in new[] { "damaged", "good" })
        {
            Game.Wait(0.3f);
            Game.Press(KeyCode.DownArrow);
            Game.Press(KeyCode.Return);
            Assert.True(Active("MainMenu/Load"));
            Assert.Equal(2, Slots().Length);
            // The damaged slot is the one that shows a screenshot and whose saved-games entry,
            // indexed by the slot's name, ends in Damaged.tptd.
            string damagedSlot = Slots().First(n => Game.Find("Content/" + n).GetComponentInChildren<RawImage>().texture != null
                && DataManager.GetSavedGamesList()[int.Parse(n)].localPath.EndsWith("Damaged.tptd"));
            string target = pass == "damaged" ? damagedSlot : Slots().First(n => n != damagedSlot);
            PressUntilSelected(KeyCode.DownArrow, target);
            Game.Press(KeyCode.Return);
            Assert.True(Active("Load/LoadMessage"));
            Game.Press(KeyCode.Return);
            Game.Wait(1.5f);
            Assert.Equal(Scenes.Exterior, Game.Scene);
            // Loading the damaged copy still reaches the exterior but logs errors. Going back to
            // the menu sets up the good pass.
            if (pass == "damaged")
            {
                Assert.True(Engine.ErrorCount > 0);
                PauseTests.ExitToMainMenu();
            }
        }
    }
}
