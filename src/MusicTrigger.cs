/*
 * Switches the background music when the player enters a 2D trigger, and switches it back when the
 * player leaves alive or when the tracked combatants are all dead. The component starts disabled
 * so Update does not poll. Entering the trigger enables it and plays musicClip. Update (combatants
 * defeated) or OnTriggerExit2D (player health above 0.1) then plays outMusicClip and disables it
 * again. Awake folds combatantSource into additionalCombatants, so only the list is checked.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour
{
    public AudioClip musicClip;
    public AudioClip outMusicClip;
    public float volume = 1f;
    public float fadeInTime = 0.5f;
    public float fadeOutTime = 0.5f;
    public CombatantAI combatantSource;
    public System.Collections.Generic.List<CombatantAI> additionalCombatants = new System.Collections.Generic.List<CombatantAI>();

    private void Awake()
    {
        if (combatantSource != null)
        {
            additionalCombatants.Add(combatantSource);
        }

        enabled = false;
    }

    private void Update()
    {
        if (AreAllCombatantsDeadAndNotNull())
        {
            AudioManager.Instance.PlayMusic(outMusicClip, volume, fadeInTime, fadeOutTime);
            enabled = false;
        }
    }

    /// <summary>
    /// Both checks skip null entries. An empty or all-null list makes this false, so entering the
    /// trigger still starts musicClip but Update never switches back.
    /// </summary>
    private bool AreAllCombatantsDeadAndNotNull()
    {
        return !AreAllCombatantsNull() && AreAllCombatantsDead();
    }

    private bool AreAllCombatantsNull()
    {
        foreach (CombatantAI c in additionalCombatants)
        {
            if (c != null)
            {
                return false;
            }
        }

        return true;
    }

    private bool AreAllCombatantsDead()
    {
        foreach (CombatantAI c in additionalCombatants)
        {
            if (c != null && !c.dead)
            {
                return false;
            }
        }

        return true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player") && !AreAllCombatantsDeadAndNotNull())
        {
            enabled = true;
            AudioManager.Instance.PlayMusic(musicClip, volume, fadeInTime, fadeOutTime);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player") && PlayerCombatant.Instance.Health > 0.1f)
        {
            enabled = false;
            AudioManager.Instance.PlayMusic(outMusicClip, volume, fadeInTime, fadeOutTime);
        }
    }
}
