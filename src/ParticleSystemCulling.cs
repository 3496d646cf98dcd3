using UnityEngine;

public class ParticleSystemCulling : MonoBehaviour
{
    private ParticleSystem ps;

    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();

        // Pauses at once when spawned off screen, since OnBecameInvisible is not raised for a
        // renderer that was never visible.
        if (!GetComponent<Renderer>().isVisible)
        {
            OnBecameInvisible();
        }
    }

    // OnBecameVisible is called when the renderer became visible by any camera.
    void OnBecameVisible()
    {
        ps.Play();
    }

    // OnBecameInvisible is called when the renderer is no longer visible by any camera.
    void OnBecameInvisible()
    {
        // Pause rather than Stop keeps existing particles and resumes them where they were.
        ps.Pause();
    }
}
