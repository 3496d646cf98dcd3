/*
 * A thrown bomb that flies to a point and explodes there. Throw stores the owner and target and
 * starts StartWithDelay, which sets a constant velocity toward the target and shows the bomb.
 * UpdateBomb fakes an arc by scaling the sprite and shifting its shadow until the bomb is within
 * 0.2 of the target; it then enlarges the collider and marks the bomb exploded. Only after that
 * does OnTriggerStay2D damage combatants, each at most once, before the object is destroyed 0.1 s
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bomb : MonoBehaviour {
    public Combatant owner;
    private Transform sprite;
    private Transform shadow;
    private SpriteRenderer sr;
    private Rigidbody2D rg;
    private CircleCollider2D col;
    private Vector2 target;
    /// <summary>
    /// Combatants already damaged by this explosion. OnTriggerStay2D runs every physics step while
    /// they overlap, so this set keeps each of them to one hit.
    /// </summary>
    private HashSet<Combatant> damageReceived = new HashSet<Combatant>();

    public float damage = 1;
    public float knockback = 0.25F;
    public float speed = 2.5F;
    public float delay = 0.1F;

    public float explosionRadius = 1.25f;
    bool exploded = false;

    void Awake()
    {
        col = GetComponentInChildren<CircleCollider2D>();
        col.enabled = false;
        rg = GetComponent<Rigidbody2D>();
        sr = GetComponentInChildren<SpriteRenderer>();
        sr.enabled = false;

        sprite = transform.GetChild(0);
        shadow = transform.GetChild(1);
    }

    public void Throw(Combatant character, Vector2 targetPoint)
    {
        owner = character;
        target = targetPoint;
        StartCoroutine(StartWithDelay());
    }

    private IEnumerator StartWithDelay()
    {
        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        Vector2 direction = (target - (Vector2)transform.position).normalized;
        rg.velocity = direction * speed;
        col.enabled = true;
        sr.enabled = true;

        StartCoroutine(UpdateBomb());
    }

    private IEnumerator UpdateBomb()
    {
        // If the bomb starts within 0.2 of the target, the loop is skipped and it explodes at
        // once.
        float distance = (target - rg.position).magnitude;
        float maxDist = distance;
        while (distance > 0.2f)
        {
            distance = (target - rg.position).magnitude;
            // Scale peaks mid-flight. At the start and at the end, distance/maxDist is 1 or 0 and
            // the scale is 1; halfway it is 1 + 2 = 3.
            sprite.localScale = Vector3.one + Vector3.one * 2 * Mathf.Sin((distance / maxDist) * Mathf.PI);
            sprite.Rotate(0, 0, 360 * Time.deltaTime);
            
            shadow.localRotation = sprite.localRotation;
            Vector3 shadowPos = shadow.localPosition;
            // The shadow moves down and left as the sprite grows: a scale of 3 gives an offset of
            // -1 on both axes.
            shadowPos.x = (sprite.localScale.x - 1) * -0.5f;
            shadowPos.y = shadowPos.x;
            shadow.localPosition = shadowPos;

            yield return null;
        }

        col.radius = explosionRadius;
        AudioManager.Instance.PlayRandomizedSound("Explosion", transform.position, 1, 1, 0.2f, 0.2f);
        ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Explosion,
            transform, -Vector3.forward * 2, Quaternion.identity, false);
        sr.enabled = false;
        exploded = true;

        Destroy(gameObject, 0.1f);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (!exploded)
            return;

        Combatant hit = other.gameObject.GetComponentInParent<Combatant>();
        if (hit == null)
        {
            hit = other.gameObject.GetComponentInChildren<Combatant>();
        }

        // Only combatants' trigger colliders, other than the owner's, are damaged.
        if (hit == null || (hit != owner && other.isTrigger))
        {
            if (hit == null)
            {
                if (other.isTrigger)
                    return;
            }
            else
            {
                if (!damageReceived.Contains(hit))
                {
                    damageReceived.Add(hit);
                    hit.RangeDamage(damage, owner);
                    // Knockback points from the bomb's centre toward the victim.
                    hit.Displace(hit, ((Vector2)hit.transform.position - (Vector2)transform.position).normalized * knockback, 0.2f, 0.5f);
                    transform.position += new Vector3(rg.velocity.x, rg.velocity.y, 0) * (0.015f + Random.Range(0f, 0.015f));
                }
                else
                    return;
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

            // The blood effect is parented to the player's root or to the nearest CombatantAI
            // ancestor, found by the walk above.
            if (hit != null)
            {
                ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Blood, parent, -Vector3.forward,
                    Quaternion.LookRotation(Vector3.forward, parent.position - transform.position), true);
            }
        }
    }
}
