/*
 * Ranged enemy whose FSM, built in Awake, patrols, raises the alarm on detection, and then moves
 * between Attack, Approach, Flee and Cornered by distance to the player. AlarmOff and Dead can be
 * reached from any state. Update counts the transition, stun and cooldown timers and runs the FSM
 * only while the unit is neither knocked back nor stunned. Attack first aims, then shoots an Arrow
 * only when a circle cast along the facing direction hits the player. On death, a death animation
 * is chosen from the last attack's stance and saved.
 */
using UnityEngine;

public class EnemyArcher : CombatantAI
{
	public GameObject arrow;
	public Vector3 arrowOffset;
	public float maxRange = 6.0f;
	public float attackCooldown = 2.0f;

	protected bool aiming;
	protected float cooldown;

	private void Awake()
	{
		base.Awake();
		// Resetting on every transition makes HasTimePassed measure time in the current state.
		fsm.OnTransition += delegate (string from, string to) { elapsedTimeSinceLastTransition = 0.0f; };

		fsm.AddState(new FSM.State("Patrol", Patrol));
		fsm.AddState(new FSM.State("AlarmOn", AlarmOn));
		fsm.AddState(new FSM.State("AlarmOff", AlarmOff));
		fsm.AddState(new FSM.State("Approach", Approach));
		fsm.AddState(new FSM.State("Flee", Flee));
		fsm.AddState(new FSM.State("Cornered", Cornered));
		fsm.AddState(new FSM.State("Attack", Attack));
		fsm.AddState(new FSM.State("Dead", Dead));

		fsm.AddTransition("Patrol", "AlarmOn", PlayerDetected);
		fsm.AddTransition("AlarmOn", "Attack", () => { return true; });
		fsm.AddTransition("AlarmOff", "Patrol", () => { return true; });
		fsm.AddTransition("Flee", "Attack", () => { return !PlayerIsInRange(maxRange * 0.75f, 0.1f); });
		fsm.AddTransition("Flee", "Cornered", () => { return SteeringBehaviours2D.IsCornered(transform, -transform.up); });
		fsm.AddTransition("Cornered", "Attack", () => { return !PlayerIsInRange(); });
		// Flees only between shots, when the player is within attackRange and the direction away
		// from the player is open.
		fsm.AddTransition("Attack", "Flee", () => { return !aiming && cooldown < 0.1f && IsAnimationFinished() && PlayerIsInRange() && !SteeringBehaviours2D.IsCornered(transform, transform.position - PlayerCombatant.Instance.transform.position); });
		// With the defaults, Approach starts beyond 6 and Attack resumes within 4.5 (0.75 × 6), so
		// the unit does not flicker between the two at the boundary.
		fsm.AddTransition("Attack", "Approach", () => { return !PlayerIsInRange(maxRange, 0.1f); });
		fsm.AddTransition("Approach", "Attack", () => { return PlayerIsInRange(maxRange * 0.75f, 0.1f); });

		// Fires while the player is dead and any unit is still in combat, sending this unit out of
		// combat.
		fsm.AddAnyTransition("AlarmOff", () => { return !dead && PlayerCombatant.Instance.dead && UnitsInCombat.Count > 0; });
		fsm.AddAnyTransition("Dead", () => { return dead; });
	}

	private void Update()
	{
		elapsedTimeSinceLastTransition += Time.deltaTime;
		stunTime -= Time.deltaTime;
		cooldown -= Time.deltaTime;

		// While knocked back or stunned, e.g. for 1 s after each shot, the FSM is frozen and the
		// unit stands still.
		if(!knockback && stunTime < 0.001f)
		{
			fsm.Execute();
		}
		else
		{
			currentSpeed = Vector2.zero;
		}
		
		if(dead)
		{
			return;
		}

		foreach (Animator anim in spriteAnimators)
		{
			if (anim.gameObject.activeSelf)
				anim.SetFloat("Speed", currentSpeed.magnitude);
		}
	}

