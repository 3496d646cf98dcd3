/*
 * Renders its camera into a 1920x1080 two-channel half-float texture, kept in a static field and
 * exposed to shaders as _Shadows.
 */
using UnityEngine;

public class ScreenBuffer : MonoBehaviour
{
    public static RenderTexture screen;
    private Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
        screen = new RenderTexture(1920, 1080, 16, RenderTextureFormat.RGHalf);
        cam.targetTexture = screen;
        Shader.SetGlobalTexture("_Shadows", screen);
    }
}
