/*
 * Generic melee enemy: builds a state machine of patrol, alarm, approach, circle, flee, block,
 * dodge and attack states, plus a Dead state any state can reach, and Update drives it each frame.
 * State actions only set currentSpeed, facing and flags; Update then copies speed and the
 * one-frame defence flags into every sprite animator and clears those flags. Dodging and
 * ExecuteAttack run as coroutines, and cooldown, shared by dodges and attacks, gates when the next
 * one may start. Subclasses replace InitializeFSM and the state actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyMelee : CombatantAI
{
    #region STATE VARS

    public bool IsDodging { get { return dodging; } }

    protected bool running;
    protected bool dodging;
    protected bool defending;
    protected bool startDefending;
    protected bool defenseImpact;
    protected bool defenseBreak;

    public float dodgeDistance = 1f;

    [Range(0f, 1f)]
    public float blockChance = 0.25f;
    [Range(0f, 1f)]
    public float dodgeInsteadOfBlockingChance = 0.25f;

    public float minAttComboTime = 0.5f;
    public float maxAttComboTime = 1.5f;

    public float circlingTime = 2f;

    /// <summary>
    /// Counts down in Update and counts as expired below 0.001; attacks set it to windup plus
    /// recovery, and Dodging sets it to 0.2 after a dodge.
    /// </summary>
    protected float cooldown = 0f;

    #endregion

    /// <summary>
    /// Compared in Attack so the same stance is not picked twice in a row.
    /// </summary>
    protected Combatant.StanceInfo lastAttack = null;
    /// <summary>
    /// Time.time when the last attack's windup ended; the Approach to Circle test reads it.
    /// </summary>
    protected float lastAttackTime = 0f;

    public override void Awake()
    {
        base.Awake();

        // Every state change restarts elapsedTimeSinceLastTransition and drops the guard, so Block
        // has to set defending again each frame it runs.
        fsm.OnTransition += (from, to) => { elapsedTimeSinceLastTransition = 0;  defending = false; };

        // Dead must be registered before the any-transition below, since AddAnyTransition looks it
        // up by name and throws if it is missing; the AddInitialState call in InitializeFSM then
        // makes Patrol current.
        fsm.AddState(new FSM.State("Dead", () => { Dead(); }));

        fsm.AddAnyTransition("Dead", () => { return dead; });

        InitializeFSM();
    }

    protected virtual void InitializeFSM()
    {
        fsm.AddInitialState(new FSM.State("Patrol", () => { Patrol(); }));
        fsm.AddState(new FSM.State("AlarmOn", () => { AlarmOn(); }));
        fsm.AddState(new FSM.State("AlarmOff", () => { AlarmOff(); }));
        fsm.AddState(new FSM.State("Approach", () => { Approach(); }));
        fsm.AddState(new FSM.State("Flee", () => { Flee(); }));
        fsm.AddState(new FSM.State("Circle", () => { Circle(); }));
        fsm.AddState(new FSM.State("Block", () => { Block(); }));
        fsm.AddState(new FSM.State("Dodge", () => { Dodge(); }));
        fsm.AddState(new FSM.State("Attack", () => { Attack(); }));

        fsm.AddTransition("Patrol", "AlarmOn", PlayerDetected);

        // Always true, so AlarmOn's action runs for a single frame before Approach.
        fsm.AddTransition("AlarmOn", "Approach", () => { return true; });
        fsm.AddTransition("AlarmOff", "Patrol", () => { return true; });

        fsm.AddTransition("Approach", "Attack", () => { return HasTimePassed(0.2f) && (PlayerIsInRange() || PlayerIsAttackingInRange()); });
        // Circles only if the last attack's windup ended less than circlingTime before this
        // Approach began: with circlingTime 2, an attack at t=10 and Approach entered at 11.5, at
        // t=13 the test is 3 < 2 + 1.5, true.
        fsm.AddTransition("Approach", "Circle", () => { return PlayerIsInRange(attackRange * 2f, 0.1f) && Time.time - lastAttackTime < circlingTime + elapsedTimeSinceLastTransition; });
        fsm.AddTransition("Circle", "Approach", () => { return !PlayerIsInRange(attackRange * 2f, 0.1f) || PlayerIsInRange() || HasTimePassed(circlingTime); });
        // FSM.Execute reseeds Random with a seed that changes only on transitions, so with the
        // same calls in the same order this roll repeats each frame; a failed roll stays failed
        // until the state changes.
        fsm.AddTransition("Circle", "Dodge", () => { return PlayerIsAttackingInRange() && Random.Range(0f, 1f) <= dodgeInsteadOfBlockingChance; });
        fsm.AddTransition("Circle", "Block", () => { return PlayerIsAttackingInRange() && Random.Range(0f, 1f) <= blockChance; });

        fsm.AddTransition("Flee", "Dodge", () => { return PlayerIsAttacking() && Random.Range(0f, 1f) <= dodgeInsteadOfBlockingChance; });
        fsm.AddTransition("Flee", "Block", () => { return PlayerIsAttacking() && Random.Range(0f, 1f) <= blockChance; });
        fsm.AddTransition("Flee", "Approach", () => { return !PlayerIsInRange(attackRange * 1.5f, 0.1f) || HasTimePassed(2f); });

        // The random combo time is drawn every frame but, under that same seeding, comes out the
        // same for as long as Attack lasts.
        fsm.AddTransition("Attack", "Flee", () => { return IsAttackFinished() && HasTimePassed(Random.Range(minAttComboTime, maxAttComboTime)); });
        fsm.AddTransition("Attack", "Approach", () => { return IsAttackFinished() && !PlayerIsInRange(); });

        fsm.AddTransition("Block", "Approach", () => { return !PlayerIsAttacking() && HasTimePassed(1.5f); });

        // Update does not run the machine while dodging, so Dodge is left only after the Dodging
        // coroutine clears the flag; if cooldown blocked the dodge, dodging stays false and the
        // state is left on the next frame.
        fsm.AddTransition("Dodge", "Attack", () => { return !dodging && PlayerIsInRange(); });
        fsm.AddTransition("Dodge", "Approach", () => { return !dodging; });

        // While UnitsInCombat is not empty this keeps overriding AlarmOff's always-true exit, so
        // the unit returns to Patrol only once that count reaches zero.
        fsm.AddAnyTransition("AlarmOff", () => { return !dead && PlayerCombatant.Instance.dead && UnitsInCombat.Count > 0; });
    }

    protected virtual void Update()
    {
        elapsedTimeSinceLastTransition += Time.deltaTime;
        cooldown -= Time.deltaTime;
        stunTime -= Time.deltaTime;

        // A dodge, a knockback or any remaining stun freezes all state logic; the two-second stun
        // from a guard break works through this.
        if (!dodging && !knockback && stunTime < 0.001f)
            fsm.Execute();
        else
            currentSpeed = Vector2.zero;

        // Dead units skip the animator updates, so the pulse flags below are no longer cleared.
        if (dead)
            return;

        foreach (Animator a in spriteAnimators)
        {
            a.SetFloat("Speed", currentSpeed.magnitude);
            a.SetBool("Running", running);
            a.SetBool("Defending", defending);

            // Only the size of the local x direction is sent, so left and right motion give the
            // same value, and zero velocity gives zero.
            a.SetFloat("DirX", Mathf.Abs(transform.InverseTransformDirection(currentSpeed).normalized.x));

            if (startDefending)
                a.SetTrigger("StartDefending");

            if (defenseImpact)
                a.SetTrigger("DefenseImpact");

            if (defenseBreak)
                a.SetTrigger("DefenseBreak");
        }

        // The defence flags are pulses: Block or Damage sets them, they are forwarded once as
        // triggers, then cleared.
        defenseImpact = false;
        defenseBreak = false;
        startDefending = false;
    }

    #region BASIC FSM

    protected virtual void AlarmOn()
    {
        currentSpeed = Vector2.zero;
        AddToUnitsInCombat();
    }

    protected virtual void AlarmOff()
    {
        currentSpeed = Vector2.zero;
        RemoveFromUnitsInCombat();
    }

    public override void Damage(float damage, Combatant aggressor, Combatant.CollisionInfo ci)
    {
        // An unblockable player attack is handled as if the enemy were not defending.
        if (!defending || (ci.playerAttack != null && ci.playerAttack.isUnblockable))
        {

            // A dodging enemy takes no damage; it reacts only if it is also defending, in the
            // guard branch below.
            if (!dodging)
            {
                if (damage > 0)
                {
                    damageReceived = true; // for FSM comparisons, to trigger the end of a sequence of attacks

                    Health -= damage;
                    ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Blood, transform, -Vector3.forward * 0.01f,
                         Quaternion.LookRotation(Vector3.forward, transform.position - aggressor.transform.position));
                    AudioManager.Instance.PlayRandomizedSound("SwordCut", transform.position, 1, 1, 0.2f, 0.2f);

                    if (Health <= 0)
                        OnDeath(aggressor.GetCurrentStance());
                }
                else if(IsAttacking() && aggressor.IsAttacking())
                {
                    // Zero or negative damage only makes sparks, and only when both combatants are
                    // attacking.
                    ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparks, transform, -transform.up * 0.5f - Vector3.forward * 0.01f);
                }
                return;
            }
        }
        if (defending)
        {
            LookAtPlayer(true); // Turn to player to see who hit you

            // Check if player broke your guard
            if (ci.playerAttack != null && ci.playerAttack.breakGuard)
            {
                defenseBreak = true;
                defending = false;
                startDefending = false;
                // Two seconds of stun stop fsm.Execute in Update, and since defending is cleared,
                // the next hit deals damage.
                stunTime = 2f;
            }
            else
                defenseImpact = true;

            ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparks, transform, -transform.up * 0.1f - Vector3.forward * 0.01f );
            AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position, 1, 1, 0.2f, 0.2f);
        }
    }

    public override void Knockback(Combatant knockedBack, Combatant knocker, float intensity)
    {
        if (!dodging) // ignore dodging Combatants
            base.Knockback(knockedBack, knocker, intensity);
    }

    public override void OnDeath(string lastAttack)
    {
        base.OnDeath(lastAttack);

        // Maps the killing stance name, held by the string parameter that hides the lastAttack
        // field, to a death index: Slash with Vertical gives 9, other Slash names 4 to 8, Idle
        // names 0 to 3, anything else 8; the name must not be null.
        int deathIndex = -1;
        if (lastAttack.Contains("Slash"))
        {
            if (lastAttack.Contains("Vertical"))
                deathIndex = 9;
            else
                deathIndex = Random.Range(4, 9);
        }
        else if (lastAttack.Contains("Idle"))
        {
            deathIndex = Random.Range(0, 4);
        }
        else
        {
            deathIndex = 8;
        }

        if (blandDeath)
            deathIndex = 8;

        foreach (Animator a in spriteAnimators)
        {
            a.SetTrigger("Dead");
            a.SetInteger("DeadIndex", deathIndex);
        }

        // spriteAnimators must hold at least two entries.
        spriteAnimators[1].gameObject.SetActive(false); // hide shadow

        SaveDeath(deathIndex);
    }

    #endregion

    #region COMBAT BEHAVIOUR FSM

    protected virtual void Approach()
    {
        if (!dodging)
        {
            LookAtPlayer(false);

            // The path is rebuilt every frame; index 1 is the point steered to, and with fewer
            // than two points the enemy heads straight for the player and adds obstacle avoidance
            // instead.
            currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);

            Vector2 pursue = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position),
                currentSpeed, PlayerMovement.Instance.moving, speed);
            Vector2 obstacleAvoidance = currentPath.Count < 2 ? SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1, 1.5f) : Vector2.zero;
            // Weights separation by nearness to the player: 1 at distance 0, 0.5 at distance 1,
            // and 0.1 from distance 1.8 onward.
            float impact = 1 - Mathf.Min(SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude * 0.5f, 0.9f);
            Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, impact);

            currentSpeed = SteeringBehaviours2D.ApplySteeringForce(pursue + obstacleAvoidance + separation, currentSpeed, speed);
        }
    }

    protected virtual void Block()
    {
        currentSpeed = Vector2.zero;

        LookAtPlayer(false);

        // startDefending is raised only on the first Block frame, since OnTransition clears
        // defending on each state change.
        bool wasDefending = defending;
        defending = true;
        if (defending && !wasDefending)
            startDefending = true;
    }

    protected virtual void Dodge()
    {
        if (!dodging && cooldown < 0.001f)
        {
            currentSpeed = Vector2.zero;
            Vector3 directionToLookAt = transform.position - PlayerCombatant.Instance.transform.position;
            directionToLookAt.z = 0;
            // Turns the away-from-player vector by -150 to 149 degrees, so the dodge can also lead
            // toward the player.
            directionToLookAt = Quaternion.Euler(new Vector3(0, 0, Random.Range(-150, 150))) * directionToLookAt;
            StartCoroutine(Dodging(directionToLookAt.normalized, dodgeDistance));
        }
    }

    protected virtual IEnumerator Dodging(Vector3 direction, float distance = 1f, float timeout = 0.25f)
    {
        dodging = true;
        // Taken before the loop counts timeout down; the defaults 1 and 0.25 give 4 per second,
        // then scaled by SPEED_BASE.
        float intensity = distance / timeout;

        AfterImageEffect.Current.ActivateEffect(spriteAnimators[0].transform, spriteAnimators[0].gameObject.GetComponent<SpriteRenderer>(), 0.2f);

        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position, 1, 0.75f, 0.1f, 0.1f);

        foreach (Animator a in spriteAnimators)
            a.SetBool("Dodging", dodging);

        while (timeout > 0)
        {
            timeout -= Time.deltaTime;
            // Update zeroes currentSpeed while dodging and yield-null coroutines resume after
            // Update, so each frame's push is not added onto the previous one.
            yield return null;

            // Skipped while the component is disabled, but the timeout still runs out.
            if (enabled)
                currentSpeed += SteeringBehaviours2D.ToVector2(direction) * intensity * SPEED_BASE * Time.deltaTime;
        }
        // This short cooldown keeps a new dodge or attack from starting at once.
        cooldown = 0.2f;
        dodging = false;

        foreach (Animator a in spriteAnimators)
            a.SetBool("Dodging", dodging);
    }

    public virtual bool IsAttackFinished()
    {
        // The FSM exits from Attack wait on this: the animation must have ended and the windup
        // plus recovery set by Attack must have run out.
        return IsAnimationFinished() && cooldown < 0.001f;
    }

    protected virtual void Attack()
    {
        // Halved on every frame, so the enemy stops quickly while attacking.
        currentSpeed *= 0.5f;
        if (IsAnimationFinished())
        {
            if (cooldown < 0.001f)
            {
                if (PlayerIsInAttackingRange() || PlayerIsAttackingInRange())
                {
                    LookAtPlayer(false);
                    // stances must contain at least one attack stance, or the pick loop below
                    // never ends.
                    Combatant.StanceInfo si = stances[Random.Range(0, stances.Length)];
                    // Never repeats the previous attack, unless it is the only attack stance.
                    while (!si.isAnAttack || (si == lastAttack && System.Array.FindAll(stances, s => s.isAnAttack).Length > 1))
                        si = stances[Random.Range(0, stances.Length)];

                    // Windup 0.3 and cooldown 0.5 keep IsAttackFinished false for 0.8 s.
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

    protected virtual IEnumerator ExecuteAttack(Combatant.StanceInfo attack)
    {
        foreach (Animator a in spriteAnimators)
            a.SetTrigger(attack.name);
        yield return new WaitForSeconds(attack.windup);
        // The stance displacement is local and is turned into world space for the lunge.
        Displace(this, transform.TransformDirection(attack.displacement), 0.2f, 0.5f);
        // Trigger at the same time, animations should have the same lenght as windup/cooldown timers
        animator.SetTrigger(attack.name);
        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position, 1, 1, 0.2f, 0.2f);

        // Stamped after the windup, so the Circle test counts from the swing rather than from when
        // the stance was chosen.
        lastAttackTime = Time.time;
    }

    #endregion
}
