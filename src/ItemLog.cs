/*
 * Shows a short fading text message stacked below other messages. StartLog sets the text and runs
 * DoAnimation on SystemManager.Instance. The animation waits while three or more logs are listed,
 * then joins the static itemLogs list, fades in, holds, fades out and leaves the list. Each frame
 * it eases toward a slot 32 units below its start for each position ahead of it in that list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(Text))]
public class ItemLog : MonoBehaviour
{
    public float duration;
    public static readonly List<ItemLog> itemLogs = new List<ItemLog>();
    public System.Action onFinishedAnimation;

    Text text;
    Vector3 localPos;

    private void Awake()
    {
        text = GetComponent<Text>();
        text.color = Color.clear;
    }

    public void StartLog(string text, float duration = 2.0f)
    {
        this.duration = duration;
        this.text.text = text;
        SystemManager.Instance.StartCoroutine(DoAnimation());
    }

    /// <summary>
    /// Alpha changes by two per second, so each fade takes about half a second. When an earlier log
    /// leaves the list, the later ones slide up one slot.
    /// </summary>
    IEnumerator DoAnimation()
    {
        while(itemLogs.Count > 2)
        {
            yield return null;
        }
        localPos = transform.localPosition;
        LerpToPosition(true);
        itemLogs.Add(this);
        float alpha = 0;
        yield return null;
        while (alpha < 1.0f)
        {
            alpha += Time.deltaTime*2;
            text.color = new Color(1, 1, 1, alpha);
            LerpToPosition();
            yield return null;
        }
        while (duration > 0.0f)
        {
            duration -= Time.deltaTime;
            LerpToPosition();
            yield return null;
        }
        alpha = 1;
        while (alpha > 0)
        {
            alpha -= Time.deltaTime*2;
            text.color = new Color(1, 1, 1, alpha);
            LerpToPosition();
            yield return null;
        }
        text.color = Color.clear;
        itemLogs.Remove(this);
        // The start position is restored so the object can take another StartLog, and
        // onFinishedAnimation fires last.
        transform.localPosition = localPos;
        onFinishedAnimation?.Invoke();
    }

    // A log destroyed while it shows, as on a scene change, gives up its slot.
    void OnDestroy()
    {
        itemLogs.Remove(this);
    }

    void LerpToPosition(bool instantly = false)
    {
        if (instantly)
        {
            transform.localPosition = localPos - Vector3.up * 32 * itemLogs.IndexOf(this);
        }
        else
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, localPos - Vector3.up * 32 * itemLogs.IndexOf(this), Time.deltaTime * 5);
        }

    }

}
