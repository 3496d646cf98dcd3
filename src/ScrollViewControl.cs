/*
 * Pans and optionally zooms the content of a ScrollRect from input axes and the mouse. It can also
 * choose a starting pivot from story flags. In zoom or pivot mode the view position is held
 * entirely in the content's pivot: any local offset is folded into it, input nudges it, and it is
 * clamped so the viewport stays inside the content. Otherwise input drives the ScrollRect's
 * normalized positions directly. Time.unscaledDeltaTime keeps it working while game time is
 * paused.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewControl : MonoBehaviour
{
    /// <summary>
    /// Pairs a story flag with the content pivot to start at when that flag is set.
    /// </summary>
    [System.Serializable]
    public struct FlagScroll
    {
        public string flag;
        public Vector2 pivot;
    }

    public float speed = 1f;

    public float zoomSpeed = 2f;
    public float maxZoom = 4f;
    public bool usePivot;
    public bool useZoom;
    public System.Collections.Generic.List<FlagScroll> flagScrolls = new System.Collections.Generic.List<FlagScroll>();

    private ScrollRect sr;
    private RectTransform cont;
    private RectTransform view;

    private float minScale;
    private Vector3 oldMouse;

    private Vector2 minPivot;
    private Vector2 maxPivot;

    private void Start()
    {
        sr = GetComponent<ScrollRect>();

        // The array includes this object's own RectTransform first, so index 1 and 2 are taken as
        // the viewport and content, which depends on hierarchy order.
        RectTransform[] trans = GetComponentsInChildren<RectTransform>();
        view = trans[1];
        cont = trans[2];

        // The smallest scale at which content still spans the view; a view 400 wide over content
        // 1600 wide gives 0.25.
        minScale = view.rect.width / cont.rect.width;

        oldMouse = Input.mousePosition;

        if (usePivot)
        {
            // Every set flag is applied in order, so the last matching entry wins.
            foreach (FlagScroll s in flagScrolls)
            {
                if (StoryManager.Instance.IsFlagSet(s.flag))
                {
                    cont.pivot = s.pivot;
                }
            }
        }
    }

    private void Update()
    {
        float up = InputManager.Instance.GetAxis("UP");
        float right = InputManager.Instance.GetAxis("RIGHT");

        if (useZoom)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 mouseChange = Input.mousePosition - oldMouse;

                // The pixel delta is divided by speed and deltaTime here, and later multiplied by
                // both again. The pivot therefore shifts by the pixel delta over the scaled size,
                // and the content follows the cursor.
                up -= (mouseChange.y / speed) / Time.unscaledDeltaTime;
                right -= (mouseChange.x / speed) / Time.unscaledDeltaTime;
            }

            oldMouse = Input.mousePosition;

            // The scroll wheel counts double relative to the CombatY axis.
            float deltaScale = Input.GetAxis("CombatY") + Input.mouseScrollDelta.y * 2f;
            float nextScale = Mathf.Clamp(cont.localScale.x + deltaScale * zoomSpeed * Time.unscaledDeltaTime, minScale, maxZoom);

            // Converts any local offset into pivot units and zeroes it; at scale 1, a
            // localPosition x of -100 on content 1000 wide adds 0.1 to pivot x.
            Vector2 translatedPos = -cont.localPosition;
            translatedPos.x /= cont.rect.width;
            translatedPos.y /= cont.rect.height;

            cont.localPosition = Vector3.zero;
            cont.pivot += translatedPos;

            cont.localScale = new Vector3(nextScale, nextScale, 1f);
            // Step sizes are the inverse of the scaled size so one unit of input moves the same
            // screen distance at any zoom and on both axes, x over the width and y over the height.
            Vector2 size = cont.rect.size * nextScale;
            size.x = 1f / size.x;
            size.y = 1f / size.y;
            cont.pivot += new Vector2(right * size.x * speed * Time.unscaledDeltaTime, up * size.y * speed * Time.unscaledDeltaTime);

            // Keeps half the view inside the content on each side; a view 400 wide over content
            // 1000 wide at scale 2 clamps pivot x to 0.1 through 0.9.
            minPivot = view.rect.size * 0.5f;
            minPivot.x /= cont.rect.width * nextScale;
            minPivot.y /= cont.rect.height * nextScale;
            maxPivot = Vector2.one - minPivot;
            cont.pivot = new Vector2(Mathf.Clamp(cont.pivot.x, minPivot.x, maxPivot.x), Mathf.Clamp(cont.pivot.y, minPivot.y, maxPivot.y));
        }
        else if (usePivot)
        {
            // Same folding, stepping and clamping as the zoom branch, but at scale 1.
            Vector2 translatedPos = -cont.localPosition;
            translatedPos.x /= cont.rect.width;
            translatedPos.y /= cont.rect.height;

            cont.localPosition = Vector3.zero;
            cont.pivot += translatedPos;
            Vector2 size = cont.rect.size;
            size.x = 1f / size.x;
            size.y = 1f / size.y;
            cont.pivot += new Vector2(right * size.x * speed * Time.unscaledDeltaTime, up * size.y * speed * Time.unscaledDeltaTime);

            minPivot = view.rect.size * 0.5f;
            minPivot.x /= cont.rect.width;
            minPivot.y /= cont.rect.height;
            maxPivot = Vector2.one - minPivot;
            cont.pivot = new Vector2(Mathf.Clamp(cont.pivot.x, minPivot.x, maxPivot.x), Mathf.Clamp(cont.pivot.y, minPivot.y, maxPivot.y));
        }
        else
        {
            // Both positions are clamped to the 0 to 1 range that ScrollRect uses.
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition + up * speed * Time.unscaledDeltaTime);
            sr.horizontalNormalizedPosition = Mathf.Clamp01(sr.horizontalNormalizedPosition + right * speed * Time.unscaledDeltaTime);
        }
    }
}
