/*
 * Sets the story flag named by flagSet when a Player-tagged collider enters this 2D trigger.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class FlagTrigger : MonoBehaviour
{
  public string flagSet;

  protected void OnTriggerEnter2D(Collider2D other)
  {
    // The flag is checked first, so it is set only if not already set.
    if (other.CompareTag("Player")
      && !StoryManager.Instance.IsFlagSet(this.flagSet))
    {
      StoryManager.Instance.SetFlag(this.flagSet);
    }
  }
}
