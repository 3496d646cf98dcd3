/*
 * Shows a hint sprite only while the player is within activationDistance, making it more opaque as
 * the player nears and pulsing its scale.
 */
using UnityEngine;

public class InteractableHUDAnimation : MonoBehaviour
{
    public float animationSize = 1;
    public float activationDistance = 1.5f;
    public float speed = 2;

    Vector3 originalScale;
    SpriteRenderer sr;
    Transform tr;

    void Awake()
    {
        tr = this.transform;
        sr = GetComponent<SpriteRenderer>();
        // The pulse scales from this base to between 1 and 1 + animationSize times it.
        originalScale = tr.localScale;
    }

    private void LateUpdate()
    {
        float distance = (tr.position - PlayerMovement.Instance.transform.position).ToVector2().magnitude;
        if (distance < activationDistance)
        {
            // show with opacity based on distance
            sr.enabled = true;
            Color c = sr.color;
            // Fully opaque within 0.25 units; with activationDistance 1.5, a distance of 0.875
            // gives 1 − 0.625 / 1.25 = 0.5.
            c.a = 1 - Mathf.Max(distance - 0.25f, 0) / (activationDistance - 0.25f);
            sr.color = c;

            // "bouncy" animation
            tr.localScale = originalScale * (1 + 0.5f * (Mathf.Sin(Time.time * speed) + 1) * animationSize);
        }
        else
        {
            // hide
            sr.enabled = false;
        }
    }
}
