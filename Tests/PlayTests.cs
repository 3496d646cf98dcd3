/*
 * Tests the exterior's core play: loading, moving, melee gestures, enemy attacks, blocking and the
 * bow. Exterior, Hold, PlaceBeside, Gesture and GameObjectNamed are public building blocks that
 * the other test classes call, so their timing is shared across the suite. Gestures drive the
 * CombatX and CombatY axes frame by frame, while keys go through Engine.SetKey and the Game waits.
 * Fights that depend on enemy behaviour run inside Game.Attempts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    /// <summary>The exterior after its fade-in, with the player in control.</summary>
    public static void Exterior()
    {
        // The 1.5 s matches the new-game test, where by then the terrain has loaded, time runs at
        // 1 and the black screen is clear.
        Game.Start(Scenes.Exterior);
        Game.Wait(1.5f);
    }

    static Vector3 PlayerAt { get { return PlayerMovement.Instance.transform.position; } }

    /// <summary>
    /// The 0.05 s wait after release lets the release take effect before the caller's next input.
    /// </summary>
    public static void Hold(KeyCode key, float seconds)
    {
        Engine.SetKey(key, true);
        Game.Wait(seconds);
        Engine.SetKey(key, false);
        Game.Wait(0.05f);
    }

    [Fact]
    public void NewGameLoadsTheExteriorAndTheHudFadesInOnceTheTerrainHasLoaded()
    {
        Game.Start("MainMenu");
        Game.Wait(0.3f);
        Game.Press(KeyCode.Return);
        Game.Wait(0.2f);
        Assert.Equal(Scenes.Exterior, Game.Scene);
        // Through the loading screen, the exterior first shows fully black with time stopped. Both
        // end together once TerrainManager reports loading done.
        Assert.Contains("[scene] LoadingScreen", Game.Log);
        var black = Game.Find("HUD/BlackScreen").GetComponent<Image>();
        Assert.Equal(1f, black.canvasRenderer.GetAlpha());
        Assert.Equal(0f, Time.timeScale);
        Game.Wait(1.5f);
        Assert.True(TerrainManager.Instance.IsFinishedLoading());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, black.canvasRenderer.GetAlpha());
    }

    [Fact]
    public void ThePlayerWalksRunsDodgesAndSheathesWithStepsByGround()
    {
        Exterior();
        var start = PlayerAt;
        Hold(KeyCode.D, 0.5f);
        float walked = PlayerAt.x - start.x;
        // Half a second of walking covers 1.1 to 1.6 units, about 2.2 to 3.2 units per second.
        Assert.InRange(walked, 1.1f, 1.6f);
        // Positions stay on a 0.01 grid: x rounded to two decimals must give x back to four
        // decimals, so 1.23 passes and 1.2345 would fail.
        Assert.Equal(PlayerAt.x, Mathf.Round(PlayerAt.x * 100) / 100, 4);
        Assert.True(Game.Played("DirtStep"));

        float energy = PlayerCombatant.Instance.Energy;
        start = PlayerAt;
        // Space held while moving is a run. It costs energy and, in the same 0.5 s, goes farther
        // down than the walk went right.
        Engine.SetKey(KeyCode.Space, true);
        Hold(KeyCode.S, 0.5f);
        Engine.SetKey(KeyCode.Space, false);
        Assert.True(PlayerCombatant.Instance.Energy < energy);
        Assert.True(start.y - PlayerAt.y > walked);

        Game.Wait(1);
        start = PlayerAt;
        // A Space tap after a one-second rest is a dodge. It leaves an AfterImage clone at the
        // root, ends within 0.4 s and moves the player more than 0.5 units.
        Game.Tap(KeyCode.Space);
        Assert.True(PlayerMovement.Instance.dodging);
        Game.Wait(0.1f);
        Assert.Contains(Engine.RootObjects, o => o.name == "AfterImage(Clone)");
        Game.Wait(0.3f);
        Assert.False(PlayerMovement.Instance.dodging);
        Assert.True(Vector3.Distance(start, PlayerAt) > 0.5f);

        // The player starts sheathed, and Q draws the katana with its sound.
        Assert.True(PlayerMovement.Instance.sheathe);
        Game.Tap(KeyCode.Q);
        Assert.False(PlayerMovement.Instance.sheathe);
        Assert.True(Game.Played("UnsheatheKatana"));
    }

    /// <summary>Puts the player beside a fighter, facing it, as a test may.</summary>
    public static void PlaceBeside(Component target, Vector3 offset)
    {
        // The player looks along -offset, which points back at the target. For example, an offset
        // of (-0.6, 0) puts the player left of the target, looking right along (0.6, 0).
        PlayerMovement.Instance.transform.position = target.transform.position + offset;
        PlayerMovement.Instance.LookAt(-offset, true);
        Game.Wait(0.05f);
    }

    /// <summary>A gesture on the combat stick: each direction held for a frame, then released.</summary>
    public static void Gesture(params Vector2[] directions)
    {
        // Each direction is held for one frame. The axes are zeroed afterwards without a frame, so
        // the caller's next wait delivers the release.
        foreach (var d in directions)
        {
            Engine.SetAxis("CombatX", d.x);
            Engine.SetAxis("CombatY", d.y);
            Engine.Frame();
        }
        Engine.SetAxis("CombatX", 0);
        Engine.SetAxis("CombatY", 0);
    }

    static readonly Vector2 Right = new Vector2(1, 0), Up = new Vector2(0, 1), Left = new Vector2(-1, 0), Down = new Vector2(0, -1);

    [Fact]
    public void GesturesStrikeByPatternAndTheStanceTablesHurtTheEnemyAndWearTheBlade()
    {
        Game.Attempts(() =>
        {
            Exterior();
            var bandit = GameObjectNamed("Bandit").GetComponent<EnemyMelee>();
            PlaceBeside(bandit, new Vector3(-0.6f, 0));
            // Right, Up, Left leaves energy at 80 to the nearest whole number. It takes the bandit
            // to 60 or less, with 0.01 of float tolerance, and wears the katana below 100.
            Gesture(Right, Up, Left);
            Game.Wait(0.5f);
            Assert.True(Game.Played("SwingSmooth"));
            Assert.True(bandit.Health <= 60.01f);
            Assert.True(PlayerCombatant.Instance.KatanaDurability < 100);
            Assert.Equal(80f, PlayerCombatant.Instance.Energy, 0);

            // A charged blow, gathered away from the fight and let go beside the enemy.
            Exterior();
            bandit = GameObjectNamed("Bandit").GetComponent<EnemyMelee>();
            // Q draws the blade, and 1.1 s lets that finish. Then comes the Left, Down gesture,
            // with Down held 1.2 s to reach the Charge stance.
            Game.Tap(KeyCode.Q);
            Game.Wait(1.1f);
            Gesture(Left, Down);
            Engine.SetAxis("CombatY", -1);
            Game.Wait(1.2f);
            Assert.Equal("Charge", PlayerCombatant.Instance.GetCurrentStance());
            // Released beside the bandit, the charge hits double: 100 less 40 times 2 leaves 20,
            // checked to one decimal.
            PlaceBeside(bandit, new Vector3(-0.6f, 0));
            Gesture(Right);
            Game.Wait(0.5f);
            Assert.Equal(100 - 40 * 2, bandit.Health, 1);

            // Without the energy a pattern needs, the gesture does nothing.
            Engine.SetKey(KeyCode.Space, true);
            Hold(KeyCode.A, 3.3f);
            Engine.SetKey(KeyCode.Space, false);
            Assert.True(PlayerCombatant.Instance.Energy < 10);
            Gesture(Right, Up, Left);
            Game.Wait(0.3f);
            Assert.Equal("Idle", PlayerCombatant.Instance.GetCurrentStance());
            Assert.False(PlayerCombatant.Instance.IsAttacking());
        });
    }

    [Fact]
    public void AnEnemyStrikeHurtsThePlayerAndLockPicksATarget()
    {
        Game.Attempts(() =>
        {
            Exterior();
            var bandit = GameObjectNamed("Bandit").GetComponent<EnemyMelee>();
            PlaceBeside(bandit, new Vector3(0, -0.7f));
            // Stands 0.7 below the bandit and steps at most 300 frames until its first hit takes
            // health below 200.
            for (int i = 0; i < 300 && PlayerCombatant.Instance.Health >= 200; i++) Engine.Frame();
            Assert.True(PlayerCombatant.Instance.Health < 200);

            var ronin = GameObjectNamed("Ronin").transform;
            // From halfway between the bandit and the ronin, Tab locks one of them and R switches
            // to another, so the second pick must differ from the first.
            PlayerMovement.Instance.transform.position = (bandit.transform.position + ronin.position) / 2;
            Game.Tap(KeyCode.Tab);
            Game.Wait(0.1f);
            var first = PlayerMovement.Instance.selectedEne;
            Assert.NotNull(first);
            Game.Tap(KeyCode.R);
            Game.Wait(0.1f);
            Assert.NotNull(PlayerMovement.Instance.selectedEne);
            Assert.NotEqual(first, PlayerMovement.Instance.selectedEne);
        });
    }

    [Fact]
    public void BlockingTakesTheBlowOnTheBladeAndCostsEnergy()
    {
        Game.Attempts(() =>
        {
            Exterior();
            var bandit = GameObjectNamed("Bandit").GetComponent<EnemyMelee>();
            Game.Tap(KeyCode.Q);
            Game.Wait(1.1f);
            // Shift is held before stepping in, so the player is defending from the first check.
            // Each frame re-aims the pointer at the bandit's screen position. The loop stops at
            // the first loss of energy or health, so the asserts see one blocked blow: health
            // untouched, energy spent and durability exactly 99.
            Engine.SetKey(KeyCode.LeftShift, true);
            PlaceBeside(bandit, new Vector3(0, -0.7f));
            Assert.True(PlayerMovement.Instance.defending);
            for (int i = 0; i < 600 && PlayerCombatant.Instance.Energy >= 100 && PlayerCombatant.Instance.Health >= 200; i++)
            {
                Engine.SetMouse(Camera.main.WorldToScreenPoint(bandit.transform.position));
                Engine.Frame();
            }
            Assert.Equal(200f, PlayerCombatant.Instance.Health);
            Assert.True(PlayerCombatant.Instance.Energy < 100);
            Assert.Equal(99f, PlayerCombatant.Instance.KatanaDurability);
        });
    }

    [Fact]
    public void TheBowShootsArrowsThatWoundStickInWallsAndCountDown()
    {
        Game.Attempts(() =>
        {
            Exterior();
            // With no arrows yet, holding AIM does not raise the bow.
            Engine.SetKey(KeyCode.Mouse1, true);
            Game.Wait(0.2f);
            Assert.False(PlayerMovement.Instance.bow);
            Engine.SetKey(KeyCode.Mouse1, false);

            // Picking up the arrow drop leaves exactly 5.
            PlaceBeside(GameObjectNamed("ArrowsDrop").transform, new Vector3(0, -0.4f));
            Game.Tap(KeyCode.E);
            Game.Wait(1.5f);
            Assert.Equal(5, PlayerCombatant.Instance.Arrows);

            // He draws far from the bandit, then looses beside it.
            var bandit = GameObjectNamed("Bandit").GetComponent<EnemyMelee>();
            // A 0.7 s draw gives an ordinary arrow. It spends one arrow, leaves the bandit at 60
            // and stays parented to the bandit it hit.
            var arrow = Shoot(0.7f, bandit, new Vector3(-1, 0));
            Assert.Equal(4, PlayerCombatant.Instance.Arrows);
            Assert.True(Game.Played("BowShot"));
            Assert.False(arrow.empowered);
            Game.Wait(0.4f);
            Assert.Equal(60f, bandit.Health);
            Assert.True(Game.Played("ArrowWound"));
            Assert.Same(bandit.transform, arrow.transform.parent);

            Game.Wait(0.7f);
            var ronin = GameObjectNamed("Ronin").GetComponent<EnemyKatana>();
            // A 1.6 s draw is empowered and leaves the ronin at 20. The 0.7 s waits let each shot
            // settle before the next draw.
            arrow = Shoot(1.6f, ronin, new Vector3(-1, 0));
            Assert.True(arrow.empowered);
            Game.Wait(0.4f);
            Assert.Equal(20f, ronin.Health);

            var wall = GameObjectNamed("Level/Wall");
            Game.Wait(0.7f);
            // Fired from 2 units above the wall, looking down, the arrow loses its Rigidbody2D,
            // joins the wall's hierarchy and rests between y 9 and 9.8. Three shots from five
            // leave 2.
            arrow = Shoot(0.7f, wall.transform, new Vector3(0, 2));
            Game.Wait(0.5f);
            Assert.Null(arrow.GetComponent<Rigidbody2D>());
            Assert.True(arrow.transform.IsChildOf(wall.transform.root));
            Assert.InRange(arrow.transform.position.y, 9f, 9.8f);
            Assert.True(Game.Played("ArrowHit"));
            Assert.Equal(2, PlayerCombatant.Instance.Arrows);
        });
    }

    /// <summary>Holds AIM with the stick pulled back, steps beside the target, lets go, and returns the arrow that flew.</summary>
    static Arrow Shoot(float seconds, Component target, Vector3 from)
    {
        // The stick stays back for the whole draw, and the player moves beside the target only at
        // the end. The axis is let go one frame before AIM. The last Arrow(Clone) among root
        // objects is then returned as the arrow just fired.
        Engine.SetKey(KeyCode.Mouse1, true);
        Engine.SetAxis("CombatY", -1);
        Game.Wait(seconds);
        PlaceBeside(target, from);
        Engine.SetAxis("CombatY", 0);
        Engine.Frame();
        Engine.SetKey(KeyCode.Mouse1, false);
        return Engine.RootObjects.Last(o => o.name == "Arrow(Clone)").GetComponent<Arrow>();
    }

    public static GameObject GameObjectNamed(string name)
    {
        // Takes slash paths such as "Level/KeyDrop" and returns null when nothing matches, which
        // the save test's Assert.Null checks use.
        return Game.Find(name);
    }
}
