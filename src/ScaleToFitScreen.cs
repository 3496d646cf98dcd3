/*
 * Sets its scale once at start to span 1920x1080 at 0.01 units per pixel, dividing out the
 * parent's scale. With no parent scaling, that gives 9.6 by 5.4.
 */
using UnityEngine;

public class ScaleToFitScreen : MonoBehaviour
{
    float unitsPerPixel = 0.01f;

    void Start()
    {
        transform.localScale = Vector3.one;

        var rect = new Rect(0, 0, 1920, 1080);
        var localScale = new Vector3();

        localScale.x = rect.width * 0.5f * unitsPerPixel * (1 / transform.lossyScale.x);
        localScale.y = rect.height * 0.5f * unitsPerPixel * (1 / transform.lossyScale.y);
        localScale.z = 1f;

        transform.localScale = localScale;
    }
}
