/*
 * Play tests that start each case with PlayTests.Exterior, drive the player one engine frame at a
 * time with simulated keys, mouse gestures and direct position changes, and assert on each enemy's
 * AI state. State reads the private fsm field of CombatantAI by reflection, and Fight and Spar
 * collect the state names an enemy passes through. The boss test adds a Watcher component for the
 * length of a fight; it fills the caller's move and thrown sets each frame and records the moment
 * the boss falls. Private fields such as executed and deflected are read the same way.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    /// <summary>
    /// Reads the private fsm field by name; if the field is renamed, GetField returns null and
    /// every test here fails on GetValue.
    /// </summary>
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
        // When the player's sword is sheathed, Q (the SHEATHE binding) is tapped and 1.1 s allowed
        // before fighting starts.
        if (PlayerMovement.Instance.sheathe)
        {
            Game.Tap(KeyCode.Q);
            Game.Wait(1.1f);
        }
        // Each pass runs one frame and advances t by one frame's time; the loop ends at the time
        // limit or when either side is dead.
        for (float t = 0; t < seconds && !enemy.dead && !PlayerCombatant.Instance.dead; t += Time.FrameTime)
        {
            // Beyond 1.6 units the player is snapped back to 0.6 from the enemy along the same
            // line, keeping it in reach.
            if (Vector3.Distance(enemy.transform.position, PlayerMovement.Instance.transform.position) > 1.6f)
                PlayerMovement.Instance.transform.position = enemy.transform.position + (PlayerMovement.Instance.transform.position - enemy.transform.position).normalized * 0.6f;
            Engine.SetMouse(Camera.main.WorldToScreenPoint(enemy.transform.position));
            // A thrust comes only when the enemy is idle, the player is not already attacking and
            // has at least 30 energy; otherwise the player blocks.
            bool open = enemy.GetCurrentStance() == "Idle" && !PlayerCombatant.Instance.IsAttacking();
            if (open && PlayerCombatant.Instance.Energy >= 30)
            {
                // Block is released and the player turned to face the enemy for one frame before
                // the gesture, so the thrust starts facing the enemy without guard.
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
        // A dead enemy may take some frames to reach its Dead state, so up to 120 more frames run
        // and the last state recorded is the final one.
        for (int i = 0; i < 120 && enemy.dead && State(enemy) != "Dead"; i++) Engine.Frame();
        states.Add(State(enemy));
        return states;
    }

    /// <summary>Swings at the enemy every so often without pressing home, so that it shows how it
    /// defends, and records its states.</summary>
    static HashSet<string> Spar(CombatantAI enemy, float seconds)
    {
        var states = new HashSet<string>();
        for (float t = 0; t < seconds && !PlayerCombatant.Instance.dead; t += Time.FrameTime)
        {
            if (Vector3.Distance(enemy.transform.position, PlayerMovement.Instance.transform.position) > 1.6f)
                PlayerMovement.Instance.transform.position = enemy.transform.position + (PlayerMovement.Instance.transform.position - enemy.transform.position).normalized * 1.0f;
            // True on about one frame in each 0.7 s: with 1/60 s frames, t near 0, 0.7 and 1.4
            // leaves a remainder below one frame's time.
            if (Mathf.Repeat(t, 0.7f) < Time.FrameTime)
            {
                PlayerMovement.Instance.LookAt(enemy.transform.position - PlayerMovement.Instance.transform.position, true);
                PlayTests.Gesture(new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0));
            }
            Engine.Frame();
            states.Add(State(enemy));
        }
        return states;
    }

    static CombatantAI Enemy(string name) { return PlayTests.GameObjectNamed(name).GetComponent<CombatantAI>(); }

    [Fact]
    public void EachMeleeEnemyPatrolsNoticesApproachesAttacksAndDies()
    {
        // Each enemy is met in a freshly loaded scene: sparred for 8 seconds to bring out its
        // defences, then fought for up to 60.
        Game.Attempts(() =>
        {
            var seen = new HashSet<string>();
            foreach (var name in new[] { "Bandit", "Ronin", "Monk Warrior", "Assassin" })
            {
                PlayTests.Exterior();
                if (name == "Assassin")
                {
                    // For the assassin, standing at NightGate must make it night before the enemy
                    // is looked up.
                    PlayTests.PlaceBeside(PlayTests.GameObjectNamed("NightGate").transform, Vector3.zero);
                    Game.Wait(0.1f);
                    Assert.True(DayNight.Instance.isNight);
                }
                var enemy = Enemy(name);
                Assert.True(enemy.gameObject.activeInHierarchy, name);
                Game.Wait(1);
                Assert.Equal("Patrol", State(enemy));
                // A position other than the origin is required after the first second of patrol.
                Assert.NotEqual(0, enemy.GetComponent<Rigidbody2D>().position.sqrMagnitude);
                var katana = enemy.spriteAnimators[0];
                if (enemy is EnemyKatana) Assert.True(katana.GetBool("Sheathe"));
                // The player starts 2.5 units from the enemy against its up direction.
                PlayerMovement.Instance.transform.position = enemy.transform.position - enemy.transform.up * 2.5f;
                var states = Spar(enemy, 8);
                states.UnionWith(Fight(enemy, 60));
                // At the end a katana fighter's Sheathe flag must be off, unless its Dead state
                // was reached.
                if (enemy is EnemyKatana) Assert.True(states.Contains("Dead") || !katana.GetBool("Sheathe"));
                Assert.True(enemy.dead, name + " " + string.Join(",", states) + " player " + PlayerCombatant.Instance.Health + " enemy " + enemy.Health);
                Assert.True(new[] { "Approach", "Attack", "Dead" }.All(states.Contains), name + ": " + string.Join(",", states) + " player " + PlayerCombatant.Instance.Health + " enemy " + enemy.Health);
                seen.UnionWith(states);
            }
            // Circle, Block, Dodge and Flee need only appear for some one of the four enemies, not
            // for each.
            Assert.Superset(new HashSet<string> { "Circle", "Block", "Dodge", "Flee" }, seen);
        });
    }

    [Fact]
    public void TheArcherKeepsItsDistanceShootsAndFleesWhenClose()
    {
        Game.Attempts(() =>
        {
            PlayTests.Exterior();
            var archer = (EnemyArcher)Enemy("Archer");
            // After PlaceBeside with a 4-unit offset, up to 600 frames run until an arrow whose
            // archer is this one exists among the root objects.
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
            // The player is kept within 1 unit, put back at 0.8 whenever it drifts, for up to 300
            // frames until the archer flees.
            for (int i = 0; i < 300 && !states.Contains("Flee"); i++)
            {
                if (Vector3.Distance(archer.transform.position, PlayerMovement.Instance.transform.position) > 1)
                    PlayTests.PlaceBeside(archer, new Vector3(0, -0.8f));
                Engine.Frame();
                states.Add(State(archer));
            }
            Assert.Contains("Flee", states);

            // Walled in as it flees, it shoots from its corner, and takes up its distance again
            // once the player walks off.
            foreach (var side in new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right })
                Build.Go("Wall", null, archer.transform.position + side * 0.8f).Add<BoxCollider2D>(b => b.size = side.x == 0 ? new Vector2(1.7f, 0.4f) : new Vector2(0.4f, 1.7f));
            for (int i = 0; i < 300 && State(archer) != "Cornered"; i++)
            {
                PlayTests.PlaceBeside(archer, new Vector3(0, -0.4f));
                Engine.Frame();
            }
            Assert.Equal("Cornered", State(archer));
            // Moving the player 4 units away and waiting a second must take the archer out of
            // Cornered.
            PlayerMovement.Instance.transform.position = archer.transform.position + new Vector3(0, -4);
            Game.Wait(1);
            Assert.NotEqual("Cornered", State(archer));
        });
    }

    [Fact]
    public void AFighterWithASingleAttackStanceAttacksAgain()
    {
        foreach (var name in new[] { "Bandit", "Armor" })
        {
            PlayTests.Exterior();
            var fighter = Enemy(name);
            // Of the attack stances only Slash is kept; every stance that is not an attack stays.
            fighter.stances = fighter.stances.Where(s => !s.isAnAttack || s.name == "Slash").ToArray();
            int swings = 0;
            Game.WithoutHanging(() =>
            {
                string last = "Idle";
                for (int i = 0; i < 3600 && swings < 2 && !PlayerCombatant.Instance.dead; i++)
                {
                    if (Vector3.Distance(fighter.transform.position, PlayerMovement.Instance.transform.position) > 1)
                        PlayerMovement.Instance.transform.position = fighter.transform.position - fighter.transform.up * 0.7f;
                    Engine.Frame();
                    // A swing counts on the frame the stance turns to Slash, so one long Slash
                    // counts once; two are needed within 3600 frames.
                    if (fighter.GetCurrentStance() == "Slash" && last != "Slash") swings++;
                    last = fighter.GetCurrentStance();
                }
            });
            Assert.Equal(2, swings);
        }
    }

    [Fact]
    public void TheLastBossApproachesAtNoMoreThanTwiceItsSpeed()
    {
        PlayTests.Exterior();
        PlayTests.PlaceBeside(PlayTests.GameObjectNamed("BridgeFlag").transform, Vector3.zero);
        var shogun = (Boss)Enemy("Shogun");
        // With speed 3, twice the speed is 6; the upper bound allows 0.01 over it, and the lower
        // one requires that it moved at all.
        shogun.speed = 3;
        PlayTests.PlaceBeside(shogun, -shogun.transform.up * 6);
        float fastest = 0;
        for (int i = 0; i < 300 && State(shogun) != "Attack"; i++)
        {
            Engine.Frame();
            if (State(shogun) == "Approach") fastest = Mathf.Max(fastest, shogun.currentSpeed.magnitude);
        }
        Assert.InRange(fastest, 0.1f, 6.01f);
    }

    [Fact]
    public void ABombHurtsEveryFighterInItsBlast()
    {
        PlayTests.Exterior();
        var bomber = (BossBombs)Enemy("Bomber");
        var bandit = Enemy("Bandit");
        // The bandit stands 0.8 beside the player, whose position is the bomb's target; the bomb
        // starts 0.6 above that target.
        PlayTests.PlaceBeside(bandit, new Vector3(-0.8f, 0));
        float health = PlayerCombatant.Instance.Health;
        // It lands on the player, and the blast reaches the bandit beside.
        Vector3 target = PlayerMovement.Instance.transform.position;
        var bomb = Object.Instantiate(bomber.bombPrefab, target + new Vector3(0, 0.6f), Quaternion.identity);
        bomb.Throw(bomber, target);
        Game.Wait(1.5f);
        Assert.True(Game.Played("Explosion"));
        Assert.True(PlayerCombatant.Instance.Health < health);
        // The bandit counts as hurt once its health is below 100.
        Assert.True(bandit.Health < 100);
    }

    [Fact]
    public void AFanDeflectedByASwingTurnsBackToItsThrower()
    {
        PlayTests.Exterior();
        Game.Tap(KeyCode.Q);
        Game.Wait(1.1f);
        var dancer = (BossFans)Enemy("Dancer");
        Vector3 player = PlayerMovement.Instance.transform.position;
        // towards points from the dancer to the player, so LookAt(-towards) turns the player to
        // face the dancer, and the fan starts 1.5 units in front of the player flying at it.
        Vector2 towards = ((Vector2)(player - dancer.transform.position)).normalized;
        PlayerMovement.Instance.LookAt(-towards, true);
        var fan = Object.Instantiate(dancer.fanBoomerang, player - (Vector3)(towards * 1.5f), Quaternion.identity).GetComponent<Boomerang>();
        fan.Throw(dancer, Vector2.zero, towards, towards);
        var deflected = typeof(Boomerang).GetField("deflected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // The 0.45 s wait brings the fan near before the swing gesture; then up to 60 frames are
        // allowed for the private deflected field to be set.
        Game.Wait(0.45f);
        PlayTests.Gesture(new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0));
        for (int i = 0; i < 60 && deflected.GetValue(fan) == null; i++) Engine.Frame();
        Assert.NotNull(deflected.GetValue(fan));
        float distance = Vector3.Distance(fan.transform.position, dancer.transform.position);
        Game.Wait(0.3f);
        // Once deflected, the fan must be nearer the dancer 0.3 s later.
        Assert.True(Vector3.Distance(fan.transform.position, dancer.transform.position) < distance);
    }

    [Fact]
    public void EachBossWaitsFightsWithItsOwnMovesFallsAndIsExecuted()
    {
        foreach (var name in new[] { "Armor", "Bomber", "TwinBlade", "Dancer", "Shogun" })
        {
            Boss boss = null;
            HashSet<string> states = null, moves = null, thrown = null;
            bool fallenExecuted = false;
            int fallenRecorded = 0;
            // A fight the player loses is fought again from the start, as a player would; not one
            // where the boss stays in one attack.
            for (int attempt = 0; attempt < 3 && (boss == null || (!boss.dead && !moves.Any(m => m.StartsWith("held ")))); attempt++)
            {
                PlayTests.Exterior();
                if (name == "Shogun")
                {
                    // The last boss waits for a flag: it appears once the player has crossed the bridge.
                    Assert.False(Enemy(name).gameObject.activeSelf);
                    PlayTests.PlaceBeside(PlayTests.GameObjectNamed("BridgeFlag").transform, Vector3.zero);
                    Assert.Contains("CROSSED_BRIDGE", DataManager.Flags);
                }
                // Far bosses are switched off; one comes back on when the player is near, behind it.
                boss = (Boss)Enemy(name);
                PlayTests.PlaceBeside(boss, boss.transform.up * 6);
                Game.Wait(1);
                Assert.True(boss.gameObject.activeInHierarchy, name);
                // Each boss must be in Wait before the player steps in.
                Assert.Equal("Wait", State(boss));
                // The armor's guard-breaking special comes round once it has been about for 20 seconds.
                if (boss is BossArmor) Game.Wait(20);
                moves = new HashSet<string>();
                thrown = new HashSet<string>();
                // The player then stands 1.5 units from the boss, on the side opposite to where it
                // stood while waiting.
                PlayTests.PlaceBeside(boss, -boss.transform.up * 1.5f);
                states = FightWatching(boss, 90, moves, thrown, out fallenExecuted, out fallenRecorded);
            }
            Assert.True(boss.dead, name + ": " + string.Join(",", states.Concat(moves)) + " player " + PlayerCombatant.Instance.Health + " boss " + boss.Health);
            Assert.True(moves.Count + thrown.Count > 0, name);
            if (name == "Bomber") Assert.Contains("Bomb(Clone)", thrown);
            if (name == "Dancer") Assert.Contains("Fan(Clone)", thrown);
            if (name == "Armor") Assert.Contains("guard-breaking", moves);

            // Fallen, it is finished by a second blow once the execution delay has passed.
            if (name == "Shogun")
            {
                // The last boss's fall starts the closing story, which ends in the credits.
                for (int i = 0; i < 300 && !StoryManager.Instance.IsEventInProgress; i++) Engine.Frame();
                // Return is tapped up to ten times, a second apart, to advance the story until the
                // Credits scene loads.
                for (int i = 0; i < 10 && Game.Scene != "Credits"; i++) { Game.Tap(KeyCode.Return); Game.Wait(1); }
                Assert.Equal("Credits", Game.Scene);
                continue;
            }
            var executed = typeof(Boss).GetField("executed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The armor (unless its death is bland) and the bomber finish themselves as they fall;
            // the others lie fallen until a second blow.
            bool atOnce = boss is BossBombs || (boss is BossArmor && !boss.blandDeath);
            // atOnce must match whether executed was already set on the first frame the boss was
            // dead, as the Watcher recorded it.
            Assert.Equal(atOnce, fallenExecuted);
            // Up to five tries: while a collider is still on, wait 1.6 s, step within 0.6 units,
            // thrust and wait 0.5 s.
            for (int i = 0; i < 5 && !(bool)executed.GetValue(boss); i++)
            {
                Assert.Contains(boss.GetComponentsInChildren<Collider2D>(), c => c.enabled);
                Game.Wait(1.6f);
                PlayTests.PlaceBeside(boss, -boss.transform.up * 0.6f);
                PlayTests.Gesture(new Vector2(0, -1), new Vector2(-1, 0), new Vector2(0, 1));
                Game.Wait(0.5f);
            }
            Assert.True((bool)executed.GetValue(boss), name);
            // Bosses executed at once were counted when they fell; the others add one on
            // execution, e.g. 3 recorded at the fall means 4 now.
            Assert.Equal(fallenRecorded + (atOnce ? 0 : 1), DataManager.EnemiesDead.Count);
            Assert.All(boss.GetComponentsInChildren<Collider2D>(), c => Assert.False(c.enabled));
        }
    }

    /// <summary>The fight above, also noting the boss's attack stances and what it throws.</summary>
    static HashSet<string> FightWatching(Boss boss, float seconds, HashSet<string> moves, HashSet<string> thrown, out bool fallenExecuted, out int fallenRecorded)
    {
        var states = new HashSet<string> { State(boss) };
        var watcher = boss.gameObject.AddComponent<Watcher>();
        watcher.boss = boss;
        watcher.moves = moves;
        watcher.thrown = thrown;
        // First the player steps in and out of reach, where a thrower shows its ranged moves (its
        // state machine draws its chances anew on each change of state).
        for (int i = 0; i < 1200 && (boss is BossBombs || boss is BossFans) && !PlayerCombatant.Instance.dead && thrown.Count == 0; i++)
        {
            float want = (i / 60) % 2 == 0 ? 3 : 1;
            float d = Vector3.Distance(boss.transform.position, PlayerMovement.Instance.transform.position);
            // The player is moved only when more than 0.8 off the wanted distance, along the
            // current line from the boss.
            if (Mathf.Abs(d - want) > 0.8f)
                PlayerMovement.Instance.transform.position = boss.transform.position + (PlayerMovement.Instance.transform.position - boss.transform.position).normalized * want;
            Engine.Frame();
        }
        // The armor swings a few times at a player standing still before the player fights back.
        for (int i = 0; i < 240 && boss is BossArmor; i++) Engine.Frame();
        states.UnionWith(Fight(boss, seconds));
        states.UnionWith(watcher.states);
        fallenExecuted = watcher.fallenExecuted;
        fallenRecorded = watcher.fallenRecorded;
        // Removing the Watcher stops it adding to the caller's sets after this returns.
        Object.Destroy(watcher);
        return states;
    }

    /// <summary>Test-only observer: notes the boss's states, stances, thrown objects and the moment it falls.</summary>
    class Watcher : MonoBehaviour
    {
        public Boss boss;
        /// <summary>
        /// moves and thrown are the caller's sets, filled in place; states is the watcher's own.
        /// </summary>
        public HashSet<string> moves, thrown, states = new HashSet<string>();
        public bool fallen, fallenExecuted;
        public int fallenRecorded;
        float held;
        string lastStance;

        void LateUpdate()
        {
            // Taken once, on the first LateUpdate that sees the boss dead: whether it was already
            // executed and how many enemies were then recorded dead.
            if (boss.dead && !fallen)
            {
                fallen = true;
                fallenExecuted = (bool)typeof(Boss).GetField("executed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(boss);
                fallenRecorded = DataManager.EnemiesDead.Count;
            }
            states.Add(State(boss));
            var stance = boss.GetCurrentStance();
            if (stance != "Idle" && stance != "Stop") moves.Add(stance);
            // Time in one unchanged stance other than Idle accumulates while the boss lives and
            // resets on any change, on death or on Idle; e.g. Slash held for 21 s adds "held
            // Slash".
            held = !boss.dead && stance == lastStance && stance != "Idle" ? held + Time.deltaTime : 0;
            lastStance = stance;
            if (held > 20) moves.Add("held " + stance);
            // Added whenever any of the boss's stances can break guard, whether or not that stance
            // is in use.
            if (boss.stances.Any(s => s.breakGuard)) moves.Add("guard-breaking");
            // Instances of prefabs named Bomb and Fan carry Unity's "(Clone)" suffix, which is how
            // thrown objects are recognised.
            foreach (var o in Engine.RootObjects)
                if (o.name == "Bomb(Clone)" || o.name == "Fan(Clone)") thrown.Add(o.name);
        }
    }
}
