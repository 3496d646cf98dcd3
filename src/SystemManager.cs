/*
 * Holds shared game state: a name-to-sprite lookup, a play-time counter, pausing, slow motion, a
 * delayed return to the main menu and distance-based switching of enemies on and off. Full and
 * gameplay-only pause share one isPaused flag. Full pause also stops time and audio, while
 * gameplay-only pause just disables the player and CombatantAI units. Slow motion restores
 * timeScale from that flag when it ends. A coroutine started in Awake keeps moving enemies between
 * CombatantAI's active and inactive lists according to their distance from the player.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SystemManager : MonoBehaviour
{
    [SerializeField]
    private List<Sprite> loadedSprites;
    public Dictionary<string, Sprite> LoadedSprites;

    public static SystemManager Instance { get; set; }

    public Texture2D noiseTexture;

    public bool IsPaused { get { return isPaused; } }
    private bool isPaused;
    private bool isPausedGameplayOnly;
    public double playTimeSeconds;
    private Coroutine slowMotionCall;

    /// <summary>
    /// This is a squared distance, 40 units by default, compared against squared 2D distances to
    /// the player.
    /// </summary>
    public float enemyCullingDistanceSqr = 1600;

    private readonly List<CombatantAI> tempCombatants = new List<CombatantAI>();

    void Awake()
    {
        Instance = this;

        LoadedSprites = new Dictionary<string, Sprite>();
        foreach (var sprite in loadedSprites)
        {
            // Sprites are keyed by name, and a duplicate name makes Dictionary.Add throw.
            LoadedSprites.Add(sprite.name, sprite);
        }

        Shader.SetGlobalTexture("_noiseTex", noiseTexture);
        StartCoroutine(EnemiesCulling());
    }

    private void Update()
    {
        // Counted in unscaled time, so it keeps growing while the game is paused.
        playTimeSeconds += Time.unscaledDeltaTime;
    }

    public void TogglePause()
    {
        isPaused = !isPaused;
        // Every full toggle clears the gameplay-only mark, so unpausing through this method also
        // ends a gameplay-only pause and sets timeScale back to 1.
        isPausedGameplayOnly = false;
        Time.timeScale = isPaused ? 0 : 1;
        // Without a PlayerMovement instance, only timeScale and the flags change.
        if (PlayerMovement.Instance != null)
        {
            AudioManager.Instance.PauseSoundsAndAmbience(isPaused);
            PlayerMovement.Instance.enabled = !isPaused;
            PlayerCombatant.Instance.enabled = !isPaused;
            if (CombatantAI.UnitsActive != null)
            {
                foreach (var unit in CombatantAI.UnitsActive)
                {
                    unit.enabled = !isPaused;
                }
            }
            if (CombatantAI.UnitsInactive != null)
            {
                foreach (var unit in CombatantAI.UnitsInactive)
                {
                    unit.enabled = !isPaused;
                }
            }
        }
    }
    /// <summary>
    /// Toggles only when the state differs, so repeated calls with the same value do nothing.
    /// </summary>
    public void TogglePause(bool pause)
    {
        if (isPaused != pause)
        {
            TogglePause();
        }
    }
    public void TogglePauseGameplayOnly()
    {
        // Shares isPaused with the full pause, so TogglePauseGameplayOnly(true) does nothing while
        // the game is already fully paused; timeScale and audio are left alone.
        isPaused = !isPaused;
        isPausedGameplayOnly = isPaused;

        PlayerMovement.Instance.enabled = !isPaused;
        PlayerCombatant.Instance.enabled = !isPaused;
        if (CombatantAI.UnitsActive != null)
        {
            foreach (var unit in CombatantAI.UnitsActive)
            {
                unit.enabled = !isPaused;
            }
        }
        if (CombatantAI.UnitsInactive != null)
        {
            foreach (var unit in CombatantAI.UnitsInactive)
            {
                unit.enabled = !isPaused;
            }
        }
    }
    public void TogglePauseGameplayOnly(bool pause)
    {
        if (isPaused != pause)
        {
            TogglePauseGameplayOnly();
        }
    }

    public void StopSlowMotion()
    {
        if (slowMotionCall != null)
        {
            StopCoroutine(slowMotionCall);
        }
        // Restores to the pause state rather than to 1, so ending slow motion never unpauses the
        // game; a gameplay-only pause keeps time running.
        Time.timeScale = isPaused && !isPausedGameplayOnly ? 0 : 1;
    }

    public void SlowMotion(float timeScale, float duration)
    {
        if (slowMotionCall != null)
        {
            StopCoroutine(slowMotionCall);
        }
        slowMotionCall = StartCoroutine(SlowMotionCoroutine(timeScale, duration));
    }

    private System.Collections.IEnumerator SlowMotionCoroutine(float timeScale, float duration)
    {
        // Time.timeScale is set every frame, so changes made elsewhere during slow motion are
        // overwritten until it ends; duration counts down in real time.
        while (duration > 0)
        {
            Time.timeScale = timeScale;
            duration -= Time.unscaledDeltaTime;
            yield return null;
        }

        Time.timeScale = isPaused && !isPausedGameplayOnly ? 0 : 1;
    }

    public void Restart(float time = 2)
    {
        StartCoroutine(RestartCountdown(time));
    }

    private System.Collections.IEnumerator RestartCountdown(float time)
    {
        // WaitForSeconds uses scaled time, so the countdown does not advance while timeScale is 0.
        yield return new WaitForSeconds(time);
        SceneManager.LoadScene("MainMenu");
    } 

    // Enemies culling system
    private System.Collections.IEnumerator EnemiesCulling()
    {
        yield return null;
        var timer = new Stopwatch();
        timer.Start();
        while(Application.isPlaying)
        {
            if (CombatantAI.UnitsActive != null)
            {
                // The lists are copied into tempCombatants first because the loop moves units
                // between CombatantAI's own lists.
                tempCombatants.Clear();
                tempCombatants.AddRange(CombatantAI.UnitsInactive);
                for (int i = 0; i < tempCombatants.Count; i++)
                {
                    CombatantAI c = tempCombatants[i];
                    if (c != null)
                        if ((c.transform.position - PlayerMovement.Instance.transform.position).ToVector2().sqrMagnitude < enemyCullingDistanceSqr)
                        {
                            // A unit inside the range is moved to the active list and switched on;
                            // a unit exactly at the limit is moved in neither direction.
                            CombatantAI.UnitsInactive.Remove(c);
                            CombatantAI.UnitsActive.Add(c);
                            c.gameObject.SetActive(true);
                            // Switching it off stopped its steps, so they start again with it.
                            c.StartCoroutine(c.StepsSound());
                        }
                    if (timer.ElapsedMilliseconds > 2) // Yield is taking a lot of time, better wait
                    {
                        // Reset stops and zeroes the stopwatch, so time spent waiting for the next
                        // frame is not counted toward the 2 ms budget.
                        timer.Reset();
                        yield return null;
                        timer.Start();
                    }
                }

                tempCombatants.Clear();
                tempCombatants.AddRange(CombatantAI.UnitsActive);
                for (int i = 0; i < tempCombatants.Count; i++)
                {
                    CombatantAI c = tempCombatants[i];
                    if (c != null)
                        if ((c.transform.position - PlayerMovement.Instance.transform.position).ToVector2().sqrMagnitude > enemyCullingDistanceSqr)
                        {
                            CombatantAI.UnitsActive.Remove(c);
                            CombatantAI.UnitsInactive.Add(c);
                            c.gameObject.SetActive(false);
                        }
                    if (timer.ElapsedMilliseconds > 2) // Yield is taking a lot of time, better wait
                    {
                        timer.Reset();
                        yield return null;
                        timer.Start();
                    }
                }
            }
            yield return null;
        }
    }

    public static string GetApplicationRootPath()
    {
        return Application.persistentDataPath;
    }
}
