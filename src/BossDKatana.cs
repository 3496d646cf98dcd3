/*
 * Drives a katana-wielding boss through a state machine built in Awake. It waits until the player
 * is detected, unsheathes in two timed steps, then moves among approaching, attacking, blocking,
 * dodging and fleeing on distance, timer and random checks. Attack either steers a looping special
 * attack toward the player at double speed or picks a random attack stance and starts it through
 * ExecuteAttack. Damage taken while defending and off cooldown schedules a counter with the
 * counter stance. cooldown, lastAttack and attackCount are shared between these paths and the
 * transition conditions.
 */
using System.Collections;
using UnityEngine;

public class BossDKatana : Boss
{
  /// <summary>
  /// Stance launched by Counter; its cooldown plus windup becomes the new cooldown, just as for
  /// attacks chosen in Attack.
  /// </summary>
  public StanceInfo counter;

  /// <summary>
  /// Unsheathe progress: 0 on spawn, 1 after the first Unsheathe call, 2 once 0.4 seconds have
  /// passed; at 2 Unsheathe does nothing.
  /// </summary>
  private int sheathe;

  public override void Awake()
  {
    base.Awake();
    // Wait does nothing each frame; only PlayerDetected moves the boss on.
    fsm.AddInitialState(new FSM.State("Wait", () => { }));
    fsm.AddState(new FSM.State("Unsheathe", Unsheathe));
    fsm.AddState(new FSM.State("Approach", Approach));
    fsm.AddState(new FSM.State("Flee", Flee));
    fsm.AddState(new FSM.State("Block", Block));
    fsm.AddState(new FSM.State("Dodge", Dodge));
    fsm.AddState(new FSM.State("Attack", Attack));

    fsm.AddTransition("Wait", "Unsheathe", PlayerDetected);
    fsm.AddTransition("Unsheathe", "Approach", () => HasTimePassed(0.25f));
    // Melee range always qualifies; a player attacking nearby only leads to Attack on a 25% roll
    // per evaluation.
    fsm.AddTransition("Approach", "Attack", () => PlayerIsInRange() || (PlayerIsAttackingInRange() && Random.value < 0.25f));
    // Dodge and Block share the same guard after one second in Approach; Dodge also needs an 85%
    // roll.
    fsm.AddTransition("Approach", "Dodge", () => PlayerIsAttackingInRange() && HasTimePassed(1.0f) && Random.value < 0.85f);
    fsm.AddTransition("Approach", "Block", () => PlayerIsAttackingInRange() && HasTimePassed(1.0f));
    fsm.AddTransition("Flee", "Approach", () => HasTimePassed(Random.Range(3.0f, 6.0f)));
    // The 3 to 8 second threshold is drawn anew on every evaluation, so this check and the Flee
    // check below can see different limits in the same frame.
    fsm.AddTransition("Attack", "Block", () => IsAttackFinished() && PlayerIsAttacking() && !HasTimePassed(Random.Range(3.0f, 8.0f)));
    fsm.AddTransition("Attack", "Flee", () => IsAttackFinished() && HasTimePassed(Random.Range(3.0f, 8.0f)));
    // attackCount grows by frame time inside Attack, so this compares seconds spent attacking
    // against a fresh random limit between 3 and 8.
    fsm.AddTransition("Attack", "Approach", () => IsAttackFinished() && !PlayerIsInRange() && attackCount < Random.Range(3.0f, 8.0f));
    fsm.AddTransition("Block", "Approach", () => !PlayerIsAttacking() && HasTimePassed(2.0f));
    // dodging is a shared flag; the boss stays in Dodge until it clears, then goes straight to
    // Attack.
    fsm.AddTransition("Dodge", "Attack", () => !dodging);
  }

  public override void Damage(float damage, Combatant aggressor, CollisionInfo ci)
  {
    base.Damage(damage, aggressor, ci);
    // A counter is scheduled only while defending and with no attack cooldown left; the 0.25
    // second delay runs as a coroutine on this boss.
    if (defending && cooldown <= 0)
    {
      StartCoroutine(Counter(0.25f));
    }
  }

  IEnumerator Counter(float wait)
  {
    yield return new WaitForSeconds(wait);
    // cooldown and lastAttack are set before the attack starts, so Attack treats the counter as
    // the current stance, including its looping branch if the counter stance loops. With the
    // default stance values, 0.5 cooldown plus 0 windup gives 0.5.
    StanceInfo chosen = counter;
    cooldown = chosen.cooldown + chosen.windup;
    lastAttack = chosen;
    StartCoroutine(ExecuteAttack(chosen));
  }

