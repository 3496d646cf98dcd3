/*
 * Scrolls a vertical list of option buttons so the chosen one sits at a fixed offset, and shows
 * the up and down arrows only where more buttons lie beyond. The static Current returns the
 * instance that most recently ran Awake or OnEnable, and ButtonAutoScroll calls it on selection.
 * MoveUp, MoveDown and AutoScrollToButton set the index pos and restart the single scroll
 * coroutine, which clamps pos, eases the content's y toward pos times buttonDistance, and then
 * sets the arrows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoScrollController : MonoBehaviour
{
    public float buttonSpeed = 5;

    static AutoScrollController current;

    public RectTransform optionsContent;

    public RectTransform optionsArrows;

    public float buttonDistance;

    List<Button> optionsButtons;

    GameObject arrowUp, arrowDown;

    int pos;

    public static AutoScrollController Current { get { return current; } }

    private void Awake()
    {
        current = this;
        // Expects the first child of the arrows object to be the down arrow and the second to be
        // the up arrow.
        arrowDown = optionsArrows.GetChild(0).gameObject;
        arrowUp = optionsArrows.GetChild(1).gameObject;
        // The button list is built once here, so IndexOf will not find buttons added later.
        optionsButtons = new List<Button>(optionsContent.GetComponentsInChildren<Button>());
    }
    private void OnEnable()
    {
        current = this;
    }
    public void MoveUp()
    {
        pos++;
        StopAllCoroutines();
        StartCoroutine(AutoScroll());
    }
    public void MoveDown()
    {
        pos--;
        StopAllCoroutines();
        StartCoroutine(AutoScroll());
    }
    public void DisableButtons()
    {
        foreach (var b in optionsButtons)
        {
            b.interactable = false;
        }
        optionsArrows.gameObject.SetActive(false);
    }
    public void EnableButtons(int index)
    {
        foreach (var b in optionsButtons)
        {
            b.interactable = true;
        }
        optionsArrows.gameObject.SetActive(true);
        optionsButtons[index].Select();
    }

    public void AutoScrollToButton(Button b)
    {
        // IndexOf gives -1 for a button that is not in the list, and Max turns that into 0, the
        // top.
        pos = Mathf.Max(0, optionsButtons.IndexOf(b));
        StopAllCoroutines();
        StartCoroutine(AutoScroll());
    }
    IEnumerator AutoScroll()
    {
        pos = Mathf.Clamp(pos, 0, optionsButtons.Count - 1);
        float current = optionsContent.anchoredPosition.y;
        float start = current;
        float x = optionsContent.anchoredPosition.x;
        var target = pos * buttonDistance;

        float time = 0;
        // t grows by buttonSpeed per real second, so at 5 the move takes 0.2 s at any time scale.
        // Lerp caps t at 1, so current reaches the target and the loop ends.
        while (Mathf.Abs(current - target) > 1)
        {
            current = Mathf.Lerp(start, target, time);
            optionsContent.anchoredPosition = new Vector2(x, current);
            time += Time.unscaledDeltaTime * buttonSpeed;
            yield return null;
        }
        // The arrows' own visibility is remembered and put back, so a scroll while DisableButtons
        // has hidden them does not show them again.
        bool arrowsActive = optionsArrows.gameObject.activeSelf;
        optionsArrows.gameObject.SetActive(true);
        if (pos == 0)
        {
            arrowUp.SetActive(false);
            arrowDown.SetActive(true);
        }
        else if (pos == optionsButtons.Count - 1)
        {
            arrowUp.SetActive(true);
            arrowDown.SetActive(false);
        }
        else
        {
            arrowUp.SetActive(true);
            arrowDown.SetActive(true);
        }
        if (!arrowsActive)
        {
            optionsArrows.gameObject.SetActive(false);
        }
    }
}
