/*
 * Action runs the inherited lock check first and stops if the teleport stays locked. A same-map
 * teleport fades the screen out, pauses gameplay, and moves and rotates the player while the
 * screen is black. It then waits, unpauses and fades back in. Any other destination saves
 * position, rotation, night state and player stats with TemporalSave, then loads the scene through
 * LoadingScreen.
 */
using UnityEngine;

// Teleports the player to another area in the map
// with a fade to black and back, or to another scene
public class TeleportPlayer : InteractableLocked
{
    public Vector2 position;
    public float zRotation;

    public bool sameMap;
    public string sceneDestination;
    public float blackDuration;
    public float fadeDuration = 0.25f;

    public string teleportSound;

    public override System.Collections.IEnumerator Action()
    {
        // Same-map teleports are refused while any unit is in combat.
        if (sameMap && CombatantAI.UnitsInCombat.Count > 0)
            yield break;
        yield return StartCoroutine(base.Action());
        if (locked) yield break;

        var playerMovement = PlayerMovement.Instance;
        Vector2 pos = new Vector2(position.x, position.y);

        if (sameMap) 
        {
            PlayerHUD.Instance.Fade(true, fadeDuration);
            SystemManager.Instance.TogglePauseGameplayOnly(true);
            PlayerMovement.Instance.SetIdle();
            PlayerCombatant.Instance.SetIdle();

            // Realtime waits are used because gameplay is paused during the fade.
            yield return new WaitForSecondsRealtime(fadeDuration);
            if (!string.IsNullOrEmpty(teleportSound))
            {
                // Sound length fills the black time minus both fades, e.g. a blackDuration of 1
                // with fades of 0.25 gives 0.5 seconds.
                AudioManager.Instance.PlayTemporalAmbience(teleportSound, blackDuration - fadeDuration * 2, fadeDuration);
            }
            // Keeps the player's current z so only x and y change.
            playerMovement.transform.position = new Vector3(pos.x, pos.y, playerMovement.transform.position.z);
            playerMovement.LookRotation(zRotation);

            if (blackDuration > 0)
                yield return new WaitForSecondsRealtime(blackDuration);
            else
                yield return null;

            SystemManager.Instance.TogglePauseGameplayOnly(false);
            PlayerHUD.Instance.Fade(false, fadeDuration);
        }
        else
        {
            SaveTemporal();
            LoadingScreen.LoadScene(sceneDestination);
        }
    }

    void SaveTemporal()
    {
        // Stores the destination rather than the player's current spot.
        DataManager.TemporalSave("PlayerPos", new Vector2(position.x, position.y));
        DataManager.TemporalSave("PlayerRot", new Vector3(0f, 0f, zRotation));
        DataManager.TemporalSave(DayNight.DAYNIGHT, DayNight.Instance.isNight);
        PlayerCombatant.Instance.TemporalSaveStats();
    }
}
