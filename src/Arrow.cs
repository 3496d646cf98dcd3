/*
 * A projectile that waits out a delay, is launched along its local down axis and sticks into
 * whatever it hits. Start runs StartWithDelay, which fires the arrow, enables its collider and
 * hands off to UpdateArrow. Once lifeTime is spent, FadeOutDestroy fades the arrow and removes it,
 * whether it is flying or stuck. OnTriggerEnter2D chooses between glancing off a sword, damaging a
 * combatant and embedding in a wall.
 */
using System.Collections;
using UnityEngine;

public class Arrow : MonoBehaviour {
    public Combatant archer;
    public bool empowered = false;
    private Combatant deflected;
    private SpriteRenderer sprite;
    private Rigidbody2D rg;
    private Collider2D col;

    public float damageMultiplier = 1;
    public float knockback = 0.25F;
    public float speed = 2.5F;
    public float delay = 0.1F;
    public float lifeTime = 5.0F;

    void Awake()
    {
        // The collider stays off until launch, so nothing can be hit during the delay.
        col = GetComponentInChildren<Collider2D>(); col.enabled = false;
    }

    void Start()
    {
        sprite = GetComponentInChildren<SpriteRenderer>();
        rg = GetComponent<Rigidbody2D>();
        StartCoroutine(StartWithDelay());
    }

    private IEnumerator UpdateArrow()
    {
        while (lifeTime > 0)
        {
            lifeTime -= Time.deltaTime;
            yield return null;
        }

        StartCoroutine(FadeOutDestroy());
    }

    private IEnumerator StartWithDelay()
    {
        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        rg.AddRelativeForce(-Vector2.up * this.speed, ForceMode2D.Impulse);
        col.enabled = true;

        if (empowered)
        {
            AfterImageEffect.Current.ActivateEffect(sprite.transform, sprite, lifeTime);
        }

        StartCoroutine(UpdateArrow());
    }

    private IEnumerator FadeOutDestroy()
    {
        float timeout = 0.5F;
        while (timeout > 0)
        {
            timeout -= Time.deltaTime;
            // Alpha drops by 2 per second, so a fully opaque arrow reaches zero over the 0.5 s
            // timeout.
            sprite.color -= new Color(0, 0, 0, Time.deltaTime * 2);
            yield return null;
        }

        Destroy(gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Combatant hit = other.gameObject.GetComponentInParent<Combatant>();
        if (hit == null)
        {
            hit = other.gameObject.GetComponentInChildren<Combatant>();
        }

        Boss boss = hit as Boss;

        // Solid colliders without a Combatant count as walls. Combatants count only through their
        // trigger colliders, and the archer's are ignored.
        if (hit == null || (hit != archer && other.isTrigger))
        {
            if (hit == null)
            {
                if (other.isTrigger)
                    return;
                // Push the tip into the wall by 1 to 2.5 percent of the velocity before stopping.
                transform.position += new Vector3(rg.velocity.x, rg.velocity.y, 0) * (0.01f + Random.Range(0f, 0.015f));
                AudioManager.Instance.PlayRandomizedSound("ArrowHit", transform.position, 1, 1, 0.2f, 0.2f);
            }
            else
            {
                // A collider whose name contains Sword deflects the arrow only once: the velocity
                // is turned by up to 45 degrees either way and the arrow keeps flying.
                if (deflected == null && other.name.Contains("Sword"))
                {
                    AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position, 1, 1, 0.2f, 0.2f);
                    Vector2 direction = rg.velocity;
                    rg.velocity = Vector2.zero;
                    rg.AddForce(Quaternion.Euler(0, 0, Random.Range(-45f, 45f)) * direction.normalized * speed, ForceMode2D.Impulse);
                    transform.up = -new Vector3(rg.velocity.x, rg.velocity.y, 0);
                    deflected = hit;
                    return;
                }

                // The combatant that deflected this arrow cannot be hurt by it, and neither can a
                // boss whose combat has not started.
                if (deflected == hit || (boss != null && !boss.HasCombatStarted()))
                    return;

                hit.RangeDamage(damageMultiplier, archer);
                hit.Displace(hit, -transform.up * knockback, 0.2f, 0.5f);
                transform.position += new Vector3(rg.velocity.x, rg.velocity.y, 0) * (0.015f + Random.Range(0f, 0.015f));
            }
            rg.velocity = Vector2.zero;

            Transform parent = other.transform;
            // The arrow embeds under the player's root transform, or else under the nearest
            // ancestor with a CombatantAI, or the topmost ancestor if none has one.
            if (hit as PlayerCombatant != null)
            {
                parent = PlayerCombatant.Instance.transform;
            }
            else
            {
                while (parent.GetComponent<CombatantAI>() == null && parent.parent != null)
                    parent = parent.parent;
            }

            transform.parent = parent;

            if(hit != null)
            {
                ParticleEffectManager.Instance.CreateEffect(
                    ParticleEffectManager.EffectType.Blood, parent, Vector3.zero,
                    Quaternion.LookRotation(Vector3.forward, parent.position - transform.position), true);

                // Place the arrow 0.01 beyond the victim's z.
                transform.position = new Vector3(transform.position.x, transform.position.y, hit.transform.position.z + 0.01f);
            }

            col.enabled = false;
            // With its collider off and its rigidbody gone, the arrow rides along with its new
            // parent. UpdateArrow keeps running and still fades it out later.
            Destroy(rg);
        }
    }
}
