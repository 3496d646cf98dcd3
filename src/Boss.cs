/*
 * Base behaviour for boss enemies. It adds Dead and Victory states to the combatant AI's state
 * machine, advances shared timers every frame, and copies movement and guard flags into every
 * sprite animator. Subclasses register their own states and reuse Approach, Block, Dodge and
 * Attack. Damage chooses between a wounding hit, a weapon clash and a guarded hit. Death happens
 * in two stages: the first OnDeath call marks the boss dead and plays its fall, and a later
 * damaging hit after DELAY_EXECUTION calls it again to run the execution.
 */
using UnityEngine;
using System.Collections;

public class Boss : CombatantAI 
{
    /// <summary>
    /// Seconds after the first death during which Damage and Knockback are ignored; after that, any
    /// damaging hit leaves Health at or below zero and calls OnDeath again.
    /// </summary>
    private const float DELAY_EXECUTION = 1.5f;

    /// <summary>
    /// Grows by the frame time in Update and is never reduced here; subclasses compare it with
    /// specialAttackCooldown and reset it to zero when they fire a special attack.
    /// </summary>
    protected float specialAttackTime;
    public float dodgeDistance = 0.75f;

    public float specialAttackMinTime = 2.0f;
    public float specialAttackMaxTime = 5.0f;

    public float specialAttackCooldown = 20.0f;
    /// <summary>
    /// Counts down in Update and is read as ready once below 0.001, so a value of 0.2 blocks
    /// another dodge, attack or shot for about 0.2 seconds.
    /// </summary>
    protected float cooldown;

    protected bool running;

    protected bool dodging;
    public bool IsDodging => dodging;

    protected bool defending;
    protected bool startDefending;

    protected bool defenseImpact;
    protected bool defenseBreak;

    protected bool executed;

    protected float loopAttTime;
    protected float attackCount;

    protected float deadTime;
    protected int deadIndex;

    protected StanceInfo lastAttack;

    public override void Awake()
    {
        base.Awake();

        // Every transition restarts the state timer and drops the guard, so entering Block again
        // raises defending anew and fires StartDefending once more; entering Flee also clears the
        // attack count.
        fsm.OnTransition += (from, to) =>
        {
            elapsedTimeSinceLastTransition = 0;
            defending = false;

            if (to.Equals("Flee")) attackCount = 0;
        };

        fsm.AddState(new FSM.State("Dead", Dead));
        fsm.AddState(new FSM.State("Victory", Victory));

        fsm.AddAnyTransition("Dead", () => dead);

        fsm.AddAnyTransition("Victory", () => PlayerCombatant.Instance.dead);
    }

    protected virtual void Update()
    {
        elapsedTimeSinceLastTransition += Time.deltaTime;

        specialAttackTime += Time.deltaTime;
        cooldown -= Time.deltaTime;
        stunTime -= Time.deltaTime;

        // Stun, knockback and dodging all suspend the state machine; while dodging, the speed
        // zeroed here is rebuilt later in the frame by the Dodging coroutine, which resumes after
        // Update.
        if (!dodging && !knockback && stunTime < 0.001f)
        {
            fsm.Execute();
        }
        else
        {
            currentSpeed = Vector2.zero;
        }

        if (dead) return;

        foreach (Animator a in spriteAnimators)
        {
            a.SetFloat("Speed", currentSpeed.magnitude);
            a.SetBool("Running", running);

            a.SetBool("Defending", defending);

            a.SetFloat("DirX", transform.InverseTransformDirection(currentSpeed).normalized.x);

            if (startDefending) a.SetTrigger("StartDefending");
            if (defenseImpact) a.SetTrigger("DefenseImpact");
            if (defenseBreak) a.SetTrigger("DefenseBreak");
        }

        // The three trigger flags are one-frame pulses: clearing them after sending makes each set
        // fire its animator trigger once.
        defenseImpact = false;
        defenseBreak = false;
        startDefending = false;
    }

    protected void PlayRepeatedSound(string sound = "SwingSmooth", float repeatTime = 0.2f, float volume = 1.0f, float pitch = 1.0f)
    {
        // Mathf.Repeat wraps Time.time into [0, repeatTime), so with repeatTime 0.2 and a 0.016
        // frame, time 0.41 wraps to 0.01 and plays, while 0.43 wraps to 0.03 and does not.
        if (Mathf.Repeat(Time.time, repeatTime) <= Time.deltaTime)
        {
            AudioManager.Instance.PlayRandomizedSound
                (sound, transform.position, volume, pitch, 0.1f, 0.1f);
        }
    }