	public override void Damage(float damage, Combatant aggressor, CollisionInfo ci)
	{
		// Only positive damage has any effect; the blood effect is oriented away from the
		// aggressor.
		if(damage > 0)
		{
			damageReceived = true;
			Health -= damage;

			ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Blood, transform, -Vector3.forward * 0.01f,
				Quaternion.LookRotation(Vector3.forward, transform.position - aggressor.transform.position), true);

			AudioManager.Instance.PlayRandomizedSound("SwordCut", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);

			if(Health <= 0.0f)
			{
				OnDeath(aggressor.GetCurrentStance());
			}
		}
	}

	public override void OnDeath(string lastAttack)
	{
		base.OnDeath(lastAttack);

		int deadIndex = -1;

		// Stance picks the animation: a vertical slash gives 9, other slashes 4–8, Idle 0–3 (the
		// integer Random.Range excludes its maximum), and anything else 8.
		if (lastAttack.Contains("Slash"))
		{
			if (lastAttack.Contains("Vertical"))
			{
				deadIndex = 9;
			}
			else
			{
				deadIndex = Random.Range(4, 9);
			}
		}
		else if (lastAttack.Contains("Idle"))
		{
			deadIndex = Random.Range(0, 4);
		}
		else
		{
			deadIndex = 8;
		}

		foreach (Animator anim in spriteAnimators)
		{
			anim.SetTrigger("Dead");
			anim.SetInteger("DeadIndex", deadIndex);
		}

		spriteAnimators[1].gameObject.SetActive(false);

		SaveDeath(deadIndex);
	}

	protected void AlarmOn()
	{
		currentSpeed = Vector2.zero;

		AddToUnitsInCombat();
	}

	protected void AlarmOff()
	{
		currentSpeed = Vector2.zero;

		RemoveFromUnitsInCombat();
	}

	protected virtual void Cornered()
	{
		Attack();
	}

	private void Approach()
	{
		LookAtPlayer(false);

		currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);

		Vector2 seekForce = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position), currentSpeed, PlayerMovement.Instance.moving, speed);
		Vector2 obstacleAvoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1.0f, 1.5f);

		Vector2 avoidance = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsInCombat.GetEnumerator(), currentSpeed, 1, 2);

		currentSpeed = SteeringBehaviours2D.ApplySteeringForce(
			seekForce + obstacleAvoidance + avoidance, currentSpeed, speed, 0.1f);
	}

	private void Attack()
	{
		LookAtPlayer(false);

		currentSpeed = currentSpeed * 0.5f;

		// Two-phase cycle. The first ready frame starts aiming and sets a 0.5 s delay. After that,
		// each frame casts along the facing from 0.3 ahead and fires only if the first hit belongs
		// to the player; otherwise the unit keeps aiming and retries.
		if(cooldown <= 0.0f)
		{
			if(!aiming)
			{
				cooldown = 0.5f;
				aiming = true;

				foreach (Animator anim in spriteAnimators)
				{
					anim.SetTrigger("BowAim");
				}
			}
			else if(aiming)
			{
				RaycastHit2D hit = Physics2D.CircleCast(transform.position - transform.up * 0.3f, 0.05f, -transform.up, maxRange);
				if(hit.collider != null && (hit.collider.gameObject.GetComponentInParent<PlayerCombatant>() != null || hit.collider.gameObject.GetComponentInChildren<PlayerCombatant>() != null))
				{
					cooldown = attackCooldown;
					stunTime = 1.0f;
					aiming = false;

					foreach (Animator anim in spriteAnimators)
					{
						anim.SetTrigger("BowShoot");
					}

					// Each arrow is spread up to 5° either side of the facing and keeps a
					// reference to this archer.
					Quaternion randomRotation = Quaternion.Euler(Vector3.forward * Random.Range(-5.0f, 5.0f));
					GameObject newArrow = Instantiate(arrow, transform.position + transform.TransformDirection(arrowOffset), transform.rotation * randomRotation);
					newArrow.GetComponent<Arrow>().archer = this;
                    AudioManager.Instance.PlayRandomizedSound("BowShot", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
                }
			}
		}
	}
}
