/*
 * Starts a StoryManager event when the player enters the trigger, interacts with it, or when this
 * object's CombatantAI dies. Which of these applies depends on type. Firing records the object's
 * long hash in DataManager.InteractablesUsed, and Start reads that set back, so a used trigger
 * stays used after reload. With alwaysPresent off, the object and its children are shown or hidden
 * whenever StoryManager reports a flag change, based on flagNeeded. Cutscenes without a pivot are
 * anchored on this transform when they fire.
 */
using System;
using UnityEngine;

public class StoryEvent : Interactable
{
    public enum EventType
    {
        OnEnter, OnInteract, OnDeath
    }

    public string storyID;
    public bool repeatable;
    public bool triggered;
    public EventType type;
    public bool needsAnimation = false;

    public bool useCutscene = false;
    public Cutscene cutscene;

    public string flagSet = string.Empty;
    public bool alwaysPresent = true;

    protected override void Start()
    {
        base.Start();
        
        // Restores the fired state from saved data before any trigger checks run.
        triggered = DataManager.InteractablesUsed.Contains(this.GetLongHashCode());
        if (!alwaysPresent)
        {
            StoryManager.Instance.onFlagSet += CheckForFlag;
            // Checked once right away, because flags set before this subscription produce no
            // callback.
            CheckForFlag();
        }
    }

    void OnEnable()
    {
        // The death watcher restarts on every enable, since coroutines stop when the object is
        // disabled.
        if (type == EventType.OnDeath)
            StartCoroutine(CheckDeath());
    }
    
    public void CheckForFlag()
    {
        if (StoryManager.Instance.IsFlagSet(flagNeeded))
        {
            CombatantAI c = gameObject.GetComponent<CombatantAI>();
            if (c != null)
            {
                c.ToggleHide(false);
            }
            // Children with a CombatantAI are hidden through ToggleHide; any other child is
            // switched with SetActive.
            SetChildrenActive(true);
        }
        else
        {
            CombatantAI c = gameObject.GetComponent<CombatantAI>();
            if (c != null)
            {
                c.ToggleHide(true);
            }
            SetChildrenActive(false);
        }
    }

    private void SetChildrenActive(bool toActive)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            CombatantAI c = child.GetComponent<CombatantAI>();
            if (c != null)
            {
                c.ToggleHide(!toActive);
            }
            else
            {
                child.SetActive(toActive);
            }
        }
    }

    public override System.Collections.IEnumerator Action()
    {
        if (needsAnimation)
            yield return new WaitForSeconds(interactAnimationDelay);

        Trigger();
    }

    public override bool NeedsToInteract()
    {
        // Only interaction events ask for an interact prompt; enter and death events fire on their
        // own.
        if (type == EventType.OnInteract)
            return base.NeedsToInteract();

        return false;
    }

    private void Trigger()
    {
        if (useCutscene && cutscene.pivot == null)
        {
            cutscene.pivot = transform;
        }

        PlayerMovement.Instance.SetIdle();
        PlayerCombatant.Instance.SetIdle();
        StoryManager.Instance.StartEvent(this.storyID, this.flagSet, useCutscene ? cutscene : null);
        this.triggered = true;
        DataManager.InteractablesUsed.Add(this.GetLongHashCode());

        // Once the event can no longer fire, e.g. because it is not repeatable, it leaves the
        // nearby interactables list.
        if(!CanActivate())
            CloseInteractables.Remove(this);
    }

    protected System.Collections.IEnumerator CheckDeath()
    {
        CombatantAI cai = GetComponent<CombatantAI>();
        // Applied before the saved-death check, so a dead unit also gets the plain death.
        cai.blandDeath = true;
        // An enemy saved as dead never fires its event again on reload.
        if (DataManager.EnemiesDead.ContainsKey(cai.GetLongHashCode()))
            yield break;

        while (true)
        {
            if (cai.dead)
            {
                // A Boss lets one other unit still be counted in combat; any other unit needs
                // combat to be empty.
                int enemiesRequired = (cai is Boss) ? 2 : 1;
                if (CombatantAI.UnitsInCombat.Count < enemiesRequired && StoryManager.Instance.IsFlagSet(flagNeeded))
                {
                    // Waits until player is done attacking, and then a bit more.
                    while (PlayerCombatant.Instance.IsAttacking())
                        yield return null;
                    yield return new UnityEngine.WaitForSeconds(1f);
                    Trigger();
                    break;
                }
            }
            yield return null;
        }
    }

    public override bool CanActivate()
    {
        // Death events never activate through interaction. No event activates while another story
        // event is running.
        return (!triggered || repeatable) && type != EventType.OnDeath && !StoryManager.Instance.IsEventInProgress
            && base.CanActivate();
    }

    protected override void OnTriggerStay2D(Collider2D other)
    {
        // Enter events fire only while triggered is false, even when repeatable is set.
        if (type == EventType.OnInteract)
            base.OnTriggerStay2D(other);
        else if (type == EventType.OnEnter && !triggered && other.CompareTag("Player") && CanActivate()
            && StoryManager.Instance.IsFlagSet(flagNeeded))
            Trigger();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