    public override void Damage(float damage, Combatant aggressor, CollisionInfo ci)
    {
        // Until DELAY_EXECUTION seconds have passed since dying, hits have no effect, so the
        // execution cannot follow the fall at once.
        if (dead && Time.time - deadTime < DELAY_EXECUTION)
            return;

        // A hit goes through when the guard is down or the player's attack is unblockable, and
        // never while dodging; a dodging boss gets no damage and no effects.
        if ((!defending || (ci.playerAttack != null && ci.playerAttack.isUnblockable)) && !dodging)
        {
            if (damage > 0)
            {
                damageReceived = true;
                Health -= damage;

                ParticleEffectManager.Instance.CreateEffect(
                    ParticleEffectManager.EffectType.Blood, transform, -Vector3.forward * 0.01f, 
                    Quaternion.LookRotation(Vector3.forward, transform.position - aggressor.transform.position), true);

                AudioManager.Instance.PlayRandomizedSound("SwordCut", transform.position);

                // This also runs on damaging hits after death, since Health stays at or below
                // zero; that repeated call is what reaches the execution stage.
                if (Health <= 0)
                {
                    OnDeath(aggressor.GetCurrentStance());
                }
            }
            else if (aggressor.IsAttacking())
            {
                if (IsAttacking())
                {
                    ParticleEffectManager.Instance.CreateEffect(
                        ParticleEffectManager.EffectType.Sparks, transform, -transform.up * 0.5f - Vector3.forward * 0.01f);
                }
                else
                {
                    AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position);

                    ParticleEffectManager.Instance.CreateEffect(
                        ParticleEffectManager.EffectType.Sparks, transform, -Vector3.forward * 0.01f);
                }
            }
        }
        else if (defending)
        {
            LookAtPlayer(true);

            // A guard-breaking attack drops the guard and sets a two-second stun, during which
            // Update skips the state machine; any other attack only plays the impact reaction.
            if (ci.playerAttack != null && ci.playerAttack.breakGuard)
            {
                defenseBreak = true;
                defending = false;
                startDefending = false;

                stunTime = 2.0f;
            }
            else defenseImpact = true;

            ParticleEffectManager.Instance.CreateEffect(
                ParticleEffectManager.EffectType.Sparks,
                transform,
                -transform.up * 0.1f - Vector3.forward * 0.01f);

            AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position);
        }
    }

    public override void RangeDamage(float damageMultiplier, Combatant aggressor)
    {
        // Ranged hits are ignored while the current state name contains "Wait", so the boss takes
        // no ranged damage before combat starts.
        if (HasCombatStarted())
        {
            base.RangeDamage(damageMultiplier, aggressor);
        }
    }

    public bool HasCombatStarted()
    {
        return !fsm.GetCurrentStateName().Contains("Wait");
    }

    public override void Knockback(Combatant knockedBack, Combatant knocker, float intensity)
    {
        if (!dead || (Time.time - deadTime > DELAY_EXECUTION))
        {
            base.Knockback(knockedBack, knocker, intensity);
        }
    }

    public override void OnDeath(string lastAttack)
    {
        StopAllCoroutines();

        currentSpeed = Vector2.zero;

        animator.Play("Idle");

        Vector3 position = parentTransform.position;
        // Position is rounded to two decimals, e.g. x 3.14159 becomes RoundToInt(314.159) = 314,
        // times 0.01 = 3.14.
        position.x = Mathf.RoundToInt(position.x * 100) * 0.01f;
        position.y = Mathf.RoundToInt(position.y * 100) * 0.01f;
        position.z = DEATH_Z;
        parentTransform.position = position;

        // The first call only lays the boss down and records deadTime; any later call runs the
        // execution below.
        if (!dead)
        {
            dead = true;
            deadTime = Time.time;
            GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

            foreach (Animator a in spriteAnimators)
            {
                a.SetTrigger("Dead");
                a.SetInteger("DeadIndex", deadIndex);
            }
        }
        else
        {
            RemoveFromUnitsActive();
            RemoveFromUnitsInCombat();

            ParticleEffectManager.Instance.CreateEffect(
                ParticleEffectManager.EffectType.Death, parentTransform, Vector3.forward * -0.1f);

            if (painSounds.Count > 0)
            {
                AudioManager.Instance.PlayRandomizedSound(
                    painSounds[UnityEngine.Random.Range(0, painSounds.Count)].name, transform.position);
            }

            // deadIndex starts at zero, so the first death plays index 0 and the execution index
            // 1, which is also the value saved; BossArmor changes it before this runs.
            deadIndex++;

            executed = true;

            SaveDeath(deadIndex);

            foreach (Animator a in spriteAnimators)
            {
                a.SetInteger("DeadIndex", deadIndex);
            }

            spriteAnimators[1].gameObject.SetActive(false);

            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                c.enabled = false;
            }

            // Each entry is rolled on its own against Random.value in [0, 1], so a probability of
            // 0.3 drops that item in about 30% of executions, and several items can drop together.
            foreach (DropItemChance d in dropItems)
            {
                if (UnityEngine.Random.value < d.probability)
                {
                    GameObject spawnedItem = Instantiate(d.item);
                    spawnedItem.transform.position = transform.position - Vector3.forward * 0.1f;
                }
            }
        }
    }

    protected virtual void Unsheathe()
    {
        AddToUnitsInCombat();
    }

    protected virtual void Victory()
    {
        currentSpeed = Vector2.zero;
    }

    protected virtual void Approach()
    {
        if (!dodging)
        {
            LookAtPlayer();

            Vector2 seek;
            // The second path point is the next waypoint to steer to; with fewer than two points
            // the boss pursues the player directly and adds obstacle avoidance.
            currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);

            seek = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : (Vector2) PlayerCombatant.Instance.transform.position, currentSpeed, PlayerMovement.Instance.moving, speed);

            Vector2 avoidance = currentPath.Count < 2 ?
                SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1f, 1.5f) :
                Vector2.zero;

            // The separation weight shrinks as the player gets farther: 1 at the player, and
            // 1 - 0.9 = 0.1 at 1.8 units or more.
            float separationWeight = 1f - Mathf.Min(SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f, 0.9f);

            Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, separationWeight, 4f);

            currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seek + avoidance + separation, currentSpeed, speed);
        }
    }

    protected virtual void Block()
    {
        currentSpeed = Vector2.zero;
        LookAtPlayer();

        bool wasDefending = defending;

        defending = true;

        if (defending && !wasDefending) startDefending = true;
    }

    protected virtual void Dodge()
    {
        if (!dodging && cooldown < 0.001f)
        {
            // The dodge direction is the vector to the player, flattened and rotated 35 degrees
            // about z: with the player along +x it becomes about (0.82, 0.57). The facing passed
            // below is that direction turned by -90 degrees.
            Vector3 dir = PlayerMovement.Instance.transform.position - transform.position;
            dir.z = 0;
            dir = Quaternion.Euler(new Vector3(0, 0, 35)) * dir;

            cooldown = 0.2f;

            LookAtDirection(new Vector2(dir.y, -dir.x), true);

            StartCoroutine(Dodging(dir.normalized, dodgeDistance, 0.2f));
        }
    }

    protected virtual IEnumerator Dodging(Vector3 direction, float distance = 1, float timeout = 0.25f)
    {
        dodging = true;
        // Speed needed to cover the distance within the timeout; the defaults 0.75 over 0.2
        // seconds give 3.75.
        float intensity = distance / timeout;

        AfterImageEffect.Current.ActivateEffect(spriteAnimators[0].transform, 
            spriteAnimators[0].gameObject.GetComponent<SpriteRenderer>(), 0.2f);

        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position, 1.0f, 0.75f, 0.1f, 0.1f);

        foreach (Animator a in spriteAnimators) a.SetBool("Dodging", dodging);

        while (timeout > 0)
        {
            timeout -= Time.deltaTime;

            if (enabled)
                currentSpeed += (Vector2) direction * intensity * SPEED_BASE * Time.deltaTime;

            yield return null;
        }

        LookAtPlayer(true);

        dodging = false;

        foreach (Animator a in spriteAnimators) a.SetBool("Dodging", dodging);
    }

    public virtual bool IsAttackFinished() => IsAnimationFinished() && cooldown < 0.001f;

    protected virtual void Attack()
    {
        currentSpeed *= 0.5f;

        if (IsAnimationFinished())
        {
            if (cooldown < 0.001f)
            {
                if (PlayerIsInAttackingRange() || PlayerIsAttackingInRange())
                {
                    LookAtPlayer();

                    StanceInfo attack = stances[Random.Range(0, stances.Length)];
                    // This loops until it draws an attack stance other than the previous one, unless
                    // that one is the only attack stance.
                    while (!attack.isAnAttack || (attack == lastAttack && System.Array.FindAll(stances, s => s.isAnAttack).Length > 1))
                        attack = stances[Random.Range(0, stances.Length)];

                    // The cooldown covers the windup too, so with windup 0.4 and cooldown 0.6 the
                    // next attack cannot start until 1.0 seconds after this one began.
                    cooldown = attack.cooldown + attack.windup;

                    lastAttack = attack;

                    StartCoroutine(ExecuteAttack(attack));
                }
                else
                {
                    LookAtPlayer();
                }
            }
            else
            {
                LookAtPlayer();
            }
        }
    }

    protected virtual IEnumerator ExecuteAttack(StanceInfo attack)
    {
        foreach (Animator a in spriteAnimators)
        {
            a.SetTrigger(attack.name);
        }

        if (attack.loops)
        {
            loopAttTime = Random.Range(specialAttackMinTime, specialAttackMaxTime);
        }

        if (attack.windup > 0)
        {
            // Sprite animators get the trigger at once, but the main animator, the displacement
            // and the swing sound wait for the windup.
            yield return new WaitForSeconds(attack.windup);
        }

        animator.SetTrigger(attack.name);
        Displace(this, transform.TransformDirection(attack.displacement), 0.2f, 0.5f);

        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position);
    }
}
