/*
 * Final boss behaviour: Awake builds a state machine that waits until the player is seen,
 * unsheathes, then moves between approaching, attacking, blocking, dodging and fleeing. Approach
 * speeds up the longer it lasts, and an attack begun while moving fast uses a fixed stance. A
 * looping stance turns Attack into a chase that runs until loopAttTime is used up, and
 * attackCount, fed by time spent attacking, decides when to flee.
 */
using UnityEngine;

public class FinalBoss : Boss
{
    /// <summary>
    /// Index into stances used when Attack starts at high speed; that pick skips the attack-stance
    /// and no-repeat checks.
    /// </summary>
    public int attackIndexAfterRun = 0;

    /// <summary>
    /// x and y are the min and max of the random wait before Flee returns to Approach.
    /// </summary>
    public Vector2 fleeTimeMinMax = new Vector2(2, 4);
    /// <summary>
    /// x and y bound the attackCount threshold, in seconds accumulated in Attack, that sends the
    /// boss to Flee.
    /// </summary>
    public Vector2 attackTimeMinMax = new Vector2(4, 10);
    public float dodgeChanceApproach = 0.85f;
    public float blockChanceAttacked = 0.5f;

    public override void Awake()
    {
        base.Awake();

        // State Machine
        fsm.AddInitialState(new FSM.State("Wait", () => { }));
        fsm.AddState(new FSM.State("Unsheathe", () => { Unsheathe(); }));
        fsm.AddState(new FSM.State("Approach", () => { Approach(); }));
        fsm.AddState(new FSM.State("Flee", () => { Flee(); }));
        fsm.AddState(new FSM.State("Block", () => { Block(); }));
        fsm.AddState(new FSM.State("Dodge", () => { Dodge(); }));
        fsm.AddState(new FSM.State("Attack", () => { Attack(); }));

        // Wait has an empty action, so the boss stands still until PlayerDetected holds.
        fsm.AddTransition("Wait", "Unsheathe", () => { return PlayerDetected(); });

        fsm.AddTransition("Unsheathe", "Approach", () => { return HasTimePassed(0.25f); });

        // The 0.25 roll, like the other rolls in these predicates, repeats frame to frame while
        // the state lasts, because FSM.Execute reseeds Random.
        fsm.AddTransition("Approach", "Attack", () => { return PlayerIsInRange() || (PlayerIsAttackingInRange() && Random.value < 0.25f); });
        fsm.AddTransition("Approach", "Dodge", () => { return PlayerIsAttackingInRange() && HasTimePassed(1f) && Random.value < dodgeChanceApproach; });
        // Same trigger as Dodge without the roll, so when both hold, whichever comes first in the
        // transition table wins.
        fsm.AddTransition("Approach", "Block", () => { return PlayerIsAttackingInRange() && HasTimePassed(1f); });

        fsm.AddTransition("Flee", "Approach", () => { return HasTimePassed(Random.Range(fleeTimeMinMax.x, fleeTimeMinMax.y)); });

        fsm.AddTransition("Attack", "Block", () => { return IsAttackFinished() && PlayerIsAttacking() && Random.value < blockChanceAttacked; });
        // With the defaults the threshold is 4 to 10, so at least 4 s of attacking pass before
        // fleeing.
        fsm.AddTransition("Attack", "Flee", () => { return IsAttackFinished() && (attackCount > Random.Range(attackTimeMinMax.x, attackTimeMinMax.y)); });
        fsm.AddTransition("Attack", "Approach", () => { return IsAttackFinished() && !PlayerIsInRange(); });

        fsm.AddTransition("Block", "Approach", () => { return !PlayerIsAttacking() && HasTimePassed(2f); });

        fsm.AddTransition("Dodge", "Attack", () => { return !dodging; });
    }

