/*
 * Recolours the water while the player is inside this trigger. Start records the shared water
 * material's colours and speed. Entering applies the new values to every water renderer and to the
 * shared material, and leaving puts the recorded values back.
 */
using UnityEngine;

public class ChangeWaterScript : MonoBehaviour
{
    public Color waterColor;
    public Color rippleColor;
    public Vector4 speed;
    private Color originalWaterColor;
    private Color originalRippleColor;
    private Vector4 originalSpeed;

    void Start()
    {
        originalWaterColor = TerrainManager.Instance.waterMaterial.GetColor("_WaterColor");
        originalRippleColor = TerrainManager.Instance.waterMaterial.GetColor("_RippleColor");
        // These are captured once at Start, and exit always restores them rather than the values
        // present at entry.
        originalSpeed = TerrainManager.Instance.waterMaterial.GetVector("_Speed");
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            var infos = TerrainManager.Instance.GetWaterRenderers();
            for (int i = 0; i < infos.Count; i++)
            {
                MeshRenderer rend = infos[i];

                // Destroyed renderers in the list are skipped.
                if (rend != null)
                {
                    // Renderer.material returns a per-renderer instance, so each renderer is set
                    // here as well as TerrainManager's material.
                    rend.material.SetColor("_WaterColor", waterColor);
                    rend.material.SetColor("_RippleColor", rippleColor);
                    rend.material.SetVector("_Speed", speed);
                }
            }

            TerrainManager.Instance.waterMaterial.SetColor("_WaterColor", waterColor);
            TerrainManager.Instance.waterMaterial.SetColor("_RippleColor", rippleColor);
            TerrainManager.Instance.waterMaterial.SetVector("_Speed", speed);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Values are restored only if the player still has more than 0.1 health, so dying inside
        // the zone leaves the new colours in place.
        if (other.tag == "Player" && PlayerCombatant.Instance.Health > 0.1f)
        {
            var infos = TerrainManager.Instance.GetWaterRenderers();
            for (int i = 0; i < infos.Count; i++)
            {
                MeshRenderer rend = infos[i];
                if (rend != null)
                {
                    rend.material.SetColor("_WaterColor", originalWaterColor);
                    rend.material.SetColor("_RippleColor", originalRippleColor);
                    rend.material.SetVector("_Speed", originalSpeed);
                }
            }

            TerrainManager.Instance.waterMaterial.SetColor("_WaterColor", originalWaterColor);
            TerrainManager.Instance.waterMaterial.SetColor("_RippleColor", originalRippleColor);
            TerrainManager.Instance.waterMaterial.SetVector("_Speed", originalSpeed);
        }
    }
}
