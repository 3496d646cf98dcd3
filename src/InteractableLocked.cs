/*
 * Interactable that stays shut until the player holds keyNeeded. Action consumes the key, unlocks
 * and starts unlockEvent with a per-object flag, or starts lockEvent, and then waits for the event
 * to end. Start reads the flag back, so the unlocked state persists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractableLocked : Interactable
{
    public string keyNeeded;
    public string lockEvent = "Lock";
    public string unlockEvent = "Unlock";
    public bool locked = true;

    protected override void Start()
    {
        base.Start();
        // mantain the unlocked-status
        if (string.IsNullOrEmpty(keyNeeded) || StoryManager.Instance.IsFlagSet(GetUniqueFlag()))
            locked = false;
    }

    public string GetUniqueFlag()
    {
        // GetLongHashCode of this object as text; Start checks it, so it must give the same value
        // between loads for the object to stay unlocked.
        return this.GetLongHashCode().ToString();
    }

    public override IEnumerator Action()
    {
        // The base delay runs first, so the lock reaction follows the interact animation.
        yield return StartCoroutine(base.Action());
        if (locked)
        {
            if (DataManager.Keys.Contains(keyNeeded))
            {
                DataManager.Keys.Remove(keyNeeded);
                locked = false;
                StoryManager.Instance.StartEvent(unlockEvent, GetUniqueFlag());
            }
            else
            {
                StoryManager.Instance.StartEvent(lockEvent, null);
            }

            // wait for the event to finalize
            while (StoryManager.Instance.IsEventInProgress)
                yield return null;
        }
        yield break;
    }
}