    protected override void Approach()
    {
        if (!dodging)
        {
            LookAtPlayer(false);

            currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);

            Vector2 pursue = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position),
                currentSpeed, PlayerMovement.Instance.moving, speed);
            Vector2 obstacleAvoidance = currentPath.Count < 2 ? SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1, 1.5f) : Vector2.zero;
            float impact = 1 - Mathf.Min(SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f, 0.9f);
            Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, impact);

            // After steering, the result is scaled by 1 at entry, 1.5 after 1.5 s, and 2 from 3 s
            // on.
            currentSpeed = SteeringBehaviours2D.ApplySteeringForce(pursue + obstacleAvoidance + separation, currentSpeed, speed);

            // Increase speed over time
            currentSpeed *= Mathf.Min(1 + elapsedTimeSinceLastTransition / 3f, 2f);
        }
    }

    protected override void Attack()
    {
        // Feeds the Attack to Flee threshold.
        attackCount += Time.deltaTime;

        // A looping stance turns Attack into a pursuit at double speed until loopAttTime runs out.
        if (lastAttack != null && lastAttack.loops)
        {
            float storedSpeed = speed;
            // Doubled only for the steering calls below and restored afterwards, so other code
            // sees the normal value.
            speed *= 2f;
            if (!dodging)
            {
                LookAtPlayer(false);

                currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);

                Vector2 pursue = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position),
                    currentSpeed, PlayerMovement.Instance.moving, speed);
                // Unlike Approach, obstacle avoidance applies here even when the path has a next
                // point.
                Vector2 obstacleAvoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1, 1.5f);
                float impact = 1 - Mathf.Min(SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f, 0.9f);
                Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, impact);

                currentSpeed = SteeringBehaviours2D.ApplySteeringForce(pursue + obstacleAvoidance + separation, currentSpeed, speed);
            }

            // Turning sounds
            PlayRepeatedSound("SwingSmooth", 0.2f, 1, 1f);

            speed = storedSpeed;

            // When it runs out, the Stop triggers end the loop animation.
            loopAttTime -= Time.deltaTime;
            if (loopAttTime < 0.001f)
            {
                foreach (Animator a in spriteAnimators)
                    a.SetTrigger("Stop");

                animator.SetTrigger("Stop");

                // Restarts the count the stance pick compares with specialAttackCooldown before
                // another looping stance, and clearing lastAttack sends later frames to the normal
                // branch.
                specialAttackTime = 0f;
                lastAttack = null;
            }
        }
        else
        {
            // Measured before the halving below: with speed 3, a magnitude above about 4 counts as
            // running.
            bool wasRunning = currentSpeed.magnitude > speed * 1.33333f;

            currentSpeed *= 0.5f;
            if (IsAnimationFinished())
            {
                if (cooldown < 0.001f)
                {
                    if (PlayerIsInAttackingRange() || PlayerIsAttackingInRange())
                    {
                        LookAtPlayer(false);
                        Combatant.StanceInfo si = stances[Random.Range(0, stances.Length)];
                        if (wasRunning)
                        {
                            // Replaces the random pick.
                            si = stances[attackIndexAfterRun];
                        }
                        else
                        {
                            // Looping stances are skipped until specialAttackCooldown has passed,
                            // so another attack stance must be available, or lastAttack must be the
                            // only one.
                            while (!si.isAnAttack || (si == lastAttack && System.Array.FindAll(stances, s => s.isAnAttack).Length > 1) || (si.loops && specialAttackTime < specialAttackCooldown))
                                si = stances[Random.Range(0, stances.Length)];
                        }

                        // Windup plus recovery; lastAttack also decides whether the next frames
                        // run the looping branch.
                        cooldown = si.cooldown + si.windup;

                        lastAttack = si;
                        StartCoroutine(ExecuteAttack(si));
                    }
                    else
                        LookAtPlayer(false); // Keep watching player
                }
                else
                    LookAtPlayer(false); // Keep watching player
            }
        }
    }

    protected override void Flee()
    {
        if (lookAgainstPlayerWhenFleeing)
            LookAgainstPlayer();
        else
            LookAtPlayer(false);

        // Avoid going too far
        if (!HasTimePassed(1) || Vector2.Distance(transform.position, PlayerCombatant.Instance.transform.position) < 2)
        {
            // Flee steering runs only in the state's first second or while the player is within 2
            // units; otherwise speed halves each frame.
            currentPath = NavMesh2D.GetFleePath(transform.position, PlayerCombatant.Instance.transform.position, 2);

            Vector2 fleeFrom = SteeringBehaviours2D.GetFleeForce(transform, PlayerCombatant.Instance.transform.position,
                currentSpeed, PlayerMovement.Instance.moving, speed);
            Vector2 obstacleAvoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1, 1.5f);
            Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2, 0.5f);

            // Fleeing is capped at 35 percent of speed.
            currentSpeed = SteeringBehaviours2D.ApplySteeringForce(fleeFrom + obstacleAvoidance + separation, currentSpeed, speed * 0.35f);
        }
        else
            currentSpeed *= 0.5f;
    }
}
