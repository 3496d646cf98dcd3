/*
 * Moves a 2D non-player unit with a steering velocity, wandering around its spawn point, and
 * offers a path-following pursuit of the player. Each instance adds itself to the shared
 * UnitsActive list in Awake and removes itself in OnDestroy, and that list supplies the neighbours
 * for group separation. Each frame Update runs Patrol, which writes currentSpeed, and passes its
 * magnitude to the animators. FixedUpdate then moves the Rigidbody2D by that velocity. A coroutine
 * started in Awake plays alternating footstep sounds while currentSpeed is nonzero.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPC : MonoBehaviour
{
    /// <summary>
    /// Shared by every NPC instance; the UnitsActive getter creates it on first use, so callers
    /// never see null through the property.
    /// </summary>
    public static List<NPC> unitsActive;
    public static List<NPC> UnitsActive
    {
        get
        {
            if (unitsActive == null)
            {
                unitsActive = new List<NPC>();
            }

            return unitsActive; 
        }
    }

    public float speed = 1f;
    public float patrolRadius = 5f;

    public UnityEngine.Animator[] spriteAnimators;

    /// <summary>
    /// Velocity in units per second, written in Update by Patrol or Approach and applied in
    /// FixedUpdate.
    /// </summary>
    public Vector2 currentSpeed = Vector2.zero;
    protected List<Vector2> currentPath;
    /// <summary>
    /// Counts patrol legs and seeds the random generator, so each new leg draws new durations and a
    /// new direction.
    /// </summary>
    protected int patrolTime;
    protected Vector2 patrolDir;
    protected Vector2 patrolCenter;
    protected float elapsedTimeSinceLastAction = 0f;
    protected Rigidbody2D rg;

    private void Awake()
    {
        rg = GetComponent<Rigidbody2D>();
        currentPath = new List<Vector2>();
        patrolCenter = transform.position;

        UnitsActive.Add(this);

        StartCoroutine(StepsSound());
    }

    // Update is called once per frame
    void Update()
    {
        Patrol();

        foreach(Animator a in spriteAnimators)
        {
            a.SetFloat("Speed", currentSpeed.magnitude);
        }
    }

    void FixedUpdate()
    {
        // Example: currentSpeed (2, 0) with a fixedDeltaTime of 0.02 moves the body 0.04 units
        // along x per physics step.
        rg.MovePosition(rg.position + currentSpeed * Time.fixedDeltaTime);
    }

    protected virtual void Approach()
    {
        currentPath = NavMesh2D.GetPath(transform.position, PlayerCombatant.Instance.transform.position);
        // The first path corner is the start position, so index 1 is the next waypoint. With fewer
        // than two corners the NPC pursues the player's position directly, and only then adds
        // obstacle avoidance.
        Vector2 seekDirection = SteeringBehaviours2D.GetPursueForce(transform, currentPath.Count > 1 ? currentPath[1] : SteeringBehaviours2D.ToVector2(PlayerCombatant.Instance.transform.position), currentSpeed, PlayerMovement.Instance.moving, speed);

        Vector2 avoidanceDirection = currentPath.Count < 2 ? SteeringBehaviours2D.GetObstacleAvoidanceForce(transform, currentSpeed, 1f, 1.5f) : Vector2.zero;

        // Separation weight shrinks with distance to the player: 1 at distance 0, 0.5 at distance
        // 1, and a floor of 0.1 from distance 1.8 on.
        float sepa_force = 1f - Mathf.Min((SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position - transform.position).magnitude) * 0.5f, 0.9f);
        Vector2 groupSeparation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, sepa_force, 4f);

        currentSpeed = SteeringBehaviours2D.ApplySteeringForce(seekDirection + avoidanceDirection + groupSeparation, currentSpeed, speed);
    }

    protected virtual void Patrol()
    {
        if (patrolRadius > 0.01f)
        {
            // The generator is reseeded from the instance ID and leg number on every frame and
            // restored at the end. Within one leg every frame therefore draws the same durations,
            // sign and fallback direction, and the global random sequence is left untouched.
            Random.State originalRandomState = Random.state;

            Random.InitState(GetInstanceID() + patrolTime);
            float timeIdle = Random.Range(3f, 6f);
            float timeUnmoving = timeIdle + Random.Range(3f, 6f);

            // Integer Range excludes 1000; the parity of the draw picks a rotation sign of +1 or
            // -1.
            int newDirMult = Random.Range(1, 1000) % 2 == 0 ? 1 : -1;

           if (elapsedTimeSinceLastAction < timeIdle)
            {
                Vector2 newDir = patrolDir;

                // A zeroed patrolDir marks a new leg. This random direction is stored only when an
                // obstacle forces a turn; otherwise the fixed seed reproduces it each frame.
                if (patrolDir.sqrMagnitude < 0.0001f)
                {
                    newDir = Random.insideUnitCircle.normalized;
                }

                RaycastHit2D obstacleHit = SteeringBehaviours2D.IsObstacleInFront(this.transform, newDir, 0.5f, 0.25f);
                
                if (obstacleHit)
                {
                    // Up to five tries, each rotating by up to 45 degrees in the chosen sign. A
                    // blocked try flips the direction before the next rotation, and the last
                    // direction is kept even if all five were blocked.
                    for (int i = 0; i < 5; i++)
                    {
                        newDir = Quaternion.Euler(new Vector3(0f, 0f, Random.value * 45f * newDirMult)) * newDir;

                        RaycastHit2D newHit = SteeringBehaviours2D.IsObstacleInFront(this.transform, newDir, 0.5f, 0.25f);
                        if (!newHit)
                        {
                            break;
                        }
                        else
                        {
                            newDir = -newDir;
                        }
                    }

                    patrolDir = newDir;
                }

                Vector2 minGroupSeparation = SteeringBehaviours2D.GetGroupSeparationForce(transform, UnitsActive.GetEnumerator(), currentSpeed, 2f, 1f);
                currentSpeed = SteeringBehaviours2D.ApplySteeringForce(newDir + minGroupSeparation, currentSpeed, speed);

                Vector2 distFromPatrolCenter = SteeringBehaviours2D.ToVector2(transform.position) - patrolCenter;
                Vector2 normalizedDist = distFromPatrolCenter.normalized;

                // Leaving the radius while moving outward ends the leg early without resetting the
                // timer: the new seed and zeroed direction make the next frame pick a fresh
                // heading, and speed is halved.
                if (distFromPatrolCenter.magnitude > patrolRadius && Vector2.Dot(normalizedDist, currentSpeed.normalized) > 0f)
                {
                    patrolTime++;
                    patrolDir = Vector2.zero;
                    currentSpeed *= 0.5f;
                }
            }
            else if (elapsedTimeSinceLastAction < timeUnmoving)
            {
                // Speed shrinks to a fifth every frame, so after three frames only 0.008 of it
                // remains.
                currentSpeed *= 0.2f;
            }
            else
            {
                patrolTime++;
                patrolDir = Vector2.zero;

                elapsedTimeSinceLastAction = 0f;
            }

            if (currentSpeed.magnitude > 0.001f)
            {
                LookAtDirection(currentSpeed);
            }

            Random.state = originalRandomState;
        }

        // The timer advances even when patrolling is off.
        elapsedTimeSinceLastAction += Time.deltaTime;
    }

    public void LookAtDirection(Vector3 direction, bool instantly = false)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // The 90-degree offset is added to the direction's angle; direction (1, 0) gives a z
        // rotation of 90. Without instantly, the rotation eases toward it at a rate of deltaTime
        // times 3.
        transform.rotation = instantly ? Quaternion.Euler(new Vector3(0f, 0f, angle + 90f)) : Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0f, 0f, angle + 90f)), Time.deltaTime * 3f);
    }

    public virtual System.Collections.IEnumerator StepsSound()
    {
        float lastStep = 0f;
        bool right = true;
        Vector3 offsetFootRight = new Vector3(-0.1f, -0.15f, 0f);
        Vector3 offsetFootLeft = new Vector3(0.1f, -0.15f, 0f);
        // Runs once per frame. While moving, a step sounds once more than 0.6 seconds have passed,
        // at the current foot's offset rotated with the unit, then the foot alternates.
        while (Application.isPlaying)
        {
            lastStep += Time.deltaTime;

            if(currentSpeed.sqrMagnitude > 0f)
            {
                float maxDist = 1f;
                float intervalForStepMin = 0.6f;

                if (lastStep > intervalForStepMin)
                {
                    Vector3 footPosition = (transform.position) + transform.TransformDirection(right ? offsetFootRight : offsetFootLeft);
                    string stepType = StepSoundManager.TryGetStepTypeAt(footPosition).ToString();
                    // The sound name is the surface type text followed by "Step".
                    AudioManager.Instance.PlayRandomizedSound($"{stepType}Step", footPosition, 1f, maxDist, 0.2f, 0.1f);

                    lastStep = 0f;
                    right = !right;
                }
            }
            else
            {
                // Stopping resets to the right foot and a zero timer, so the first step after
                // moving again comes 0.6 seconds later.
                right = true;
                lastStep = 0f;
            }


            yield return null;
        }

        yield break;
    }

    public virtual void OnDestroy()
    {
        // Keeps separation in other NPCs from iterating a destroyed unit.
        UnitsActive.Remove(this);
    }
}
