/*
 * Melee enemy that draws and sheathes a katana. Extra FSM transitions make leaving the alarm
 * states wait on elapsed time and the sheathe state, and Update pushes the sheathe flag to every
 * animator each frame.
 */
using UnityEngine;

public class EnemyKatana : EnemyMelee
{
	protected bool sheathe = true;

	protected override void InitializeFSM()
	{
		base.InitializeFSM();

		fsm.AddTransition("AlarmOn", "Approach", () => { return HasTimePassed(1.0f); });
		fsm.AddTransition("AlarmOff", "Patrol", () => { return HasTimePassed(1.0f) && sheathe; });
		fsm.AddAnyTransition("AlarmOff", () => { return !dead && PlayerCombatant.Instance.dead && !sheathe; });
	}

	protected override void Update()
	{
		base.Update();

		if(dead)
		{
			return;
		}

		foreach(Animator anim in spriteAnimators)
		{
			anim.SetBool("Sheathe", sheathe);
		}
	}

	protected override void AlarmOn()
	{
		bool prevSheathe = sheathe;

		currentSpeed = Vector2.zero;

		// The random threshold is redrawn on every call; the sound and combat registration happen
		// only on the change from sheathed.
		if(HasTimePassed(Random.Range(0.0f, 0.5f)))
		{
			sheathe = false;
			if(prevSheathe)
			{
                AudioManager.Instance.PlayRandomizedSound("UnsheatheKatana", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
                AddToUnitsInCombat();
			}
		}
	}

	protected override void AlarmOff()
	{
		bool prevSheathe = sheathe;
		currentSpeed = Vector2.zero;

		// Sheathes after a 2–5 s threshold, redrawn each call, and only then lets AlarmOff lead
		// back to Patrol.
		if(HasTimePassed(Random.Range(2.0f, 5.0f)))
		{
			sheathe = true;
			if(!prevSheathe)
			{
                AudioManager.Instance.PlayRandomizedSound("SheatheKatana", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
                RemoveFromUnitsInCombat();
			}
		}
	}
}
