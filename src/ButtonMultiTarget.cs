/*
 * A Button whose colour-tint transition tints every Graphic on itself and its children, not only
 * the target graphic. Other transition kinds use the standard behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonMultiTarget : Button
{

    protected UnityEngine.UI.Graphic[] Graphics
    {
        get
        {
            // The graphics are gathered once, on first use, and cached, so graphics added under
            // the button later are not tinted.
            if (m_graphics == null)
                m_graphics = transform.GetComponentsInChildren<UnityEngine.UI.Graphic>();

            return m_graphics;
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color tintColor;
        switch (state)
        {
            case SelectionState.Normal:
                tintColor = colors.normalColor;
                break;
            case SelectionState.Highlighted:
                tintColor = colors.highlightedColor;
                break;
            case SelectionState.Pressed:
                tintColor = colors.pressedColor;
                break;
            case SelectionState.Selected:
                tintColor = colors.selectedColor;
                break;
            case SelectionState.Disabled:
                tintColor = colors.disabledColor;
                break;
            default:
                // Covers any unlisted state.
                tintColor = Color.black;
                break;
        }

        if (gameObject.activeInHierarchy)
        {
            switch (transition)
            {
                case Transition.ColorTint:
                    // The multiplier scales all four channels: 1 keeps the colour and 2 doubles
                    // it.
                    ColorTween(tintColor * colors.colorMultiplier, instant);
                    break;
                default:
                    base.DoStateTransition(state, instant);
                    break;
            }

        }

    }

    private void ColorTween(Color targetColor, bool instant)
    {
        // A button with no target graphic gets no tint at all, even though the tint is applied to
        // the child graphics.
        if (targetGraphic == null)
            return;

        foreach (Graphic g in Graphics)
            g.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
    }

    private UnityEngine.UI.Graphic[] m_graphics;
}
