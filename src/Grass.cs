/*
 * Shared helpers: a plain property holder plus extension methods for position keys, gizmo circles
 * and value clamping.
 */
using UnityEngine;

public class verts
{
    public float angle { get; set; }
    public int location { get; set; }
    public Vector3 pos { get; set; }
    public bool endpoint { get; set; }
}

public static class Extension
{
    public static long GetLongHashCode(this MonoBehaviour mb)
    {
        // Packs the position to hundredths together with the scene build index. For example, (1.5,
        // -2.25) in scene 3 gives 150*1000000 - 225*100 + 3 = 149977503, so moving the object
        // changes its key.
        return Mathf.RoundToInt(mb.transform.position.x * 100) * 1000000L + Mathf.RoundToInt(mb.transform.position.y * 100) * 100 + UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
    }

    public static void DrawCircle(Vector3 position, float radius)
    {
        var points = 100;
		var timePerTriangle = 2 * Mathf.PI / points;
		
		for (var i = 0; i < points; i++)
		{
			var pos = new Vector3(Mathf.Cos(i * timePerTriangle), Mathf.Sin(i * timePerTriangle), 0) * radius;
			var posnext = new Vector3(Mathf.Cos((i+1) * timePerTriangle), Mathf.Sin((i+1) * timePerTriangle), 0) * radius;
			Gizmos.DrawLine(position + pos, position + posnext);
		}
    }

    public static Color Clamp(this Color color)
    {
        return new Color(Mathf.Clamp01(color.r), Mathf.Clamp01(color.g), Mathf.Clamp01(color.b), Mathf.Clamp01(color.a));
    }

    public static float Frac(this float fl)
    {
        // For negatives this wraps upward, e.g. -1.25 gives 0.75.
        return fl - Mathf.Floor(fl);
    }
}
