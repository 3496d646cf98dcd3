/*
 * Ranged boss that shoots the player at close range, flees when it cannot shoot, and switches to
 * lobbing bombs when the player stays far or time passes. Attack works in two phases on the shared
 * cooldown timer: a 0.5-second aim, then a circle-cast shot along -transform.up that damages and
 * pushes the player only if the player is the first collider hit. Throw launches one bomb at the
 * player every 2 seconds, plus two flanking bombs once the special timer passes
 * specialAttackCooldown. Its OnDeath does the whole death and execution in one call.
 */
using UnityEngine;

public class BossBombs : Boss
{
    public float shotStunTime = 1.0f;

    public Vector3 bombOffset = new Vector3(0.25f, 0, 0);
    public Vector3 shotOffset = new Vector3(-0.2f, -0.1f, 0);

    public Bomb bombPrefab;

    /// <summary>
    /// True from the Aim trigger until the shot; it keeps Attack in the aiming branch even after
    /// the player leaves range, and it blocks the switch to Throw.
    /// </summary>
    protected bool aiming;

    public override void Awake()
    {
        base.Awake();

        fsm.AddInitialState(new FSM.State("Wait", () => { }));
        fsm.AddState(new FSM.State("Unsheathe", Unsheathe));
        fsm.AddState(new FSM.State("Attack", Attack));
        fsm.AddState(new FSM.State("Throw", Throw));

        fsm.AddTransition("Wait", "Unsheathe", () => PlayerDetected());
        fsm.AddTransition("Unsheathe", "Attack", () => HasTimePassed(0.25f));
        // Aiming must finish first; HasTimePassed(5) lets the boss switch to bombs even while the
        // player stays near.
        fsm.AddTransition("Attack", "Throw", () => !aiming && (!PlayerIsInRange(attackRange * 2) || HasTimePassed(5)));
        fsm.AddTransition("Throw", "Attack", () => PlayerIsInRange(attackRange));
    }

    public override void OnDeath(string lastAttack)
    {
        StopAllCoroutines();

        currentSpeed = Vector2.zero;

        animator.Play("Idle");

        Vector3 position = parentTransform.position;
        position.x = Mathf.RoundToInt(position.x * 100) * 0.01f;
        position.y = Mathf.RoundToInt(position.y * 100) * 0.01f;
        position.z = DEATH_Z;
        parentTransform.position = position;

        // This local shadows the deadIndex field, so the animators get 0 and then 1, the saved
        // value, while the field stays unchanged.
        int deadIndex = 0;
        dead = true;
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        foreach (Animator a in spriteAnimators)
        {
            a.SetTrigger("Dead");
            a.SetInteger("DeadIndex", deadIndex);
        }

        RemoveFromUnitsActive();
        RemoveFromUnitsInCombat();

        ParticleEffectManager.Instance.CreateEffect(
            ParticleEffectManager.EffectType.Death, parentTransform, Vector3.forward * -0.1f);

        if (painSounds.Count > 0)
        {
            AudioManager.Instance.PlayRandomizedSound(
                painSounds[UnityEngine.Random.Range(0, painSounds.Count)].name, transform.position);
        }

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
        
        foreach (DropItemChance d in dropItems)
        {
            if (UnityEngine.Random.value < d.probability)
            {
                GameObject spawnedItem = Instantiate(d.item);
                spawnedItem.transform.position = transform.position - Vector3.forward * 0.1f;
            }
        }
    }

