/*
 * Knife-wielding melee enemy that adds an Attack-to-Dodge exit to the inherited state machine and
 * replaces the dodge and attack actions. While in Attack, each ready frame either dashes sideways
 * around the player or strikes with a random attack stance. attackProb makes a strike likelier
 * after each dash, and it is reset after a strike and on every state change.
 */
using UnityEngine;

public class EnemyKnives : EnemyMelee
{
    protected float attackProb = 0.15f;

    protected override void InitializeFSM()
    {
        base.InitializeFSM();

        fsm.OnTransition += (from, to) => { attackProb = 0.15f; };

        // Same combo-time exit as Attack to Flee, but HasReceivedDamage also ends the attack run
        // at once.
        fsm.AddTransition("Attack", "Dodge", () => { return (IsAttackFinished() && HasTimePassed(Random.Range(minAttComboTime, maxAttComboTime))) || HasReceivedDamage(); });
    }

    protected override void Dodge()
    {
        if (!dodging && cooldown < 0.001f)
        {
            LookAtPlayer(true);
            Vector3 directionToLookAt = transform.position - PlayerMovement.Instance.transform.position;
            directionToLookAt.z = 0;
            // The int overload of Random.Range yields -60 to 59, so the dodge heads away from the
            // player within that cone.
            directionToLookAt = Quaternion.Euler(new Vector3(0, 0, Random.Range(-60, 60))) * directionToLookAt;
            cooldown = 1;
            StartCoroutine(Dodging(directionToLookAt.normalized, 0.75f, 0.25f));
        }
    }

    protected override void Attack()
    {
        currentSpeed *= 0.5f;
        if (IsAnimationFinished())
        {
            if (cooldown < 0.001f)
            {
                // The dash chance is 1 - attackProb: 0.85 at first, then 0.60, 0.35 and 0.10, and
                // none after four dashes since attackProb passes 1; dashes also stop once
                // minAttComboTime - 0.25 has passed.
                if (Random.value > attackProb && !HasTimePassed(minAttComboTime - 0.25f))
                {
                    Vector3 directionToLookAt = PlayerMovement.Instance.transform.position - transform.position;
                    directionToLookAt.z = 0;
                    directionToLookAt = Quaternion.Euler(new Vector3(0, 0, 35f)) * directionToLookAt;
                    cooldown = 0.25f;
                    attackProb += 0.25f;
                    // (y, -x) is the dash direction turned a quarter turn clockwise, so the sprite
                    // faces across its own path.
                    LookAtDirection(new Vector2(directionToLookAt.y, -directionToLookAt.x), true);
                    StartCoroutine(Dodging(directionToLookAt.normalized, 1.25f, 0.25f));
                }
                else
                {
                    Combatant.StanceInfo si = stances[Random.Range(0, stances.Length)];
                    while (!si.isAnAttack)
                        si = stances[Random.Range(0, stances.Length)];

                    cooldown = si.cooldown + si.windup;
                    attackProb = 0.15f;
                    StartCoroutine(ExecuteAttack(si));
                }
            }
            else
                LookAtPlayer(false); // Keep watching player
        }
    }
}
