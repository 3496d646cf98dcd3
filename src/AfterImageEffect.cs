/*
 * Leaves fading copies of a moving sprite behind it. ActivateEffect takes a list from the pool,
 * adds it to sprites and starts AfterImage, which roughly every 0.05 s clones the template object
 * at the source's position, rotation and scale and adds the clone's renderer to that list. Update
 * fades and destroys the clones. When a trail ends, its list is cleared and returned to the pool,
 * and StopAllEffects does this for every trail at once.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An effect that takes a transform, a spriterenderer, and a duration for the effect.
/// </summary>
public class AfterImageEffect : MonoBehaviour {
    public static AfterImageEffect Current { get; private set; }

    public GameObject sprite;
    private SpriteRenderer spriteRend;
    
    /// <summary>
    /// One list per running trail, each holding the clones that trail has made and Update has not
    /// yet destroyed.
    /// </summary>
    private List<List<SpriteRenderer>> sprites = new List<List<SpriteRenderer>>();
    /// <summary>
    /// Holds 25 lists from Awake; past 25 trails at once ActivateEffect makes a new list, which
    /// joins the pool when its trail ends.
    /// </summary>
    private Queue<List<SpriteRenderer>> listPool = new Queue<List<SpriteRenderer>>();

    private void Awake()
    {
        Current = this;
        spriteRend = sprite.GetComponent<SpriteRenderer>();

        for (int i = 0; i < 25; ++i)
        {
            listPool.Enqueue(new List<SpriteRenderer>());
        }
    }

    private void Update()
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            for (int j = 0; j < sprites[i].Count; j++)
            {
                SpriteRenderer rend = sprites[i][j];
                Color c = rend.color;
                // Alpha falls by 2 per second, so a clone that starts at 0.5 vanishes after about
                // 0.25 s.
                c.a -= 2 * Time.deltaTime;
                rend.color = c;
                if (c.a <= 0)
                {
                    Destroy(rend.gameObject);
                    sprites[i].RemoveAt(j);
                    // Step back so the element that shifted into slot j is not skipped.
                    --j;
                }
            }
        }
    }

    public void StopAllEffects()
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            // j-- then j++ leaves j at 0, so this keeps removing the front element until the list
            // is empty.
            for (int j = 0; j < sprites[i].Count; j--, j++)
            {
                SpriteRenderer rend = sprites[i][j];
                Destroy(rend.gameObject);
                sprites[i].RemoveAt(j);
            }
        }

        for (int i = 0; i < sprites.Count; i++)
        {
            List<SpriteRenderer> rends = sprites[i];
            rends.Clear();
            listPool.Enqueue(rends);
        }

        sprites.Clear();
        StopAllCoroutines();
    }

    public void ActivateEffect(Transform originalTr, SpriteRenderer originalSpr, float duration = 0.3f)
    {
        List<SpriteRenderer> rends = listPool.Count > 0 ? listPool.Dequeue() : new List<SpriteRenderer>(); sprites.Add(rends);
        StartCoroutine(AfterImage(rends, originalTr, originalSpr, duration));
    }

    private System.Collections.IEnumerator AfterImage(List<SpriteRenderer> list, Transform originalTr, SpriteRenderer originalSpr, float duration)
    {
        float lastAfterImg = 0;
        while (duration > 0)
        {
            if (originalSpr == null) break;

            // The template's renderer takes the source's current sprite and material every frame,
            // so the next Instantiate copies them.
            spriteRend.sprite = originalSpr.sprite;
            spriteRend.material = originalSpr.material;
            if (lastAfterImg > 0.05)
            {
                lastAfterImg = 0;
                GameObject clone = Instantiate(sprite,
                    originalTr.position - Vector3.forward * 0.01f,
                    originalTr.rotation);
                clone.transform.localScale = originalTr.lossyScale;
                SpriteRenderer rend = clone.GetComponent<SpriteRenderer>();
                rend.color = new Color(1, 1, 1, 0.5f);
                list.Add(rend);
            }

            yield return null;

            duration -= Time.deltaTime;
            lastAfterImg += Time.deltaTime;
        }
        // The one-second wait outlasts the 0.25 s fade, so Update has normally removed this
        // trail's clones before the list is cleared and pooled.
        yield return new WaitForSeconds(1);

        list.Clear();
        sprites.Remove(list); listPool.Enqueue(list);
    }
}