    protected override void Flee()
    {
        if (lookAgainstPlayerWhenFleeing) LookAgainstPlayer();
        else LookAtPlayer();

        Vector2 seek;
        seek = SteeringBehaviours2D.GetFleeForce(transform, PlayerCombatant.Instance.transform.position, currentSpeed, PlayerMovement.Instance.moving, speed);

        Vector2 avoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1, 1.5f);
        Vector2 separation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2, 0.5f);

        currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seek + avoidance + separation, currentSpeed, speed * 1.5f);
    }

    protected override void Attack()
    {
        // && binds tighter than ||, so this reads as (ready and in range) or aiming: once aiming
        // has begun, the shot completes at any distance.
        if (cooldown < 0.001f && PlayerIsInRange(attackRange, 0.25f) || aiming)
        {
            currentSpeed *= 0.5f;

            // During the aiming wait the boss keeps the facing it had when aiming began, and it
            // turns toward the player again only on the frame it fires.
            if (!aiming || (aiming && cooldown < 0.001f)) LookAtPlayer();

            if (!aiming)
            {
                cooldown = 0.5f;
                aiming = true;

                LookAtPlayer(true);

                foreach (Animator a in spriteAnimators)
                {
                    a.SetTrigger("Aim");
                }
            }
            else if (cooldown < 0.001f && aiming)
            {
                // The inherited specialAttackCooldown also serves as the shot cooldown, and the
                // 0.65-second stun pauses the state machine in Update right after firing.
                cooldown = specialAttackCooldown;
                stunTime = 0.65f;

                aiming = false;

                foreach (Animator a in spriteAnimators)
                {
                    a.SetTrigger("AimEnd");
                }

                Vector2 dir = -transform.up;
                // The cast starts 0.5 units ahead with radius 0.24 and reaches attackRange
                // further; only the first collider hit counts, so anything between the boss and
                // the player blocks the shot.
                RaycastHit2D hit = Physics2D.CircleCast((Vector2)transform.position + dir * 0.5f, 0.24f, dir, attackRange);

                if (hit.collider != null && hit.collider.gameObject == PlayerMovement.Instance.gameObject)
                {
                    PlayerCombatant p = PlayerCombatant.Instance;
                    p.RangeDamage(1, this);
                    p.Displace(p, -transform.up * 0.35f, 0.2f, shotStunTime);

                    ParticleEffectManager.Instance.CreateEffect(
                        ParticleEffectManager.EffectType.Blood, PlayerMovement.Instance.transform, -Vector3.forward, 
                        Quaternion.LookRotation(Vector3.forward, PlayerMovement.Instance.transform.position - transform.position), true);
                }

                ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Shot, 
                    transform, transform.TransformDirection(shotOffset) - Vector3.forward * 2, transform.rotation, false);

                AudioManager.Instance.PlayRandomizedSound("Shot", transform.position);
            }
        }
        else
        {
            Flee();
        }
    }

    protected virtual void Throw()
    {
        LookAtPlayer();

        currentSpeed *= 0.5f;

        // Throw shares the cooldown with Attack, so after a shot it waits out the rest of the shot
        // cooldown before its first throw.
        if (cooldown < 0.001f)
        {
            foreach (Animator a in spriteAnimators)
            {
                a.SetTrigger("Throw");
            }

            if (specialAttackTime > specialAttackCooldown)
            {
                specialAttackTime = 0;

                Vector2 target = PlayerCombatant.Instance.transform.position;
                // The direction to the player is turned 90 degrees and scaled to 2 units; with the
                // boss at the origin and the player at (3, 0), the side bombs aim at (3, 2) and
                // (3, -2).
                Vector2 perpendicular = (target - (Vector2) transform.position).normalized;
                perpendicular = new Vector2(-perpendicular.y, perpendicular.x) * 2;

                Bomb b = Instantiate(bombPrefab, transform.position + transform.TransformDirection(bombOffset), Quaternion.identity);
                b.Throw(this, target + perpendicular);

                b = Instantiate(bombPrefab, transform.position + transform.TransformDirection(bombOffset), Quaternion.identity);
                b.Throw(this, target - perpendicular);
            }

            Bomb bomb = Instantiate(bombPrefab, transform.position + transform.TransformDirection(bombOffset), Quaternion.identity);
            bomb.Throw(this, PlayerCombatant.Instance.transform.position);

            AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position);

            cooldown = 2;
        }
    }
}
