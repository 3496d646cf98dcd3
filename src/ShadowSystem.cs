/*
 * Publishes the shadow offset and intensity as global shader values once on Awake, also in the
 * editor. Later inspector changes are not sent again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShadowSystem : MonoBehaviour
{
    public Vector2 globalShadowOffset;
    public float shadowIntensity = 0.5f;

    void Awake()
    {
        Shader.SetGlobalVector("_ShadowOffset", new Vector4(globalShadowOffset.x, globalShadowOffset.y, 0f, 0f));
        Shader.SetGlobalFloat("_ShadowIntensity", shadowIntensity);
    }
}
