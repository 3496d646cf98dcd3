/*
 * Armored boss that patrols in its Wait state until the player is detected, then unsheathes,
 * approaches and attacks. Blockable player attacks produce a clash and half damage, and
 * unblockable ones deal triple damage. Once specialAttackCooldown has passed, its next attack
 * breaks guard for as long as that attack lasts.
 */
using UnityEngine;
using System.Collections;

public class BossArmor : Boss
{
    public Vector3 specialAttackSparkleOffset = new Vector3(-0.4f, -0.1f, 0);

    public override void Awake()
    {
        base.Awake();

        fsm.AddInitialState(new FSM.State("Wait", Patrol));
        fsm.AddState(new FSM.State("Unsheathe", Unsheathe));
        fsm.AddState(new FSM.State("Approach", Approach));
        fsm.AddState(new FSM.State("Attack", Attack));

        fsm.AddTransition("Wait", "Unsheathe", () => PlayerDetected());
        fsm.AddTransition("Unsheathe", "Approach", () => HasTimePassed(0.25f));
        fsm.AddTransition("Approach", "Attack", () => PlayerIsInRange() || (PlayerIsAttackingInRange() && Random.value < 0.25f));
        // The threshold is redrawn from [3, 8) at each check, so the same attackCount can pass on
        // one frame and fail on the next.
        fsm.AddTransition("Attack", "Approach", () => IsAttackFinished() && !PlayerIsInRange() && attackCount < Random.Range(3f, 8f));
    }

    public override void OnDeath(string lastAttack)
    {
        // Without blandDeath, both death stages happen in one call: the first base call marks the
        // boss dead, deadIndex becomes 1 to 3 (the integer Range excludes 4), and the second call
        // sees dead and executes, raising it to 2 to 4.
        if (!blandDeath)
        {
            base.OnDeath(lastAttack);
            deadIndex = UnityEngine.Random.Range(1, 4);
        }

        base.OnDeath(lastAttack);
    }

    public override void Damage(float damage, Combatant aggressor, CollisionInfo ci)
    {
        if (ci != null && ci.playerAttack != null)
        {
            if (ci.playerAttack.isUnblockable)
            {
                base.Damage(damage * 3f, aggressor, ci);
            }
            else
            {
                // The zero-damage call can reach Boss.Damage's clash branch for its effects; the
                // second call applies half damage, so a 2-damage hit costs 1 health while an
                // unblockable one costs 6.
                base.Damage(0, aggressor, ci);
                base.Damage(damage * 0.5f, aggressor, ci);
            }
        }
        else
        {
            base.Damage(damage, aggressor, ci);
        }
    }

    protected override void Attack()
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
                    while (!attack.isAnAttack || (attack == lastAttack && System.Array.FindAll(stances, s => s.isAnAttack).Length > 1))
                        attack = stances[Random.Range(0, stances.Length)];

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

    protected override IEnumerator ExecuteAttack(StanceInfo attack)
    {
        // The stance comes from the stances array and is changed in place, so its own breakGuard
        // is saved here and restored after the cooldown wait.
        bool previousBreakGuard = attack.breakGuard;

        if (specialAttackTime > specialAttackCooldown)
        {
            ParticleEffectManager.Instance.CreateEffect
                (ParticleEffectManager.EffectType.Sparkle, transform, transform.TransformDirection(specialAttackSparkleOffset) - Vector3.forward * 0.01f);

            specialAttackTime = 0;
            attack.breakGuard = true;

            yield return new WaitForSeconds(0.33f);
        }

        foreach (Animator a in spriteAnimators)
        {
            a.SetTrigger(attack.name);
        }

        if (attack.windup > 0)
        {
            yield return new WaitForSeconds(attack.windup);
        }

        animator.SetTrigger(attack.name);
        Displace(this, transform.TransformDirection(attack.displacement), 0.2f, 0.5f);

        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position);

        yield return new WaitForSeconds(attack.cooldown);

        attack.breakGuard = previousBreakGuard;
    }

}
