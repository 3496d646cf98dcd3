using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A usable world object; the player walks to one of its interact points and runs Action as a
/// coroutine.
/// </summary>
public class Interactable : MonoBehaviour
{
    public static float interactAnimationDelay = 0.25f;

    public bool needsInteraction = true;
    public string flagNeeded;

    public Vector2[] interactPoints;

    protected BoxCollider2D bc;

    /// <summary>
    /// Created lazily by the properties below so any instance can register before the other has
    /// run.
    /// </summary>
    private static HashSet<Interactable> activeInteractables = null;
    private static HashSet<Interactable> closeInteractables = null;
    public static HashSet<Interactable> ActiveInteractables { get { if (activeInteractables == null)
                activeInteractables = new HashSet<Interactable>(); return activeInteractables; } }
    public static HashSet<Interactable> CloseInteractables { get { if (closeInteractables == null)
                closeInteractables = new HashSet<Interactable>(); return closeInteractables; } }

    /// From all close interables returns the one that is closer to the tranform in argument
    public static Interactable GetCloserInteractable(Transform tr)
    {
        Interactable interactable = null;
        float minDistance = float.MaxValue;

        // Iterate through all interactable close and not locked
        foreach(Interactable it in CloseInteractables)
        {
            // Skips objects whose flag is not set or that are blocked by combat, so a closer
            // unusable one never wins.
            if (!it.CanActivate())
                continue;
            float distance = (it.transform.position.ToVector2() - tr.position.ToVector2()).magnitude;
            if(distance < minDistance)
            {
                // this one is closer, save
                minDistance = distance;
                interactable = it;
            }
        }
        return interactable;
    }

    protected virtual void Awake()
    {
    }

    private void OnEnable()
    {
        // A HashSet, so the second Add from Start on the first enable is harmless.
        ActiveInteractables.Add(this);
    }

    private void OnDisable()
    {
        ActiveInteractables.Remove(this);
        // Dropping from both sets keeps a disabled object from being picked while the player
        // stands in its trigger.
        CloseInteractables.Remove(this);
    }

    protected virtual void Start()
    {
        bc = GetComponent<BoxCollider2D>();

        // convert from local space to world space
        for(int i = 0; i < interactPoints.Length; ++i)
        {
            // Converted once, in place; moving the object after Start leaves the points at their
            // old world positions.
            interactPoints[i] = this.transform.TransformPoint(interactPoints[i]);
        }

        ActiveInteractables.Add(this);
    }

    public virtual bool NeedsToInteract()
    {
        return needsInteraction;
    }

    public virtual Vector3 GetLookPosition()
    {
        return this.transform.position;
    }

    public virtual IEnumerator Action()
    {
        if (needsInteraction)
            yield return new WaitForSeconds(interactAnimationDelay);
        yield break;
    }

    public virtual Vector2 GetCloserInteractPoint()
    {
        // With no interact points the object's own position is returned.
        Vector2 point = this.transform.position;
        float minDistance = float.MaxValue;
        // For every point calculate the distance to the player
        foreach(Vector2 p in interactPoints)
        {
            // Squared distance is enough for comparison and avoids a square root.
            float distance = (PlayerMovement.Instance.transform.position.ToVector2() - p).sqrMagnitude;
            if( distance < minDistance)
            {
                // this point is closer than the others, save it
                minDistance = distance;
                point = p;
            }
        }
        // return the point that is closer to the player
        return point;
    }

    public virtual bool CanActivate()
    {
        // Both conditions must hold; a flag that is not yet set keeps the object out of reach.
        return IsCombatConditionsAcceptable() && StoryManager.Instance.IsFlagSet(flagNeeded);
    }

    public virtual bool IsCombatConditionsAcceptable()
    {
        // Any unit in combat blocks all interaction.
        return CombatantAI.UnitsInCombat.Count < 1;
    }

    protected virtual void OnTriggerStay2D(Collider2D other)
    {
        // Checked every frame the player stays inside, so an object becomes close as soon as its
        // flag is set or combat ends.
        if(other.CompareTag("Player") && ! CloseInteractables.Contains(this) && CanActivate())
        {
            CloseInteractables.Add(this);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        // A dead player keeps the object in the close set even after leaving the trigger.
        if (other.CompareTag("Player") && !PlayerCombatant.Instance.dead)
        {
            CloseInteractables.Remove(this);
        }
    }
    public virtual void OnDestroy()
    {
        ActiveInteractables.Remove(this);
        CloseInteractables.Remove(this);
    }
}
