/*
 * A thrown weapon that flies out, curves and returns to its owner. Throw stores a return point in
 * the owner's local space and starts StartWithDelay, which launches the boomerang spinning along
 * the first direction. UpdateBoomerang then turns the velocity toward the second direction over
 * lifeTime. ComeBack homes it onto the return point, which follows the owner, until it is within
 * 0.2; it then sends Receive to the owner and destroys itself. Hitting a wall or a combatant cuts
 * the flight short and starts the return at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boomerang : MonoBehaviour
{
    public Combatant owner;
    private Combatant deflected;
    private SpriteRenderer sr;
    private Rigidbody2D rg;
    private Collider2D col;
    private Vector2 returnPoint;

    public float damage = 1;
    public float knockback = 0.25F;
    public float speed = 2.5F;
    public float torque = -20;
    public float delay = 0.1F;
    public float lifeTime = 1.0F;

    void Awake()
    {
        col = GetComponentInChildren<Collider2D>(); col.enabled = false;
        rg = GetComponent<Rigidbody2D>();
        sr = GetComponentInChildren<SpriteRenderer>(); sr.enabled = false;
    }

    public void Throw(Combatant character, Vector2 returnP, Vector2 direction, Vector2 direction2)
    {
        returnPoint = returnP;
        owner = character;
        StartCoroutine(StartWithDelay(direction, direction2));
    }

    private IEnumerator StartWithDelay(Vector2 direction, Vector2 direction2)
    {
        direction.Normalize(); direction2.Normalize();

        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }
        
        rg.velocity = direction * speed;
        rg.AddTorque(torque, ForceMode2D.Impulse);
        col.enabled = true;
        sr.enabled = true;
        StartCoroutine(UpdateBoomerang(direction2));
    }

    protected void PlayRepeatedSound(string sound = "SwingSmooth", float repeatTime = 0.2f, float volume = 1, float pitch = 1)
    {
        // True on frames where Time.time has just passed a multiple of repeatTime, so with the
        // default the sound plays about every 0.2 s.
        if (Mathf.Repeat(Time.time, repeatTime) <= Time.deltaTime)
            AudioManager.Instance.PlayRandomizedSound(sound, transform.position, volume, pitch, 0.1f, 0.1f);
    }

    private IEnumerator UpdateBoomerang(Vector2 direction)
    {
        Vector2 orgVel = rg.velocity;
        Vector2 targetVel = direction * speed;
        float maxL = lifeTime;
        // The trail runs for twice lifeTime, beyond the outward flight.
        AfterImageEffect.Current.ActivateEffect(transform, sr, lifeTime * 2);
        while (lifeTime > 0)
        {
            lifeTime -= Time.deltaTime;
            // The slerp factor is the elapsed fraction of lifeTime, so the velocity turns from the
            // launch velocity to direction2 × speed by the end.
            rg.velocity = Vector3.Slerp(orgVel, targetVel, 1 - (lifeTime / maxL)).ToVector2();
            PlayRepeatedSound();
            yield return null;
        }

        // Restored so lifeTime again holds the full outward time.
        lifeTime = maxL;
        StartCoroutine(ComeBack()); 
    }

    private Vector2 GetReturnPoint(Vector2 localPosition)
    {
        return owner.transform.TransformPoint(localPosition);
    }

    private IEnumerator ComeBack()
    {
        float distance = 999;
        // returnPoint is local to the owner, so it is converted to world space each frame and
        // follows the owner as it moves.
        Vector2 rP = GetReturnPoint(returnPoint);
        Vector2 dir = rP - transform.position.ToVector2();
        float initDist = dir.magnitude;
        // Start the return by reflecting the velocity about the direction toward the return point,
        // which negates its component along that direction.
        rg.velocity = Vector2.Reflect(rg.velocity, (rP - transform.position.ToVector2()).normalized);
        Vector2 orgVel = rg.velocity;
        float time = 0;
        while(distance > 0.2f)
        {
            rP = GetReturnPoint(returnPoint);
            Vector2 targetVel = rP - transform.position.ToVector2();
            distance = targetVel.magnitude;
            targetVel = targetVel * speed / distance;
            // The blend grows with both progress and elapsed seconds. At half the initial distance
            // it is at least 0.5, and after 1 s the velocity points straight at the return point
            // at full speed.
            rg.velocity = Vector3.Slerp(orgVel, targetVel, Mathf.Max(1 - (distance / initDist), time)).ToVector2();
            time += Time.deltaTime;
            PlayRepeatedSound();
            yield return null;
        }
        owner.SendMessage("Receive");
        Destroy(gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Combatant hit = other.gameObject.GetComponentInParent<Combatant>();
        if (hit == null)
        {
            hit = other.gameObject.GetComponentInChildren<Combatant>();
        }

        if (hit == null || (hit != owner && other.isTrigger))
        {
            if (hit == null)
            {
                if (other.isTrigger)
                    return;
                AudioManager.Instance.PlayRandomizedSound("ArrowHit", transform.position, 1, 1, 0.2f, 0.2f);
            }
            else
            {
                if (deflected == null)
                {
                    // The boomerang deflects off a Sword collider, or off an attacking combatant
                    // when its direction of travel is within 60 degrees of that combatant's up
                    // axis.
                    if (other.name.Contains("Sword") || (hit.IsAttacking() && Vector2.Dot(-hit.transform.up, rg.velocity.normalized) < -0.5f))
                    {
                        AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position, 1, 1, 0.2f, 0.2f);
                        Vector2 direction = rg.velocity;
                        rg.velocity = Vector2.zero;
                        rg.AddForce(Quaternion.Euler(0, 0, Random.Range(-45f, 45f)) * direction.normalized * speed, ForceMode2D.Impulse);
                        transform.up = -new Vector3(rg.velocity.x, rg.velocity.y, 0);
                        deflected = hit;
                        // The flight is left, so it is not steered back onto its old path; it comes
                        // back to the owner from here.
                        StopAllCoroutines();
                        StartCoroutine(ComeBack());
                        return;
                    }
                }

                // The combatant that deflected the boomerang cannot be damaged by it afterwards.
                if (deflected == hit)
                    return;

                hit.RangeDamage(damage, owner);
                hit.Displace(hit, -transform.up * knockback, 0.2f, 0.5f);
                transform.position += new Vector3(rg.velocity.x, rg.velocity.y, 0) * (0.015f + Random.Range(0f, 0.015f));
            }

            Transform parent = other.transform;
            if (hit as PlayerCombatant != null)
            {
                parent = PlayerCombatant.Instance.transform;
            }
            else
            {
                while (parent.GetComponent<CombatantAI>() == null && parent.parent != null)
                    parent = parent.parent;
            }

            if (hit != null)
            {
                ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Blood, parent, Vector3.zero,
                    Quaternion.LookRotation(Vector3.forward, parent.position - transform.position), true);
            }

            // After any hit the collider is switched off, so the boomerang returns without
            // touching anything else. A deflection returns earlier and keeps the collider on.
            col.enabled = false;
            StopAllCoroutines();
            StartCoroutine(ComeBack());
        }
    }
}
