/*
 * Runs a fan-wielding boss that mixes a two-fan boomerang throw with melee attacks and fleeing.
 * Awake builds the state machine: after detecting the player and unsheathing, Approach may roll
 * into Throw or move into Attack, and Attack ends in Approach or Flee. Throw spawns two boomerang
 * fans mirrored left and right and keeps them in thrownFans, and the boss returns to Approach only
 * after both slots read null. Attack and Flee follow the looping-dash and random-stance pattern of
 * the katana boss.
 */
using UnityEngine;

public class BossFans : Boss
{
  public GameObject fanBoomerang;
  /// <summary>
  /// Chance per evaluation of the Approach to Throw transition; the default 0.33 passes on about a
  /// third of checks.
  /// </summary>
  [Range(0, 1)]
  public float throwChance = 0.33f;
  /// <summary>
  /// Spawn points for the two fans in the boss's local space, turned into world positions with
  /// TransformPoint when thrown.
  /// </summary>
  public Vector2[] throwPositions = new Vector2[] { new Vector2(1.1f, -1.1f), new Vector2(-1.1f, -1.1f) };
  /// <summary>
  /// Local points handed to each Boomerang's Throw, matched by index with throwPositions.
  /// </summary>
  public Vector2[] hands = new Vector2[] { new Vector2(1.1f, 1.1f), new Vector2(-1.1f, 1.1f) };
  /// <summary>
  /// One slot per fan; a slot reads null before a throw and, as with any Unity object, after its
  /// fan is destroyed.
  /// </summary>
  private GameObject[] thrownFans;

  /// <summary>
  /// Call counter for Receive: every second call fires the Receive trigger and resets it to zero.
  /// </summary>
  private int received;

  public override void Awake()
  {
    base.Awake();
    // Allocated before the transitions are added, since the Throw conditions read both slots.
    thrownFans = new GameObject[2];
    fsm.AddInitialState(new FSM.State("Wait", () => { }));
    fsm.AddState(new FSM.State("Unsheathe", Unsheathe));
    fsm.AddState(new FSM.State("Approach", Approach));
    fsm.AddState(new FSM.State("Flee", Flee));
    fsm.AddState(new FSM.State("Throw", Throw));
    fsm.AddState(new FSM.State("Attack", Attack));

    fsm.AddTransition("Wait", "Unsheathe", PlayerDetected);
    fsm.AddTransition("Unsheathe", "Approach", () => HasTimePassed(0.25f));
    fsm.AddTransition("Approach", "Throw", () => PlayerIsInRange(sightRadius, 0.25f) && Random.value <= throwChance);
    fsm.AddTransition("Approach", "Attack", () => PlayerIsInRange() || (PlayerIsAttackingInRange() && Random.value < 0.25f));
    // Throw ends only when both fans are gone and the player is either in melee range or outside
    // the throw check.
    fsm.AddTransition("Throw", "Approach", () => thrownFans[0] == null && thrownFans[1] == null && (PlayerIsInRange() || !PlayerIsInRange(sightRadius, 0.25f)));
    fsm.AddTransition("Attack", "Approach", () => IsAttackFinished() && !PlayerIsInRange() && attackCount < Random.Range(3.0f, 8.0f));
    fsm.AddTransition("Attack", "Flee", () => IsAttackFinished() && HasTimePassed(Random.Range(3.0f, 8.0f)));
    fsm.AddTransition("Flee", "Approach", () => HasTimePassed(Random.Range(3.0f, 6.0f)));
  }

