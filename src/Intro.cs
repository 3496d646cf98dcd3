/*
 * Plays the startup title cards in order and then loads the main menu. Start gathers every Graphic
 * under each title and makes them all invisible. PlayIntro fades each group in over one second,
 * holds it for duration seconds, fades it out over one second and waits one more. SkipablePause
 * ends early on any key and sets the shared skipped flag, which turns the next fade into an
 * instant one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Intro : MonoBehaviour
{
    public Graphic[] titles;
    public Graphic[][] allTitles;
    public float duration = 2.0f;
    bool skipped;

    // Use this for initialization
    private void Start()
    {
        allTitles = new Graphic[titles.Length][];
        for (int i = 0; i < titles.Length; i++)
        {
            allTitles[i] = titles[i].GetComponentsInChildren<Graphic>();
        }

        foreach (Graphic[] rend in allTitles)
        {
            foreach (Graphic r in rend)
            {
                r.canvasRenderer.SetAlpha(0.0f);
            }
        }

        StartCoroutine(PlayIntro());
    }

    private IEnumerator PlayIntro()
    {
        yield return null;

        for (int i = 0; i < allTitles.Length; i++)
        {
            foreach (Graphic rend in allTitles[i])
            {
                rend.CrossFadeAlpha(1.0f, 1f, true);
            }
            yield return StartCoroutine(SkipablePause(duration));
            // A skipped hold hides the group at once and goes straight to the next title without
            // the trailing pause.
            float fade = skipped ? 0:1;
            foreach (Graphic rend in allTitles[i])
            {
                rend.CrossFadeAlpha(0.0f, fade, true);
            }
            if (!skipped)
            {
                yield return StartCoroutine(SkipablePause(1f));
                if (skipped)
                {
                    foreach (Graphic rend in allTitles[i])
                    {
                        rend.CrossFadeAlpha(0.0f, 0f, true);
                    }
                }
            }

        }
        yield return StartCoroutine(SkipablePause(1f));
        LoadingScreen.LoadScene("MainMenu");

    }

    private IEnumerator SkipablePause(float time)
    {
        // Reset at each call, so skipped reflects only the most recent pause.
        skipped = false;
        while (time > 0.0f)
        {
            yield return null;
            time -= Time.deltaTime;
            if (InputManager.GetKeyCodeDown() != KeyCode.None)
            {
                skipped = true;
                yield break;
            }
        }
    }
}
