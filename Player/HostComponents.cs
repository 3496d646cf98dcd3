// Host-side components that stand for Unity's own scene components (not the game's scripts):
// a vertical layout group for lists that the game fills at run time, and an event trigger that
// passes a Cancel on the selected object to a method, as the scenes' EventTrigger components do.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>Lays out the active children top-down, as a VerticalLayoutGroup does.</summary>
public class ListLayout : MonoBehaviour
{
    public float spacing = 60;

    void LateUpdate()
    {
        float y = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            child.localPosition = new Vector3(child.localPosition.x, y, child.localPosition.z);
            y -= spacing;
        }
    }
}

/// <summary>Calls its event when Cancel is sent to this object, as an EventTrigger's Cancel entry does.</summary>
public class CancelTrigger : MonoBehaviour, ICancelHandler
{
    public UnityEvent onCancel = new UnityEvent();

    public void OnCancel(BaseEventData eventData) { onCancel.Invoke(); }
}
