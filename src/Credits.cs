/*
 * Fades in from black and waits two real seconds. It then rolls the credits up by their height
 * less 360 units, and loads the main menu one second after the roll ends or a key is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
    public UnityEngine.UI.Image blackScreen;
    RectTransform rect;

    public float speed = 256;

    Vector2 orgPos;
    Vector2 targetPos;
    float time;
    float timeStep;

    // Start is called before the first frame update
    void Start()
    {
        rect = GetComponent<RectTransform>();
        orgPos = rect.anchoredPosition;
        targetPos = orgPos;
        blackScreen.CrossFadeAlpha(0, 2, true);
        StartCoroutine(DoUpdate());
    }

    IEnumerator DoUpdate()
    {
        yield return new WaitForSecondsRealtime(2);
        targetPos.y = orgPos.y + rect.sizeDelta.y - 360;
        // t reaches 1 after height / speed seconds, so a panel 2048 units tall at speed 256 rolls
        // for 8 seconds.
        timeStep = speed / rect.sizeDelta.y;
        while (InputManager.GetKeyCodeDown() == KeyCode.None && !Mathf.Approximately(rect.anchoredPosition.y, targetPos.y))
        {
            time += timeStep * Time.unscaledDeltaTime;
            rect.anchoredPosition = Vector2.Lerp(orgPos, targetPos, time);
            yield return null;
        }
        yield return new WaitForSecondsRealtime(1);
        LoadingScreen.LoadScene("MainMenu");
    }
}
