/*
 * Drives pickups and quick items in the scene PlayTests.Exterior loads, and reads the outcome off
 * the player's inventory, arrows, health, bleed and blade, the HUD, item log lines and the audio
 * log. PickUp, Select and Use are the shared steps. The quick-item test depends on a fight, so it
 * runs under Game.Attempts, with each try starting from a fresh scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemTests
{
    static GameObject Named(string name) { return PlayTests.GameObjectNamed(name); }

    /// <summary>
    /// Game.Find returns null for a path that no object ends with, so a missing HUD element throws
    /// here instead of giving empty text.
    /// </summary>
    static string Text(string path) { return Game.Find(path).GetComponent<Text>().text; }

    /// <summary>Stands by a pickup and presses INTERACT; the player walks to it and takes it.</summary>
    public static void PickUp(string name)
    {
        PlayTests.PlaceBeside(Named(name).transform, new Vector3(0, -0.4f));
        Game.Tap(KeyCode.E);
        Game.Wait(1.5f);
    }

    [Fact]
    public void PickupsAreWalkedToTakenLoggedAndAFullStackIsLeft()
    {
        PlayTests.Exterior();
        // Near death, a pickup walked away from is out of reach all the same.
        PlayerCombatant.Instance.Health = 0.05f;
        PlayTests.PlaceBeside(Named("TeaDrop").transform, new Vector3(0, -0.4f));
        // The move to (12, 11) comes after PlaceBeside, so E is pressed from far off the drop.
        PlayerMovement.Instance.transform.position = new Vector3(12, 11);
        Game.Wait(0.2f);
        Game.Tap(KeyCode.E);
        Game.Wait(3);
        Assert.NotNull(Named("TeaDrop"));
        Assert.Empty(CombatantAI.UnitsInCombat);
        PlayerCombatant.Instance.Health = 100;

        PlayTests.PlaceBeside(Named("PotionDrop").transform, new Vector3(0, -0.4f));
        Game.Wait(0.1f);
        var prompt = Engine.RootObjects.First(o => o.name == "InteractPrompt(Clone)");
        Assert.True(prompt.activeSelf);
        // Both sides are cast to Vector2, so only x and y are compared; the prompt's z may differ
        // from the drop's.
        Assert.Equal((Vector2)Named("PotionDrop").transform.position, (Vector2)prompt.transform.position);
        Game.Tap(KeyCode.E);
        Game.Wait(1.5f);
        Assert.Null(Named("PotionDrop"));
        Assert.Equal(1, PlayerCombatant.Instance.inventory.GetQuantity("POTION"));
        Assert.Contains(Engine.RootObjects.SelectMany(o => o.GetComponentsInChildren<ItemLog>()), l => l.GetComponent<Text>().text == "Potion x1");
        Assert.True(Game.Played("Pick"));

        PickUp("Level/KeyDrop");
        Assert.Contains("KGATE", DataManager.Keys);
        PickUp("ArrowsDrop");
        Assert.Equal(5, PlayerCombatant.Instance.Arrows);

        for (int i = 0; i < 3; i++) PickUp("PotionCache" + i);
        // The potion count rises from 1 to 4 over the three caches.
        Assert.Equal(4, PlayerCombatant.Instance.inventory.GetQuantity("POTION"));
        PickUp("PotionCache3");
        // With four potions held, the fourth cache stays in the world and the count stays at 4, so
        // a full stack leaves the pickup where it is.
        Assert.NotNull(Named("PotionCache3"));
        Assert.Equal(4, PlayerCombatant.Instance.inventory.GetQuantity("POTION"));
        Assert.Equal(0, Engine.ErrorCount);
    }

    /// <summary>Steps through the quick items with OBJ_D, OBJ_U, OBJ_R and OBJ_L until the named one is selected.</summary>
    static void Select(string item)
    {
        var keys = new[] { KeyCode.V, KeyCode.X, KeyCode.C, KeyCode.Z };
        // At most 12 steps, which is three rounds of the four keys picked by i % 4. Each key is
        // held 0.05 s and followed by 0.3 s, so the selection settles before the loop checks it
        // again.
        for (int i = 0; i < 12 && PlayerCombatant.Instance.inventory.selected.name != item; i++)
        {
            Engine.SetKey(keys[i % 4], true);
            Game.Wait(0.05f);
            Engine.SetKey(keys[i % 4], false);
            Game.Wait(0.3f);
        }
        // If 12 steps never reach the item, this assertion fails the test instead of the loop
        // running on.
        Assert.Equal(item, PlayerCombatant.Instance.inventory.selected.name);
    }

    static void Use()
    {
        Game.Tap(KeyCode.F);
        Game.Wait(0.6f);
    }

    [Fact]
    public void QuickItemsAreSelectedAndUsedAndTheHudShowsThem()
    {
        Game.Attempts(() =>
        {
            PlayTests.Exterior();
            Use();
            Assert.Null(PlayerCombatant.Instance.inventory.selected);

            foreach (var drop in new[] { "PotionDrop", "TeaDrop", "WhetstoneDrop", "BandageDrop", "QuiverDrop" }) PickUp(drop);
            // After the five pickups, the quiver, which was taken last, is the selected item.
            Assert.Equal("QUIVER", PlayerCombatant.Instance.inventory.selected.name);
            Assert.Equal("Quiver", Game.Find("Items/SelectedItem").GetComponent<Image>().sprite.name);
            Assert.Equal("1", Text("Items/Quantity"));
            Use();
            Assert.Equal(5, PlayerCombatant.Instance.Arrows);
            Assert.Equal(0, PlayerCombatant.Instance.inventory.GetQuantity("QUIVER"));

            Select("TEA");
            Use();
            Assert.True(PlayerCombatant.Instance.IsEnergyBoosted());

            // Hurt and with a worn blade, the player bandages, heals and whets it.
            var bandit = Named("Bandit").GetComponent<CombatantAI>();
            // Up to 20 rounds of placing the player left of the bandit and gesturing right, up and
            // left. The loop ends once health is under 200 and durability under 100; if 20 rounds
            // fall short, the asserts below fail the try and Attempts runs it again.
            for (int i = 0; i < 20 && (PlayerCombatant.Instance.Health >= 200 || PlayerCombatant.Instance.KatanaDurability >= 100); i++)
            {
                PlayTests.PlaceBeside(bandit, new Vector3(-0.6f, 0));
                PlayTests.Gesture(new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0));
                Game.Wait(0.8f);
            }
            PlayTests.PlaceBeside(Named("Wall").transform, new Vector3(0, 2));
            Assert.True(PlayerCombatant.Instance.KatanaDurability < 100);
            Assert.True(PlayerCombatant.Instance.Bleed > 0);

            Select("BANDAGE");
            float bleed = PlayerCombatant.Instance.Bleed;
            Use();
            Assert.True(PlayerCombatant.Instance.Bleed < bleed);
            Select("WHETSTONE");
            Use();
            Assert.Equal(100f, PlayerCombatant.Instance.KatanaDurability);
            Select("POTION");
            float health = PlayerCombatant.Instance.Health;
            Use();
            Assert.True(PlayerCombatant.Instance.Health > health);
            // The potion was the last item held, so using it leaves nothing selected.
            Assert.Null(PlayerCombatant.Instance.inventory.selected);
            Assert.Equal(0, Engine.ErrorCount);
        });
    }
}
