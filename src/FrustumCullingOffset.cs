using UnityEngine;

public class FrustumCullingOffset : MonoBehaviour {

    /* Add to camera to run. */

    public float offset;

    private Camera cam; // Attached camera.
    private Matrix4x4 culling;

    void Start()
    {
        cam = this.GetComponent<Camera>();
        // With size 5, aspect 1.6 and offset 1, height is 6 and width is 6·1.6 + 1 = 10.6. It is
        // computed once.
        var height = cam.orthographicSize + offset;
        var width = height * cam.aspect + offset;
        culling = Matrix4x4.Ortho(-width, width, -height, height, cam.nearClipPlane, cam.farClipPlane);
    }

    void OnPreCull()   // called before culling
    {
        cam.projectionMatrix = culling;
    }

    void OnPreRender() // called before rendering
    {
        // The widened matrix is used only for culling. Rendering uses the normal projection.
        cam.ResetProjectionMatrix();
    }
}
