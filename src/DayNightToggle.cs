/*
 * Trigger volume that, when the player enters and the story flag flagNeeded is set, switches to
 * night or day according to toggleToNight.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DayNightToggle : MonoBehaviour {
  public bool toggleToNight;
  public string flagNeeded;

  private void OnTriggerEnter2D(Collider2D other) {
    if(other.gameObject == PlayerMovement.Instance.gameObject) {
      if(StoryManager.Instance.IsFlagSet(flagNeeded)) {
        DayNight.Instance.SetDayNight(toggleToNight);
      }
    }
  }
}
