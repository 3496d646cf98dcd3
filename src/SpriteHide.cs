/*
 * Fades its sprite out while the player is inside its trigger and back in when the player leaves.
 * It stays hidden if the player leaves with health at or below 0.1. Each new fade stops the one in
 * progress and starts from the current alpha.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer)), RequireComponent(typeof(Collider2D))]
public class SpriteHide : MonoBehaviour
{
    private SpriteRenderer spriteRend;
    private Coroutine fade;
    public float fadeDuration = 0.5f;

    void Awake()
    {
        spriteRend = GetComponent<SpriteRenderer>();
    }

    private IEnumerator Fade(float targetAlpha)
    {
        float orgA = spriteRend.color.a;
        float time = 0f;
        Color c = spriteRend.color;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            // Lerp clamps t to 1, so the last frame lands on the target alpha even when time
            // overshoots fadeDuration.
            c.a = Mathf.Lerp(orgA, targetAlpha, time / fadeDuration);
            spriteRend.color = c;
            yield return null;
        }

        fade = null;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == PlayerMovement.Instance.gameObject)
        {
            if (fade != null)
                StopCoroutine(fade);

            fade = StartCoroutine(Fade(0f));
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject == PlayerMovement.Instance.gameObject && PlayerCombatant.Instance.Health > .1f)
        {
            if (fade != null)
                StopCoroutine(fade);

            fade = StartCoroutine(Fade(1f));
        }
    }
}
