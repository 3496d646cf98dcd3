/*
 * Base class for enemy units driven by a finite-state machine. Subclasses register states and
 * transitions on fsm; the states here (Patrol, Circle, Flee, Dead) only set currentSpeed and
 * facing, and FixedUpdate then moves the Rigidbody2D by currentSpeed. Units share static sets of
 * active and in-combat units, which steering and the combat conditions read; membership changes on
 * showing, hiding, alarm, death and destroy. Start must follow Awake, because it uses hashCode to
 * look the unit up in DataManager.EnemiesDead. From that it either rebuilds a saved corpse with
 * its drops, or registers a living unit and subscribes to day/night and story-flag changes that
 * hide or show it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatantAI : Combatant
{
	public enum DayNightTurn
	{
		Both,
		Day,
		Night
	}

	/// <summary>
	/// Creates the set on first read, so callers never get null through this property; the two
	/// properties below follow the same pattern.
	/// </summary>
	public static HashSet<CombatantAI> UnitsInactive
	{
		get
		{
			if(unitsInactive == null)
			{
				unitsInactive = new HashSet<CombatantAI>();
			}
			return unitsInactive;
		}
	}

	public static HashSet<CombatantAI> UnitsActive
	{
		get
		{
			if(unitsActive == null)
			{
				unitsActive = new HashSet<CombatantAI>();
			}
			return unitsActive;
		}
	}

	public static HashSet<CombatantAI> UnitsInCombat
	{
		get
		{
			if(unitsInCombat == null)
			{
				unitsInCombat = new HashSet<CombatantAI>();
			}
			return unitsInCombat;
		}
	}

	/// <summary>
	/// STATIC VARIABLES FOR COMBAT
	/// </summary>
	public static HashSet<CombatantAI> unitsInactive;
	/// <summary>
	/// Shared by all instances and read through the properties above, which create the sets if they
	/// are still null.
	/// </summary>
	public static HashSet<CombatantAI> unitsActive;
    public static HashSet<CombatantAI> unitsInCombat;

	/// <summary>
	/// EnemyArcher resets this on every FSM transition and advances it each frame, so HasTimePassed
	/// measures time spent in the current state.
	/// </summary>
	protected float elapsedTimeSinceLastTransition;
	/// <summary>
	/// Drives the patrol cycle: Patrol adds deltaTime on each call and zeroes it when a
	/// walk-and-pause round ends.
	/// </summary>
	protected float elapsedTimeSinceLastAction;

	/// <summary>
	/// FLAGS
	/// </summary>
	public string flagNeeded;

	/// <summary>
	/// A unit set to Day or Night is hidden by CheckNeedToHide whenever the current time of day
	/// does not match.
	/// </summary>
	public DayNightTurn dayNightTurn = DayNightTurn.Both;

	public Animator[] spriteAnimators;
	public bool lookAgainstPlayerWhenFleeing = false;
	public bool blandDeath;

	[System.Serializable]
	public struct DropItemChance
	{
		public GameObject item;
		[Range(0, 1)]
		public float probability;
	}

	/// <summary>
	/// Each entry is rolled once on death; its index in this array is what droppedItems and the
	/// saved death data use to identify a drop.
	/// </summary>
	public DropItemChance[] dropItems;

	public List<AudioClip> painSounds = new List<AudioClip>();

	//  Combat
	protected FSM fsm = new FSM();
	public float attackRange = 1.2f;
	public float sightRadius = 10.0f;
	public float patrolRadius = 5.0f;
	public float speed = 0.9f;

	/// <summary>
	/// Subclass Update counts this down; while it is positive, the archer skips its FSM and stands
	/// still.
	/// </summary>
	protected float stunTime;
	/// <summary>
	/// Set when the unit is hit and cleared by the next HasReceivedDamage call.
	/// </summary>
	protected bool damageReceived;

	/// <summary>
	/// These persist between Circle calls, so the unit keeps circling on the same side until that
	/// side is blocked.
	/// </summary>
	protected bool circleRight;
	protected bool noCircle;

	protected Rigidbody2D body;

	//  Patrol Variables
	protected int patrolTime;
	protected Vector2 patrolDir;
	/// <summary>
	/// Set once in Awake to the spawn position; Patrol turns back once the unit moves farther than
	/// patrolRadius from it.
	/// </summary>
	protected Vector2 patrolCenter;

	protected List<Vector2> currentPath;

    /// <summary>
    /// Keyed by index into dropItems, and passed by reference into the saved death data by
    /// SaveDeath.
    /// </summary>
    protected readonly Dictionary<int,GameObject> droppedItems = new Dictionary<int, GameObject>(); 

	protected long hashCode;

	public override void Awake()
	{
		base.Awake();

		body = GetComponent<Rigidbody2D>();
		currentPath = new List<Vector2>();
		patrolCenter = transform.position;

		// Computed here so the key exists before Start looks the unit up among saved dead enemies.
		hashCode = Extension.GetLongHashCode(this);
    }

    public override void Start()
    {
	    base.Start();

	    // A unit already recorded as dead is rebuilt as a corpse instead of spawning alive:
	    // colliders off, removed from both sets, and placed at the saved position and rotation
	    // with the saved death animation.
	    if (DataManager.EnemiesDead.ContainsKey(hashCode))
	    {
		    foreach (Collider2D collider in GetComponentsInChildren<Collider2D>())
		    {
				collider.enabled = false;
		    }
			dead = true;
			StopAllCoroutines();

			RemoveFromUnitsActive();
			RemoveFromUnitsInCombat();

			currentSpeed = Vector2.zero;

			animator.Play("Idle");

			Vector3 position = parentTransform.position;
		    DataManager.EnemiesData deadData = DataManager.EnemiesDead[hashCode];
			// Rounds to two decimals, e.g. 3.14159 becomes 314 hundredths, i.e. 3.14, the same
			// rounding OnDeath applies.
			position.x = Mathf.RoundToInt(deadData.deathPosition.x * 100) * 0.01f;
			position.y = Mathf.RoundToInt(deadData.deathPosition.y * 100) * 0.01f;
			position.z = Combatant.DEATH_Z;
			parentTransform.position = position;

			parentTransform.rotation = Quaternion.Euler(0, 0, deadData.zAngle);

			foreach (Animator anim in spriteAnimators)
		    {
			    anim.SetTrigger("Dead");
			    anim.SetInteger("DeadIndex", deadData.deadIndex);
		    }

			// Index 1 is used, so spriteAnimators must hold at least two animators.
			spriteAnimators[1].gameObject.SetActive(false);

			// Respawns each drop index kept in the save and records the new instance; the index
			// list is then cleared, so the data written back keeps only the references.
			foreach (int droppedObjectIndex in deadData.droppedObjects)
			{
				var spawnedItem = Instantiate(dropItems[droppedObjectIndex].item);
				spawnedItem.transform.position = transform.position - Vector3.forward * 0.1f;
				deadData.droppedObjectsRefs[droppedObjectIndex] = spawnedItem;
			}

			deadData.droppedObjects.Clear();

			DataManager.EnemiesDead[hashCode] = deadData;
		}
	    else
	    {
		    StartCoroutine(StepsSound());

			AddToUnitsActive();

		    // Subscribes only when a condition can change; CheckNeedToHide then runs once so the
		    // starting visibility matches the current time and flags.
		    if (dayNightTurn != DayNightTurn.Both)
		    {
			    DayNight.Instance.onTimeChange += CheckNeedToHide;
		    }

		    if (!string.IsNullOrEmpty(flagNeeded))
		    {
			    StoryManager.Instance.onFlagSet += CheckNeedToHide;
		    }

		    CheckNeedToHide();
	    }
    }

	protected virtual void FixedUpdate()
	{
		if (dead)
		{
			return;
		}

		// currentSpeed is in units per second; multiplying by the fixed step gives this tick's
		// distance, e.g. 0.9 × 0.02 = 0.018.
		body.MovePosition(body.position + currentSpeed * Time.fixedDeltaTime);
	}

	public void CheckNeedToHide()
	{
		bool isNight = DayNight.Instance.isNight;
		// Example: a Night unit during the day gives false and is hidden even if its flag is set;
		// a Both unit depends only on the flag.
		bool dayNightShow = dayNightTurn == DayNightTurn.Day && !isNight ||
		                    dayNightTurn == DayNightTurn.Night && isNight || dayNightTurn == DayNightTurn.Both;

		bool flagShow = string.IsNullOrEmpty(flagNeeded) || StoryManager.Instance.IsFlagSet(flagNeeded);

		ToggleHide(!(dayNightShow && flagShow));
	}

	public void ToggleHide(bool hide)
	{
		if (hide)
		{
			RemoveFromUnitsActive();
			// A hidden unit cannot fight, so it no longer holds the player in combat.
			RemoveFromUnitsInCombat();
			gameObject.SetActive(false);
		}
		else
		{
			// A dead unit is shown again but not put back into the active set.
			if (!dead) AddToUnitsActive();
			bool wasHidden = !gameObject.activeSelf;
			gameObject.SetActive(true);
			// Hiding stopped the steps, so a living unit shown again starts them anew.
			if (wasHidden && !dead) StartCoroutine(StepsSound());
		}
	}

	protected void AddToUnitsActive()
	{
		// HashSet ignores duplicates, so repeated adds still leave a single entry.
		UnitsActive.Add(this);
	}

	protected void RemoveFromUnitsActive()
	{
		UnitsActive.Remove(this);
	}

	protected void AddToUnitsInCombat()
	{
		UnitsInCombat.Add(this);
	}

	protected void RemoveFromUnitsInCombat()
	{
		UnitsInCombat.Remove(this);
	}

	public virtual IEnumerator StepsSound()
	{
		float lastStep = 0.0f;
		bool right = true;

		Vector3 footRight = new Vector3(-0.1f, -0.15f, 0.0f);
		Vector3 footLeft = new Vector3(0.1f, -0.15f, 0.0f);

		// Alternates feet every 0.5 s of movement. The sound plays at a foot offset in local
		// space, so the ground type is sampled under that foot. Standing still resets the timer,
		// and the next step starts on the right foot.
		while (Application.isPlaying)
		{
			lastStep += Time.deltaTime;

			if(currentSpeed.sqrMagnitude > 0)
			{
				float volume = 1.0f;
				float stepDuration = 0.5f;

				if(lastStep > stepDuration)
				{
					Vector3 pos = transform.position + transform.TransformDirection(right ? footRight : footLeft);

					// The ground type's name plus "Step" selects the clip to play.
					string type = StepSoundManager.TryGetStepTypeAt(pos).ToString();
					AudioManager.Instance.PlayRandomizedSound(type + "Step", pos, 1.0f, volume, 0.2f, 0.1f);
					
					lastStep = 0;
					right = !right;
				}
			}
			else
			{
				right = true;
				lastStep = 0;
			}

			yield return null;
		}
	}

	protected virtual void Patrol()
	{
		if(patrolRadius > 0.01f)
		{
			// Seeds Random from the instance id plus patrolTime, so every call within one patrol
			// round draws the same durations, turning side and start direction. The saved state is
			// restored at the end, so other code's random numbers are unaffected.
			Random.State state = Random.state;
			Random.InitState(GetInstanceID() + patrolTime);

			// Example: draws of 4 and 5 give 4 s of walking and then a pause until 9 s. After that
			// the round restarts with patrolTime raised by one, which gives a new seed.
			float patrolTime1 = Random.Range(3.0f, 6.0f);
			float patrolTime2 = patrolTime1 + Random.Range(3.0f, 6.0f);
			int rotationSide = Random.Range(1, 1000) % 2 == 0 ? 1 : -1;

			if(elapsedTimeSinceLastAction < patrolTime1)
			{
				Vector2 dir = patrolDir;
				// A zero patrolDir means no direction has been chosen this round; the random
				// fallback is the same every frame because of the seed.
				if(patrolDir.sqrMagnitude < 0.0001f)
				{
					dir = Random.insideUnitCircle.normalized;
				}

				if(SteeringBehaviours2D.IsObstacleInFront(transform, dir, 0.5f, 0.25f))
				{
					// Turns 45° at a time toward rotationSide, up to 5 turns (225° in all), and
					// keeps the first clear direction or the last one tried.
					for(int i = 0; i < 5; i++)
					{
						dir = Quaternion.Euler(new Vector3(0, 0, 45 * rotationSide)) * dir;
						if(!SteeringBehaviours2D.IsObstacleInFront(transform, dir, 0.5f, 0.25f))
						{
							break;
						}
					}

					patrolDir = dir;						
				}

				var avoidance = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2, 1);

				currentSpeed = SteeringBehaviours2D.ApplySteeringForce(dir + avoidance, currentSpeed, speed, 0.1f);

				Vector2 dist = SteeringBehaviours2D.ToVector2(transform.position) - patrolCenter;

				Vector2 distNormalize = dist.normalized;
				// Leaving the patrol radius while still moving outward ends the round early: the
				// next call gets a new seed and direction, and speed is halved now.
				if(dist.magnitude > patrolRadius && Vector2.Dot(distNormalize, currentSpeed.normalized) > 0.0f)
				{
					patrolTime++;
					patrolDir = Vector2.zero;

	            	currentSpeed = currentSpeed * 0.5f;
				}
			}
			else if(elapsedTimeSinceLastAction < patrolTime2)
			{
				// This is multiplied every frame, so speed decays quickly toward zero during the
				// pause.
				currentSpeed = currentSpeed * 0.2f;
			}
			else
			{
				patrolTime++;
				patrolDir = Vector2.zero;

				elapsedTimeSinceLastAction = 0.0f;
			}

			if(currentSpeed.magnitude > 0.001f)
			{
				LookAtDirection(currentSpeed, false);
			}

			Random.state = state;
        }

		// This still counts when patrolRadius is 0.01 or less, in which case Patrol does not touch
		// currentSpeed at all.
		elapsedTimeSinceLastAction += Time.deltaTime;
    }

	protected virtual void Circle()
	{
		LookAtPlayer();

		float magnitude = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude;
		// The value passed to separation falls as the player gets farther. At 2 units, 2 − 0.7 =
		// 1.3; beyond about 4.3 units it bottoms out at 0.5, and within about 1.4 units it tops
		// out at 1.5.
		float distance = 2.0f - Mathf.Clamp(magnitude * 0.35f, 0.5f, 1.5f);
		Vector2 avoidance = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2.0f, distance);

		Vector2 avoidanceDir = avoidance.normalized;
		// The unit faces along -transform.up (LookAtPlayer adds 90°), so transform.right is a
		// sideways strafe, and dot measures how much separation pushes to the right.
		float dot = Vector2.Dot(avoidanceDir, transform.right);
		// The unit switches side when its current side is blocked or neighbours push the other
		// way. If the new side is blocked too, noCircle makes it step toward the player instead.
		if(circleRight)
		{
			if(SteeringBehaviours2D.IsObstacleInFront(transform, transform.right, 1.0f, 0.1f) || dot < -0.25f)
			{
				circleRight = false;
				noCircle = false;
				if(SteeringBehaviours2D.IsObstacleInFront(transform, -transform.right, 1.0f, 0.1f) || dot > 0.25f)
				{
					noCircle = true;
				}
			}
		}
		else
		{
			if(SteeringBehaviours2D.IsObstacleInFront(transform, -transform.right, 1.0f, 0.1f) || dot > 0.25f)
			{
				circleRight = true;
				noCircle = false;
				if(SteeringBehaviours2D.IsObstacleInFront(transform, transform.right, 1.0f, 0.1f) || dot < -0.25f)
				{
					noCircle = true;
				}
			}
		}

		Vector3 dir = noCircle ? -transform.up : circleRight ? transform.right : -transform.right;

		Vector2 force = SteeringBehaviours2D.GetSeekForce(transform, transform.position + dir, currentSpeed, speed);
		Vector2 obstacleAvoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1.0f, 3.0f);

		currentSpeed = SteeringBehaviours2D.ApplySteeringForce(
			force + obstacleAvoidance + avoidance, currentSpeed, speed, 0.1f);
	}

	protected virtual void Flee()
	{
		// One option turns the unit's back to the player at once; the other keeps it turning
		// gradually to face the player while it backs away.
		if(lookAgainstPlayerWhenFleeing)
		{
			LookAgainstPlayer();
		}
		else
		{
			LookAtPlayer(false);
		}

		currentPath = NavMesh2D.GetFleePath(transform.position, PlayerCombatant.Instance.transform.position, 2.0f);

		Vector2 fleeForce = SteeringBehaviours2D.GetFleeForce(transform, PlayerCombatant.Instance.transform.position, currentSpeed, PlayerMovement.Instance.moving, speed);
		Vector2 obstacleAvoidance = SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1.0f, 1.5f);

		Vector2 avoidance = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2, 0.5f);

		currentSpeed = SteeringBehaviours2D.ApplySteeringForce(
			fleeForce + obstacleAvoidance + avoidance, currentSpeed, speed, 0.1f);
	}

	protected virtual void Dead()
	{
		currentSpeed = Vector2.zero;
	}

	public override void OnDeath(string lastAttack)
	{
		base.OnDeath(lastAttack);

		// Leaving both sets stops live units from separating from the corpse or being alerted
		// through it.
		RemoveFromUnitsActive();
		RemoveFromUnitsInCombat();

		ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Death, parentTransform, Vector3.forward * -0.1f);

		// When any pain clips are set, one is played by name half of the time.
		if (painSounds.Count > 0 && Random.value >= 0.5f)
		{
			AudioManager.Instance.PlayRandomizedSound(painSounds[Random.Range(0, painSounds.Count)].name, transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
		}

		currentSpeed = Vector2.zero;

		animator.Play("Idle");

		// The position is rounded to hundredths and pushed to DEATH_Z; subclasses then save this
		// rounded position through SaveDeath.
		Vector3 position = parentTransform.position;
		position.x = Mathf.RoundToInt(position.x * 100) * 0.01f;
		position.y = Mathf.RoundToInt(position.y * 100) * 0.01f;
		position.z = Combatant.DEATH_Z;
		parentTransform.position = position;

		for (int i = 0; i < dropItems.Length; i++)
		{
			var item = dropItems[i];
			// Each entry rolls independently, so several items can drop at once. A probability of
			// 0.25 drops on about one death in four, and 0 never drops.
			if (Random.value < item.probability)
			{
				var spawnedItem = Instantiate(item.item);
				spawnedItem.transform.position = transform.position - Vector3.forward * 0.1f;
				droppedItems[i] = spawnedItem;
			}
		}
	}

	/// <summary>
	/// Stores the corpse state under hashCode so Start can rebuild it later, so call it only once
	/// position and rotation are final. Drops go in as the live droppedItems dictionary, with an
	/// empty index list.
	/// </summary>
	protected void SaveDeath(int deadIndex)
	{
		var data = new DataManager.EnemiesData();
		data.deadIndex = deadIndex;
		data.deathPosition = parentTransform.position;
		data.zAngle = parentTransform.rotation.eulerAngles.z;
		data.droppedObjects = new List<int>();
		data.droppedObjectsRefs = droppedItems;

		DataManager.EnemiesDead[hashCode] = data;
	}

	public override void RangeDamage(float damageMultiplier, Combatant aggressor)
	{
		base.RangeDamage(damageMultiplier, aggressor);
		damageReceived = true;
	}

	//  CONDITIONS
	public bool PlayerDetected()
	{
		// Short-circuits: when the player is in sight, HasReceivedDamage is not called, and a
		// pending damage flag stays set for a later check.
		return !PlayerCombatant.Instance.dead && (PlayerInSight() || HasReceivedDamage() || PlayerIsInRange(1.0f, 0.1f) || SomeoneFoundThePlayer());
	}

	public bool SomeoneFoundThePlayer()
	{
		// Another in-combat unit within 4 units, with a clear line to it, alerts this one. The
		// threshold 16 is compared to the squared distance, and this is how the alarm spreads
		// between nearby units.
		if(UnitsInCombat != null && UnitsInCombat.Count > 0)
		{
			float distThreshold = 16.0f;
			Vector2 myPos = SteeringBehaviours2D.ToVector2(transform.position);
			foreach(CombatantAI unit in UnitsInCombat)
			{
				Vector2 unitPos = SteeringBehaviours2D.ToVector2(unit.transform.position);
				Vector2 dir = unitPos - myPos;

				float sqrDist = dir.sqrMagnitude;
				if(sqrDist < distThreshold)
				{
					RaycastHit2D hit = SteeringBehaviours2D.IsObstacleInFront(transform, dir, Mathf.Sqrt(sqrDist), 0.1f);

					if(hit.collider == null)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public virtual bool HasReceivedDamage()
	{
		// Reading consumes the flag, so only the first caller after a hit sees true.
		bool receivedDamage = damageReceived;
		damageReceived = false;

		return receivedDamage;
	}

	//sight max distance
	public bool PlayerInSight()
	{
		Vector2 playerDir = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).normalized;
        // A dot above 0.1 with the facing direction puts the player within about 84° either side,
        // a view of roughly 168°. The player must also be within sightRadius with a clear line.
        float sightAngle = Vector2.Dot(playerDir, -transform.up);

		return sightAngle > 0.1f && PlayerIsInRange(sightRadius, 0.1f);
	}

	public bool PlayerIsInRange() { return PlayerIsInRange(attackRange); }
	public bool PlayerIsInRange(float distance, float radius = 0.1f)
	{
		// The line check casts a circle of the given radius toward the player over exactly the
		// distance to it; any collider found blocks the result.
		Vector2 playerDir = PlayerMovement.Instance.transform.position - transform.position;
		float playerDis = playerDir.magnitude;

		return !PlayerCombatant.Instance.dead && playerDis < distance && SteeringBehaviours2D.IsObstacleInFront(transform, playerDir, playerDis, radius).collider == null;
	}

	public bool PlayerIsAttacking()
	{
		return PlayerCombatant.Instance.IsAttacking();
	}

	public bool PlayerIsAttackingInRange()
	{
		return PlayerIsAttacking() && PlayerIsInRange(1.5f, 0.1f);
	}

	public bool PlayerIsInAttackingRange()
	{
		Vector2 playerDir = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).normalized;
        // A dot above 0.7 means the player is within about 45° of facing; a dodging player never
        // counts as in attacking range.
        float attackAngle = Vector2.Dot(playerDir, -transform.up);

		return attackAngle > 0.7f && PlayerIsInRange(attackRange, 0.1f) && !PlayerMovement.Instance.dodging;
	}

	public bool StopFleeing(float time = 3.0f, float radius = 0.1f)
	{
		Vector2 playerDir = transform.position - PlayerMovement.Instance.transform.position;

		// By precedence this reads (in sight and clear behind) ? HasTimePassed(time) : true.
		// Fleeing stops at once when the player is out of sight or an obstacle lies within 0.3
		// away from the player; otherwise it stops after time seconds in the state.
		return PlayerInSight() && SteeringBehaviours2D.IsObstacleInFront(transform, playerDir, 0.3f, radius).collider == null ? HasTimePassed(time) : true;
	}

	public void LookAtPlayer(bool instantly = false)
	{
		float angle = Mathf.Atan2(PlayerCombatant.Instance.transform.position.y - transform.position.y, PlayerCombatant.Instance.transform.position.x - transform.position.x) * Mathf.Rad2Deg;
		// Adds 90° because the unit faces -transform.up. The gradual turn lerps by 5 × deltaTime
		// per frame, so it eases in rather than snapping.
		transform.rotation = instantly ? Quaternion.Euler(new Vector3(0.0f, 0.0f, angle + 90)) : Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0.0f, 0.0f, angle + 90)), Time.deltaTime * 5);
	}

	public void LookAtDirection(Vector3 direction, bool instantly = false)
	{
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		transform.rotation = instantly ? Quaternion.Euler(new Vector3(0.0f, 0.0f, angle + 90)) : Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0.0f, 0.0f, angle + 90)), Time.deltaTime * 5);
	}

	public void LookAgainstPlayer()
	{
		float angle = Mathf.Atan2(PlayerCombatant.Instance.transform.position.y - transform.position.y, PlayerCombatant.Instance.transform.position.x - transform.position.x) * Mathf.Rad2Deg;
		// Subtracting 90° points transform.up at the player, so the unit instantly faces away.
		transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, angle - 90));
	}

	public bool HasTimePassed(float seconds)
	{
		return elapsedTimeSinceLastTransition >= seconds;
	}

	public bool IsAnimationFinished()
	{
		// Finished means layer 0 is back on its Idle clip with no transition running; layer 0 must
		// have a clip playing, since the first entry is read.
		return animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Idle" && !animator.IsInTransition(0);
	}

	public virtual void OnDestroy()
	{
		// Leaves every set and unsubscribes; the singletons are checked first because they may
		// already be gone during teardown.
		RemoveFromUnitsInCombat();
		RemoveFromUnitsActive();
		UnitsInactive.Remove(this);
		if (DayNight.Instance != null) DayNight.Instance.onTimeChange -= CheckNeedToHide;
		if (StoryManager.Instance != null) StoryManager.Instance.onFlagSet -= CheckNeedToHide;

		if (dead)
		{
			var data = DataManager.EnemiesDead[hashCode];
			data.GetDroppedObjectsIndex();
		}
	}
}
