using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    public static string State(CombatantAI ai)
    {
        var fsm = (FSM)typeof(CombatantAI).GetField("fsm", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ai);
        return fsm.GetCurrentStateName();
    }

    /// <summary>Stands by the enemy with the sword drawn, blocking facing it while it swings and
    /// thrusting (a blow no guard stops) when it is open and there is energy for it, as a player would, and records the states
    /// the enemy goes through until it dies or the time is up.</summary>
    public static HashSet<string> Fight(CombatantAI enemy, float seconds)
    {
        var states = new HashSet<string>();
        if (PlayerMovement.Instance.sheathe)
        {
            Game.Tap(KeyCode.Q);
            Game.Wait(1.1f);
        }
        for (float t = 0; t < seconds && !enemy.dead && !PlayerCombatant.Instance.dead; t += Time.FrameTime)
        {
            if (Vector3.Distance(enemy.transform.position, PlayerMovement.Instance.transform.position) > 1.6f)
                PlayerMovement.Instance.transform.position = enemy.transform.position + (PlayerMovement.Instance.transform.position - enemy.transform.position).normalized * 0.6f;
            Engine.SetMouse(Camera.main.WorldToScreenPoint(enemy.transform.position));
            bool open = enemy.GetCurrentStance() == "Idle" && !PlayerCombatant.Instance.IsAttacking();
            if (open && PlayerCombatant.Instance.Energy >= 30)
            {
                Engine.SetKey(KeyCode.LeftShift, false);
                PlayerMovement.Instance.LookAt(enemy.transform.position - PlayerMovement.Instance.transform.position, true);
                Engine.Frame();
                PlayTests.Gesture(new Vector2(0, -1), new Vector2(-1, 0), new Vector2(0, 1));
            }
            else Engine.SetKey(KeyCode.LeftShift, !PlayerCombatant.Instance.IsAttacking());
            Engine.Frame();
            states.Add(State(enemy));
        }
        Engine.SetKey(KeyCode.LeftShift, false);
        for (int i = 0; i < 120 && enemy.dead && State(enemy) != "Dead"; i++) Engine.Frame();
        states.Add(State(enemy));
        return states;
    }

    static CombatantAI Enemy(string name) { return PlayTests.GameObjectNamed(name).GetComponent<CombatantAI>(); }

    [Fact]
    public void EachMeleeEnemyPatrolsNoticesApproachesAttacksAndDies()
    {
        var seen = new HashSet<string>();
        foreach (var name in new[] { "Bandit", "Ronin", "Monk Warrior", "Assassin" })
        {
            PlayTests.Exterior();
            if (name == "Assassin")
            {
                PlayTests.PlaceBeside(PlayTests.GameObjectNamed("NightGate").transform, Vector3.zero);
                Game.Wait(0.1f);
                Assert.True(DayNight.Instance.isNight);
            }
            var enemy = Enemy(name);
            Assert.True(enemy.gameObject.activeInHierarchy, name);
            Game.Wait(1);
            Assert.Equal("Patrol", State(enemy));
            Assert.NotEqual(0, enemy.GetComponent<Rigidbody2D>().position.sqrMagnitude);
            var katana = enemy.spriteAnimators[0];
            if (enemy is EnemyKatana) Assert.True(katana.GetBool("Sheathe"));
            PlayTests.PlaceBeside(enemy, -enemy.transform.up * 1.5f);
            var states = Fight(enemy, 60);
            if (enemy is EnemyKatana) Assert.True(states.Contains("Dead") || !katana.GetBool("Sheathe"));
            Assert.True(enemy.dead, name + " " + string.Join(",", states) + " player " + PlayerCombatant.Instance.Health + " enemy " + enemy.Health);
            Assert.True(new[] { "Approach", "Attack", "Dead" }.All(states.Contains), name + ": " + string.Join(",", states) + " player " + PlayerCombatant.Instance.Health + " enemy " + enemy.Health);
            seen.UnionWith(states);
        }
        Assert.Superset(new HashSet<string> { "Circle", "Block", "Dodge", "Flee" }, seen);
    }

    [Fact]
    public void TheArcherKeepsItsDistanceShootsAndFleesWhenClose()
    {
        PlayTests.Exterior();
        var archer = (EnemyArcher)Enemy("Archer");
        PlayTests.PlaceBeside(archer, -archer.transform.up * 4);
        Arrow arrow = null;
        for (int i = 0; i < 600 && arrow == null; i++)
        {
            Engine.Frame();
            arrow = Engine.RootObjects.Select(o => o.GetComponent<Arrow>()).FirstOrDefault(a => a != null && a.archer == archer);
        }
        Assert.NotNull(arrow);
        Assert.Equal("Attack", State(archer));
        Assert.True(Game.Played("Shot") || Game.Played("BowShot"));

        var states = new HashSet<string>();
        for (int i = 0; i < 300 && !states.Contains("Flee"); i++)
        {
            if (Vector3.Distance(archer.transform.position, PlayerMovement.Instance.transform.position) > 1)
                PlayTests.PlaceBeside(archer, new Vector3(0, -0.8f));
            Engine.Frame();
            states.Add(State(archer));
        }
        Assert.Contains("Flee", states);
    }
}
