/*
 * Checks single rules outside play, on objects built directly or on the main menu: hits blocked by
 * line of sight, the audio channel pool, and a screenshot's PNG round trip.
 */
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void AHitNeedsAClearLineBetweenTheFighters()
    {
        Game.Start("MainMenu");
        var playerObject = new GameObject("Player");
        // The object is deactivated before PlayerCombatant is added, so Unity holds back that
        // component's Awake.
        playerObject.SetActive(false);
        var player = playerObject.AddComponent<PlayerCombatant>();
        var enemy = Build.Go("Enemy", null, new Vector3(3, 0)).Add<Combatant>();
        var wall = Build.Go("Wall", null, new Vector3(1.5f, 0)).Add<BoxCollider2D>();

        // The wall at x 1.5 sits between the player at the origin and the enemy at x 3, so the
        // 1-damage hit leaves the enemy at 100.
        enemy.ExecuteHit(new Combatant.CollisionInfo { enemyDamageReceived = 1 }, enemy, player);
        Assert.Equal(100f, enemy.Health);

        // A 3-unit cast to the right ignores the wall while it is on the Enemies layer and reports
        // it once it is on layer 0.
        wall.gameObject.layer = Build.Layer("Enemies");
        Assert.Null(SteeringBehaviours2D.IsObstacleInFront(playerObject.transform, new Vector2(1, 0), 3f, 0.01f).collider);
        wall.gameObject.layer = 0;
        Assert.Equal(wall, SteeringBehaviours2D.IsObstacleInFront(playerObject.transform, new Vector2(1, 0), 3f, 0.01f).collider);
    }

    [Fact]
    public void AnEffectChannelReturnsToThePoolOnceItsClipEnds()
    {
        Game.Start("MainMenu");
        Game.Wait(1);
        var manager = AudioManager.Instance.transform;
        int Playing()
        {
            int n = 0;
            // Counts the active children of the AudioManager, one for each sounding channel.
            for (int i = 0; i < manager.childCount; i++) if (manager.GetChild(i).gameObject.activeSelf) n++;
            return n;
        }
        // BambooHit holds one channel through 0.3 s and frees it by 0.7 s.
        AudioManager.Instance.PlaySound("BambooHit", Vector3.zero);
        Assert.Equal(1, Playing());
        Game.Wait(0.3f);
        Assert.Equal(1, Playing());
        Game.Wait(0.4f);
        Assert.Equal(0, Playing());
    }

    [Fact]
    public void AScreenshotSurvivesItsPngRoundTrip()
    {
        Game.Start("MainMenu");
        var camera = Build.MainCamera().gameObject.Add<CameraPixelPerfect>();
        var shot = camera.TakeScreenshot(256, 144);
        // The 2 by 2 size is only a start, because LoadImage resizes the texture to the PNG's
        // size.
        var read = new Texture2D(2, 2);
        Assert.True(read.LoadImage(shot.EncodeToPNG()));
        Assert.Equal(256, read.width);
        Assert.Equal(144, read.height);
    }
}