  protected override void Unsheathe()
  {
    // The first call adds the boss to the units in combat, clears the Sheathe flag on every sprite
    // animator and plays the sound; later calls wait until 0.4 seconds have passed for the second
    // sound.
    if (sheathe < 2)
    {
      if (sheathe < 1)
      {
        AddToUnitsInCombat();
        sheathe++;
        AudioManager.Instance.PlayRandomizedSound("UnsheatheKatana", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
        foreach (Animator a in spriteAnimators)
        {
          a.SetBool("Sheathe", false);
        }
      }
      else
      {
        if (HasTimePassed(0.4f))
        {
          sheathe++;
          AudioManager.Instance.PlayRandomizedSound("UnsheatheKatana", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
        }
      }
    }
  }

  protected override void Attack()
  {
    attackCount += Time.deltaTime;
    // A looping attack stays active across frames until loopAttTime runs out; a null or
    // non-looping lastAttack falls through to picking a new attack.
    if (lastAttack != null && lastAttack.loops)
    {
      // We're doing a special attack that loops and it's close to the player
      float storedSpeed = speed;
      // Only this frame's steering uses the doubled speed; it is restored below before Attack
      // returns.
      speed *= 2.0f; // Dash!

      if (!dodging)
      {
        LookAtPlayer();
        // The path is recomputed each frame; with fewer than two points the pursue target falls
        // back to the player's position.
        currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);
        // Get a force to pursue path[1] (which tends to the player)
        Vector2 seektoTarget = SteeringBehaviours2D.GetPursueForce(transform, (currentPath.Count > 1) ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position), currentSpeed, PlayerMovement.Instance.moving, speed);
        // If there's an obstacle in front of us, get us away from it
        Vector2 obstacleAvoidanceForce = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed);
        // Separation weight shrinks as the player gets farther: 0.4 units away gives 1 - 0.2 =
        // 0.8, and 1.8 units or more clamps to 0.1.
        float separationWeight = 1.0f - Mathf.Min((SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f), 0.9f);
        // Keep distance with the close enemies
        Vector2 groupForce = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, separationWeight, 4.0f);
        // The summed forces update currentSpeed, with the doubled speed passed as the speed
        // argument.
        currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seektoTarget + obstacleAvoidanceForce + groupForce, currentSpeed, speed);
      }
      PlayRepeatedSound("SwingSmooth", 0.2f);

      speed = storedSpeed;
      // loopAttTime counts down by frame time; the loop ends once it drops below 0.001 or the
      // player dies, sending Stop to the sprite animators and the main animator.
      loopAttTime -= Time.deltaTime;
      // Loop finished, wait
      if (loopAttTime < 0.001f || PlayerCombatant.Instance.dead)
      {
        foreach (Animator a in spriteAnimators)
        {
          a.SetTrigger("Stop");
        }
        animator.SetTrigger("Stop");
        // Resetting specialAttackTime keeps looping stances out of the selection below until it
        // reaches specialAttackCooldown again; clearing lastAttack returns the next frame to the
        // normal branch.
        specialAttackTime = 0;
        lastAttack = null;
      }
    }
    else
    {
      // Outside a loop the boss brakes by halving its speed each frame, for example 4 to 2 to 1.
      currentSpeed *= 0.5f;
      if (IsAnimationFinished())
      {
        // A new attack starts only when the current animation has finished, cooldown is spent and
        // the player is in range or attacking nearby; otherwise the boss just keeps facing the
        // player.
        if (cooldown < 0.001f && (PlayerIsInAttackingRange() || PlayerIsAttackingInRange()))
        {
          LookAtPlayer();
          // Choose an attack at random
          StanceInfo attack = stances[Random.Range(0, stances.Length)];
          // This loop only ends if stances holds an attack allowed right now that is not lastAttack,
          // or lastAttack is the only attack stance; otherwise the frame hangs.
          while (!attack.isAnAttack || (attack == lastAttack && System.Array.FindAll(stances, s => s.isAnAttack).Length > 1) || (attack.loops && specialAttackTime < specialAttackCooldown))
          {
            attack = stances[Random.Range(0, stances.Length)];
          }
          // Windup is added to cooldown, so a stance with 0.5 cooldown and 0.2 windup sets
          // cooldown to 0.7.
          cooldown = attack.cooldown + attack.windup;
          lastAttack = attack;
          StartCoroutine(ExecuteAttack(attack));
        }
        else
        {
          LookAtPlayer();
        }
      }
    }
  }

  protected override void Flee()
  {
    if (lookAgainstPlayerWhenFleeing)
    {
      LookAgainstPlayer();
    }
    else
    {
      LookAtPlayer();
    }
    // For the first second in Flee the boss always runs; after that it runs only while the player
    // is closer than 2 units, and otherwise slows by halving its speed each frame.
    if (!HasTimePassed(1.0f) || Vector2.Distance(transform.position, PlayerCombatant.Instance.transform.position) < 2.0f) // Escape the player
    {
      currentPath = NavMesh2D.GetFleePath(transform.position, PlayerCombatant.Instance.transform.position, 2.0f);
      Vector2 seektoTarget = SteeringBehaviours2D.GetFleeForce(transform, PlayerCombatant.Instance.transform.position, currentSpeed, PlayerMovement.Instance.moving, speed);
      // If there's an obstacle in front of us, get us away from it
      Vector2 obstacleAvoidanceForce = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed);
      // Keep distance with the close enemies
      Vector2 groupForce = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2.0f, 0.5f);
      // Fleeing uses 35% of speed, with group separation weighted at a fixed 2.0 instead of the
      // distance-based weight of the attack dash.
      currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seektoTarget + obstacleAvoidanceForce + groupForce, currentSpeed, speed * 0.35f);
    }
    else
    {
      currentSpeed *= 0.5f;
    }
  }
}
