/*
 * Exercises the world around the player: doors, the portal and the house, stories, day and night,
 * zones, the villager, interior visibility, terrain streaming and the screen helpers. Interact
 * places the player with PlayTests.PlaceBeside, taps INTERACT and waits. ReadThrough advances a
 * story line by line. Both are bounded, so a stuck story fails an assertion instead of hanging.
 * Most checks read state straight from managers such as StoryManager, DayNight and TerrainManager,
 * or from named scene objects. SaveLoadTests reuses Interact for the house doors.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    static GameObject Named(string name) { return PlayTests.GameObjectNamed(name); }

    /// <summary>
    /// Reads the text shown on the Story panel's Text object.
    /// </summary>
    static string StoryText { get { return Game.Find("Story/Text").GetComponent<Text>().text; } }

    /// <summary>Reads a story through, advancing each line once it has shown.</summary>
    static void ReadThrough()
    {
        // Reads at most 20 lines, giving each 2.2 s to show before Return. The final 0.3 s lets
        // the event close.
        for (int i = 0; i < 20 && StoryManager.Instance.IsEventInProgress; i++)
        {
            Game.Wait(2.2f);
            Game.Tap(KeyCode.Return);
        }
        Game.Wait(0.3f);
        Assert.False(StoryManager.Instance.IsEventInProgress);
    }

    public static void Interact(string name, Vector3 offset)
    {
        PlayTests.PlaceBeside(Named(name).transform, offset);
        // The 1.2 s after INTERACT lets the result begin. Callers wait about another second
        // between interactions.
        Game.Tap(KeyCode.E);
        Game.Wait(1.2f);
    }

    [Fact]
    public void DoorsOpenWithTheirKeyAndStayOpenAndTeleportsMoveThePlayer()
    {
        PlayTests.Exterior();
        var gate = Named("GateDoor").GetComponent<Door>();
        Vector3 closed = gate.transform.position;
        // The locked shrine door starts a story whose locked-door line can be read after 2 s, and
        // the door stays shut.
        Interact("ShrineDoor", new Vector3(0, -0.5f));
        Assert.True(StoryManager.Instance.IsEventInProgress);
        Game.Wait(2);
        Assert.Equal("The door is locked. You need its key.", StoryText);
        ReadThrough();
        Assert.False(Named("ShrineDoor").GetComponent<Door>().open);

        ItemTests.PickUp("Level/KeyDrop");
        Game.Wait(1);
        // With the key held, the gate opens with its sound and the key leaves DataManager.Keys.
        // The door then slides to one unit less on x, checked to one decimal.
        Interact("GateDoor", new Vector3(0, -0.5f));
        Assert.DoesNotContain("KGATE", DataManager.Keys);
        Assert.True(Game.Played("DoorOpen"));
        ReadThrough();
        Game.Wait(1);
        Assert.True(gate.open);
        Assert.Equal(closed.x - 1, gate.transform.position.x, 1);

        var twin = Named("TwinDoor").GetComponent<DoubleDoor>();
        // The twin door's halves part: the up door moves to a higher x and the down door to a
        // lower x.
        float up = twin.upDoor.position.x, down = twin.downDoor.position.x;
        Game.Wait(1);
        Interact("TwinDoor", new Vector3(0, -0.5f));
        Game.Wait(1);
        Assert.True(twin.upDoor.position.x > up && twin.downDoor.position.x < down);

        // The portal moves the player within the map behind a fade.
        Game.Wait(1);
        PlayTests.PlaceBeside(Named("Portal").transform, new Vector3(0, 0.5f));
        Game.Tap(KeyCode.E);
        Game.Wait(0.6f);
        // Halfway through, the black screen is more than half opaque. 2.1 s after INTERACT, the
        // player stands exactly at (12, 8).
        Assert.True(Game.Find("HUD/BlackScreen").GetComponent<Image>().canvasRenderer.GetAlpha() > 0.5f);
        Game.Wait(1.5f);
        Assert.Equal(new Vector2(12, 8), (Vector2)PlayerMovement.Instance.transform.position);

        // The house door leads to the interior, keeping stats, items and the time of day; the
        // way back finds the gate still open. A pickup's log still showing gives up its slot.
        ItemTests.PickUp("PotionDrop");
        Game.Wait(1);
        // Night is set before entering, so the interior can be shown to keep it. Health is read
        // just before the tea pickup and compared again inside.
        DayNight.Instance.SetDayNight(true);
        Game.Wait(0.1f);
        float health = PlayerCombatant.Instance.Health;
        ItemTests.PickUp("TeaDrop");
        Interact("HouseEntrance", new Vector3(0, 0.5f));
        Game.Wait(1.5f);
        Assert.Equal(Scenes.Interior, Game.Scene);
        // The interior starts the player at (4, 4) with rotation 0. After the scene change,
        // ItemLog.itemLogs holds no null entry.
        Assert.DoesNotContain(ItemLog.itemLogs, l => l == null);
        Assert.Equal(new Vector2(4, 4), (Vector2)PlayerMovement.Instance.transform.position);
        Assert.Equal(0f, PlayerMovement.Instance.sprite.eulerAngles.z, 0);
        Assert.Equal(1, PlayerCombatant.Instance.inventory.GetQuantity("POTION"));
        Assert.Equal(health, PlayerCombatant.Instance.Health);
        Assert.True(DayNight.Instance.isNight);
        Game.Wait(1.5f);
        Interact("HouseExit", new Vector3(0, 0.5f));
        Game.Wait(1.5f);
        Assert.Equal(Scenes.Exterior, Game.Scene);
        // The gate keeps its open state across the round trip while the shrine stays shut, and the
        // whole test logs no error.
        Assert.True(Named("GateDoor").GetComponent<Door>().open);
        Assert.False(Named("ShrineDoor").GetComponent<Door>().open);
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void StoriesRunTheirCommandsAdvanceOrSkipAndSetTheirFlags()
    {
        PlayTests.Exterior();
        // Moving to (6, 11) starts the welcome story within 2.5 s. It stops time and shows the
        // monk's face, the music and wind, and the opening text.
        PlayerMovement.Instance.transform.position = new Vector3(6, 11);
        Game.Wait(2.5f);
        Assert.True(StoryManager.Instance.IsEventInProgress);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Monk", Game.Find("Story/Face").GetComponent<Image>().sprite.name);
        Assert.True(Game.Played("Exploration") && Game.Played("Wind"));
        Assert.StartsWith("Welcome", StoryText);
        var text = Game.Find("Story/Text").GetComponent<Text>().material;
        // A _Filled value above zero shows that the text material has begun filling in.
        Assert.True(text.GetFloat("_Filled") > 0);
        Game.Tap(KeyCode.Return);
        Game.Wait(2.5f);
        // After Return, the next line shows the Temple background. Finishing the story sets
        // WELCOMED and restores time to 1.
        Assert.Equal("Temple", Game.Find("Story/Background").GetComponent<Image>().sprite.name);
        ReadThrough();
        Assert.Contains("WELCOMED", DataManager.Flags);
        Assert.Equal(1f, Time.timeScale);

        // The monk's event walks the player, turns, hides and shows the villager.
        Game.Wait(1);
        var villager = Named("Villager");
        Interact("Monk", new Vector3(0, -0.5f));
        Assert.True(StoryManager.Instance.IsEventInProgress);
        // hidden collects, across all lines, whether the villager was ever inactive, because it is
        // shown again before the story ends.
        bool hidden = false;
        Vector3 before = PlayerMovement.Instance.transform.position;
        for (int i = 0; i < 20 && StoryManager.Instance.IsEventInProgress; i++)
        {
            Game.Wait(2.2f);
            hidden |= !villager.activeSelf;
            Game.Tap(KeyCode.Return);
        }
        Assert.True(hidden);
        Assert.True(villager.activeSelf);
        Assert.NotEqual(before, PlayerMovement.Instance.transform.position);
        Assert.Contains("MET_MONK", DataManager.Flags);

        // A story is skipped with CANCEL: the scroll inside the house.
        DayNight.Instance.SetDayNight(false);
        Game.Wait(1);
        Interact("HouseEntrance", new Vector3(0, 0.5f));
        Game.Wait(2);
        Interact("Scroll", new Vector3(0, -0.5f));
        Assert.True(StoryManager.Instance.IsEventInProgress);
        Game.Wait(1);
        Game.Tap(KeyCode.Escape);
        Game.Wait(3);
        Assert.False(StoryManager.Instance.IsEventInProgress);
        Assert.Contains("READ_SCROLL", DataManager.Flags);
    }

    [Fact]
    public void NightAndDaySwitchLightsAndWhichEnemiesAreAbout()
    {
        PlayTests.Exterior();
        Assert.False(DayNight.Instance.isNight);
        var assassin = Named("Assassin");
        var monk = Named("Monk Warrior");
        var lamp = Named("Lamp").GetComponent<MeshRenderer>();
        Assert.False(assassin.activeSelf);
        Assert.False(lamp.enabled);
        // The NightGate switches to night within 0.2 s: sun off, moon on, night ambient light, the
        // lamp lit and listed in allLights, the assassin out and the monk gone. DawnGate switches
        // the two fighters back.
        PlayTests.PlaceBeside(Named("NightGate").transform, Vector3.zero);
        Game.Wait(0.2f);
        Assert.True(DayNight.Instance.isNight);
        Assert.False(Named("World/Sun").activeSelf);
        Assert.True(Named("World/Moon").activeSelf);
        Assert.Equal(DayNight.Instance.nightAmbience, RenderSettings.ambientLight);
        Assert.True(lamp.enabled);
        Assert.Contains(lamp, DayNight.Instance.allLights);
        Assert.True(assassin.activeSelf);
        Assert.False(monk.activeSelf);
        PlayTests.PlaceBeside(Named("DawnGate").transform, Vector3.zero);
        Game.Wait(0.2f);
        Assert.False(DayNight.Instance.isNight);
        Assert.False(assassin.activeSelf);
        Assert.True(monk.activeSelf);
        // Shown again, or switched back on when the player comes back from afar, the monk steps
        // with sound as it patrols.
        bool Steps()
        {
            // Steps at most 900 frames looking for any AudioManager channel within 0.5 of the monk
            // that plays a clip whose name ends in Step.
            for (int i = 0; i < 900; i++)
            {
                Engine.Frame();
                if (AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.clip != null && s.clip.name.EndsWith("Step") && Vector2.Distance(s.transform.position, monk.transform.position) < 0.5f))
                    return true;
            }
            return false;
        }
        Assert.True(Steps());
        // At (80, 30) the monk is switched off. Back at (19, 10) it is on again and stepping.
        PlayerMovement.Instance.transform.position = new Vector3(80, 30);
        Game.Wait(0.5f);
        Assert.False(monk.activeSelf);
        PlayerMovement.Instance.transform.position = new Vector3(19, 10);
        Game.Wait(0.5f);
        Assert.True(monk.activeSelf);
        Assert.True(Steps());

        // Fighting the player when night falls, it goes, and the fight goes with it.
        var monkFighter = monk.GetComponent<CombatantAI>();
        // Holds the player 3 units along the monk's negative up axis each frame, for at most 600
        // frames, until the monk joins UnitsInCombat.
        for (int i = 0; i < 600 && !CombatantAI.UnitsInCombat.Contains(monkFighter); i++)
        {
            PlayerMovement.Instance.transform.position = monk.transform.position - monk.transform.up * 3;
            Engine.Frame();
        }
        Assert.Contains(monkFighter, CombatantAI.UnitsInCombat);
        PlayTests.PlaceBeside(Named("NightGate").transform, Vector3.zero);
        Game.Wait(0.2f);
        Assert.False(monk.activeSelf);
        Assert.DoesNotContain(monkFighter, CombatantAI.UnitsInCombat);
    }

    [Fact]
    public void ZonesChangeFogMusicWaterAndSpritesAndAmbiencePausesWithTheGame()
    {
        Game.Attempts(() =>
        {
            PlayTests.Exterior();
            var fog = Named("World/Fog").GetComponent<MeshRenderer>();
            Assert.False(fog.enabled);
            PlayTests.PlaceBeside(Named("FogZone").transform, Vector3.zero);
            Game.Wait(1);
            Assert.True(fog.enabled);
            // Fog alpha must lie between 0.1 and 0.59. At (6, 12) the fog is off again within 2.5
            // s.
            float alpha = fog.sharedMaterial.GetColor(FogManager.COLOR).a;
            Assert.InRange(alpha, 0.1f, 0.59f);
            PlayerMovement.Instance.transform.position = new Vector3(6, 12);
            Game.Wait(2.5f);
            Assert.False(fog.enabled);

            var tree = Named("TreeCanopy").GetComponent<SpriteRenderer>();
            PlayTests.PlaceBeside(tree.transform, Vector3.zero);
            Game.Wait(0.7f);
            // The canopy is fully transparent with the player under it, and fully opaque 0.7 s
            // after the player leaves.
            Assert.Equal(0f, tree.color.a);
            PlayerMovement.Instance.transform.position = new Vector3(6, 12);
            Game.Wait(0.7f);
            Assert.Equal(1f, tree.color.a);

            PlayTests.PlaceBeside(Named("Pond").transform, Vector3.zero);
            Game.Wait(0.2f);
            // The pond sets the water colour on the shared material and on every registered water
            // renderer. Leaving restores (0.2, 0.4, 0.8).
            Assert.Equal(new Color(0.1f, 0.5f, 0.3f), TerrainManager.Instance.waterMaterial.GetColor("_WaterColor"));
            Assert.All(TerrainManager.Instance.GetWaterRenderers(), r => Assert.Equal(new Color(0.1f, 0.5f, 0.3f), r.sharedMaterial.GetColor("_WaterColor")));
            PlayerMovement.Instance.transform.position = new Vector3(6, 12);
            Game.Wait(0.2f);
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f), TerrainManager.Instance.waterMaterial.GetColor("_WaterColor"));

            var river = Named("River").GetComponent<AudioSource>();
            // The river's sound stops while the game is paused and plays again after unpausing.
            Assert.True(river.isPlaying);
            Game.Tap(KeyCode.P);
            Game.Wait(0.2f);
            Assert.False(river.isPlaying);
            Game.Tap(KeyCode.P);
            Game.Wait(0.3f);
            Assert.True(river.isPlaying);

            var fish = Named("Fish");
            // The fish script stays off until the player comes to (14, 8). After that, the fish
            // moves within a second.
            Assert.False(fish.GetComponent<FishScript>().enabled);
            PlayerMovement.Instance.transform.position = new Vector3(14, 8);
            Game.Wait(0.2f);
            Assert.True(fish.GetComponent<FishScript>().enabled);
            Vector3 swim = fish.transform.position;
            Game.Wait(1);
            Assert.NotEqual(swim, fish.transform.position);

            // The bandits' camp plays fight music until its bandit is dead.
            var bandit = Named("Bandit").GetComponent<CombatantAI>();
            PlayTests.PlaceBeside(Named("BanditCamp").transform, Vector3.zero);
            Game.Wait(0.1f);
            // Fight is checked 0.1 s after entering. After the kill, the AudioManager's own source
            // must hold Exploration within 1.5 s.
            Assert.True(Game.Played("Fight"));
            PlayerMovement.Instance.transform.position = bandit.transform.position - bandit.transform.up * 2.5f;
            EnemyTests.Fight(bandit, 60);
            Assert.True(bandit.dead);
            Game.Wait(1.5f);
            Assert.Equal("Exploration", AudioManager.Instance.GetComponent<AudioSource>().clip.name);
        });
    }

    [Fact]
    public void TheVillagerWandersAroundItsSpotAndStepsWithSound()
    {
        PlayTests.Exterior();
        var villager = Named("Villager");
        // Over 600 frames the villager must move, reach between 0.1 and 3 units from (2, 12) at
        // its farthest, and log a step sound.
        Vector3 spot = new Vector3(2, 12), seen = villager.transform.position;
        float farthest = 0;
        bool moved = false;
        for (int i = 0; i < 600; i++)
        {
            Engine.Frame();
            moved |= villager.transform.position != seen;
            farthest = Mathf.Max(farthest, Vector2.Distance(villager.transform.position, spot));
        }
        Assert.True(moved);
        Assert.InRange(farthest, 0.1f, 3f);
        Assert.Contains(Game.Log, l => l.StartsWith("[audio] ") && l.EndsWith("Step"));
    }

    [Fact]
    public void OutOfSightEnemiesFadeIndoors()
    {
        Game.Start(Scenes.Interior);
        Game.Wait(1.5f);
        var guard = Named("Guard").GetComponentInChildren<SpriteRenderer>();
        // From (4, 6) the guard is out of sight, and its sprite fades below half alpha within a
        // second.
        PlayerMovement.Instance.transform.position = new Vector3(4, 6);
        Game.Wait(1);
        Assert.False(InteriorVisibilityManager.Instance.IsVisible(Named("Guard")));
        Assert.True(guard.color.a < 0.5f);
    }

    [Fact]
    public void TerrainPiecesLoadAroundThePlayerAndGoWhenFar()
    {
        PlayTests.Exterior();
        var terrain = TerrainManager.Instance.transform;
        // Pieces are children named "Piece x y". A grandchild named "1" is a water layer that
        // TerrainManager registers and that shares its water colour.
        Assert.Contains(terrain.Cast<Transform>(), p => p.name == "Piece 1 7");
        var water = terrain.Cast<Transform>().SelectMany(p => p.Cast<Transform>()).First(l => l.name == "1").GetComponent<MeshRenderer>();
        Assert.Contains(water, TerrainManager.Instance.GetWaterRenderers());
        Assert.Equal(TerrainManager.Instance.waterMaterial.GetColor("_WaterColor"), water.sharedMaterial.GetColor("_WaterColor"));
        // At (60, 30), 2 s later Piece 1 7 is gone and Piece 11 4 is loaded.
        PlayerMovement.Instance.transform.position = new Vector3(60, 30);
        Game.Wait(2);
        Assert.DoesNotContain(terrain.Cast<Transform>(), p => p.name == "Piece 1 7");
        Assert.Contains(terrain.Cast<Transform>(), p => p.name == "Piece 11 4");
        // Past the map's edge there is nothing to load, and the game goes on.
        PlayerMovement.Instance.transform.position = new Vector3(-40, 30);
        Game.WithoutHanging(() => Game.Wait(0.5f));
    }

    [Fact]
    public void ScreenHelpersDoTheirPartAndTheAtlasToolWritesItsPng()
    {
        PlayTests.Exterior();
        // Asserts fixed setup values: orthographic size 2.7, _Shadows set to ScreenBuffer.screen,
        // a 1920-wide shadow target, a shadow offset of (0.05, -0.05) and a vignette scale of 9.6.
        Assert.Equal(2.7f, Camera.main.orthographicSize, 3);
        Assert.Equal(ScreenBuffer.screen, Shader.GetGlobal("_Shadows"));
        Assert.Equal(1920, Named("ShadowCamera").GetComponent<Camera>().targetTexture.width);
        Assert.Equal(new Vector4(0.05f, -0.05f, 0, 0), (Vector4)Shader.GetGlobal("_ShadowOffset"));
        Assert.Equal(9.6f, Named("Vignette").transform.localScale.x, 3);
        var leaves = Named("Leaves").GetComponent<ParticleSystem>();
        Assert.True(leaves.isPlaying);
        // Just past the top of the view, within the camera's widened culling, they still count as seen.
        PlayerMovement.Instance.transform.position = new Vector3(10, 17);
        Game.Wait(0.2f);
        Assert.True(leaves.isPlaying);
        // Far away at (40, 40) the leaves stop playing.
        PlayerMovement.Instance.transform.position = new Vector3(40, 40);
        Game.Wait(0.2f);
        Assert.False(leaves.isPlaying);

        // The atlas command writes TempleAtlas.png under persistentDataPath. The file must decode
        // and be 2048 wide.
        Program.Command("call AtlasTool SaveAtlas");
        var atlas = new Texture2D(1, 1);
        Assert.True(atlas.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/TempleAtlas.png")));
        Assert.Equal(2048, atlas.width);
    }
}
