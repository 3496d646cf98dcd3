using UnityEngine;

public class Light2D : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // DayNight must exist before this Start runs, and the object needs a MeshRenderer.
        DayNight.Instance.allLights.Add(this.GetComponent<MeshRenderer>());
    }
}
