/*
 * Makes the options list scroll to this button whenever the event system selects it; pointer hover
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonAutoScroll : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
    Button b;
    void Start()
    {
        b = GetComponent<Button>();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnSelect(BaseEventData eventData)
    {
        AutoScrollController.Current.AutoScrollToButton(b);
    }
}
