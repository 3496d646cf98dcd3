/*
 * Sets the orthographic size of its camera and all child cameras from scale, and renders the main
 * camera into a texture on request.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraPixelPerfect : MonoBehaviour
{
    public static CameraPixelPerfect Instance { get; set; }
    [HideInInspector] public Texture2D screenTexture2D;
    private RenderTexture screenTexture;
    private Camera mainCamera;
    public int scale = 2;

    void Awake()
    {
        Instance = this;
        screenTexture2D = new Texture2D(1, 1, TextureFormat.RGB24, false);
        mainCamera = GetComponent<Camera>();
        OnScreenResolutionChange();
    }

    public void OnScreenResolutionChange()
    {
        foreach (Camera cam in GetComponentsInChildren<Camera>())
        {
            // For a 1080-pixel-tall view this gives 100 × scale pixels per world unit; for
            // example, scale 2 gives a size of 2.7 and 200 pixels per unit.
            cam.orthographicSize = 1080 / (200.0f * scale);
        }
    }

    public Texture2D TakeScreenshot(int width, int height)
    {
        RenderTexture savedTarget = mainCamera.targetTexture;
        screenTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
        // A new texture is made on each call and also kept in screenTexture2D.
        screenTexture2D = new Texture2D(width, height, TextureFormat.RGB24, false);

        mainCamera.targetTexture = screenTexture;
        mainCamera.Render();
        RenderTexture.active = screenTexture;
        // ReadPixels copies from the active render texture, so screenTexture is made active first
        // and reset afterwards.
        screenTexture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenTexture2D.Apply();

        RenderTexture.active = null;
        mainCamera.targetTexture = savedTarget;
        DestroyImmediate(screenTexture);
        return screenTexture2D;
    }
}