  protected virtual void Throw()
  {
    // The boss stands still for as long as it is in Throw.
    currentSpeed = Vector2.zero;
    // A new pair is thrown only when no fan is out and cooldown is below 0.01; the 2.5 second
    // cooldown set below keeps it from throwing again at once.
    if (thrownFans[0] == null && thrownFans[1] == null && cooldown < 0.01f)
    {
      LookAtPlayer(true);
      if (PlayerIsInRange(sightRadius, 0.25f))
      {
        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position, 1.0f, 0.75f, 0.2f, 0.2f);

        // The boss's back vector rotated by -45 and +45 degrees around z gives two diagonal
        // directions; each fan gets them in opposite order, so the two throws mirror each other.
        Vector2 direction1 = SteeringBehaviours2D.ToVector2(Quaternion.Euler(Vector3.forward * -45) * -transform.up);
        Vector2 direction2 = SteeringBehaviours2D.ToVector2(Quaternion.Euler(Vector3.forward * 45) * -transform.up);

        thrownFans[0] = Instantiate(fanBoomerang, transform.TransformPoint(throwPositions[0]), transform.rotation);
        // throwPositions[0] pairs with hands[0], and index 1 with index 1.
        thrownFans[0].GetComponent<Boomerang>().Throw(this, hands[0], direction1, direction2);
        thrownFans[1] = Instantiate(fanBoomerang, transform.TransformPoint(throwPositions[1]), transform.rotation);
        thrownFans[1].GetComponent<Boomerang>().Throw(this, hands[1], direction2, direction1);
        cooldown = 2.5f;

        foreach (Animator a in spriteAnimators)
        {
          a.SetTrigger("Throw");
        }
      }
    }
  }

  protected virtual void Receive()
  {
    if (received > 0)
    {
      foreach (Animator a in spriteAnimators)
      {
        a.SetTrigger("Receive");
      }
      received = 0;
    }
    else
    {
      received++;
    }
  }

  protected override void Attack()
  {
    attackCount += Time.deltaTime;
    // Matches the katana boss, except that a looping attack ends only when loopAttTime runs out,
    // not when the player dies.
    if (lastAttack != null && lastAttack.loops)
    {
      // We're doing a special attack that loops and it's close to the player
      float storedSpeed = speed;
      speed *= 2.0f; // Dash!

      if (!dodging)
      {
        LookAtPlayer();
        currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);
        // Get a force to pursue path[1] (which tends to the player)
        Vector2 seektoTarget = SteeringBehaviours2D.GetPursueForce(transform, (currentPath.Count > 1) ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position), currentSpeed, PlayerMovement.Instance.moving, speed);
        // If there's an obstacle in front of us, get us away from it
        Vector2 obstacleAvoidanceForce = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed);
        // Example: 1 unit from the player gives 1 - 0.5 = 0.5; 3 units clamps to 1 - 0.9 = 0.1.
        float separationWeight = 1.0f - Mathf.Min((SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f), 0.9f);
        // Keep distance with the close enemies
        Vector2 groupForce = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, separationWeight, 4.0f);
        currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seektoTarget + obstacleAvoidanceForce + groupForce, currentSpeed, speed);
      }
      PlayRepeatedSound("SwingSmooth", 0.2f);

      speed = storedSpeed;
      // loopAttTime falls by frame time; below 0.001 the animators get Stop, specialAttackTime
      // restarts and lastAttack clears.
      loopAttTime -= Time.deltaTime;
      // Loop finished, wait
      if (loopAttTime < 0.001f)
      {
        foreach (Animator a in spriteAnimators)
        {
          a.SetTrigger("Stop");
        }
        animator.SetTrigger("Stop");
        specialAttackTime = 0;
        lastAttack = null;
      }
    }
    else
    {
      // Halving speed each frame brings the boss to a stop while it waits to attack.
      currentSpeed *= 0.5f;
      if (IsAnimationFinished())
      {
        if (cooldown < 0.001f && (PlayerIsInAttackingRange() || PlayerIsAttackingInRange()))
        {
          LookAtPlayer();
          // Choose an attack at random
          StanceInfo attack = stances[Random.Range(0, stances.Length)];
          // Rejects non-attack stances and, until specialAttackTime reaches specialAttackCooldown,
          // looping ones; unlike the katana boss, repeating lastAttack is allowed.
          while (!attack.isAnAttack || (attack.loops && specialAttackTime < specialAttackCooldown))
          {
            attack = stances[Random.Range(0, stances.Length)];
          }
          // Windup is added to cooldown, so 0.5 cooldown plus 0.25 windup gives 0.75.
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
    // The first second always flees; afterwards the boss moves only while closer than 2 units to
    // the player, and otherwise brakes.
    if (!HasTimePassed(1.0f) || Vector2.Distance(transform.position, PlayerCombatant.Instance.transform.position) < 2.0f) // Escape the player
    {
      currentPath = NavMesh2D.GetFleePath(transform.position, PlayerCombatant.Instance.transform.position, 2.0f);
      Vector2 seektoTarget = SteeringBehaviours2D.GetFleeForce(transform, PlayerCombatant.Instance.transform.position, currentSpeed, PlayerMovement.Instance.moving, speed);
      // If there's an obstacle in front of us, get us away from it
      Vector2 obstacleAvoidanceForce = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed);
      // Keep distance with the close enemies
      Vector2 groupForce = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2.0f, 0.5f);
      // Flee steering runs at 35% of speed.
      currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seektoTarget + obstacleAvoidanceForce + groupForce, currentSpeed, speed * 0.35f);
    }
    else
    {
      currentSpeed *= 0.5f;
    }
  }
}
