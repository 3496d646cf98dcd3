/*
 * Turns player input into movement, facing, running, dodging, blocking, sheathing, bow aiming,
 * lock-on and interaction each frame, then mirrors the results onto every child Animator. Update
 * writes the wanted velocity into the shared moving vector, which it zeroes at the start of each
 * frame. The Dodge coroutine adds to moving, and FixedUpdate adds the combatant's currentSpeed
 * before moving the Rigidbody2D on a 0.01 grid, carrying the rounding remainder forward. Dodge and
 * Interact talk to Update through the dodging flag and the cooldown timer. Position, rotation and
 * sheathe state are restored in Awake, and the sheathe state is saved again in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the instance that woke last; SavePoint and SpriteHide reach the player
    /// through it.
    /// </summary>
    public static PlayerMovement Instance { get; private set; }

    // Component references
    private Rigidbody2D body = null;
    [HideInInspector]
    public List<Animator> animators = null;
    public Transform sprite = null;
    public Transform shadow = null;
    public GameObject fog = null;
    public GameObject clouds = null;

    // Inspector Settings
    public bool bow = false;
    /// <summary>
    /// Set by Update once the run input has been held for more than 0.1 s while moving; cleared
    /// whenever the player stops, dodges or blocks.
    /// </summary>
    public bool running = false;
    public bool dodging = false;
    public bool defending = false;
    /// <summary>
    /// This flag and stopDefending are edges from the block input: each is true for one Update,
    /// sent as a trigger, then cleared.
    /// </summary>
    private bool startDefending = false;
    private bool stopDefending = false;
    /// <summary>
    /// Public one-shot flag: it fires the DefenseImpact trigger on the next Update that reaches the
    /// animators, then it is cleared.
    /// </summary>
    public bool defenseImpact = false;
    public bool interact = false;
    private bool lockOn = false;
    /// <summary>
    /// Index into lockableEnemies of the current candidate. CHANGE advances it and it wraps to 0
    /// when it runs past the end.
    /// </summary>
    private int lockIndex = 0;
    public float lockableDistance = 5.5f;
    /// <summary>
    /// Seconds the run input has been held while moving. Running starts above 0.1, and a dodge
    /// press is only accepted at 0.2 or less.
    /// </summary>
    private float runTime = 0f;
    /// <summary>
    /// While positive, Update counts it down and skips all input. Sheathing sets it, and so does
    /// Interact.
    /// </summary>
    private float cooldown = 0f;
    private float cooldownDodge = 0f;
    /// <summary>
    /// Multiplied by the normalized input into moving, and FixedUpdate scales moving by
    /// fixedDeltaTime, so this is in world units per second.
    /// </summary>
    public float speed = 0.045f;
    public float runningSpeed = 0.065f;
    /// <summary>
    /// For example, running unsheathed gives 0.065 * 0.75 = 0.04875.
    /// </summary>
    public float unsheatheSpeedMultiplier = 0.75f;
    public float sheathCooldown = 1f;
    public float dodgeCooldown = 0.5f;
    public float dodgeDistance = 1f;
    /// <summary>
    /// Drained per second while running. A dodge only needs half of dodgeCost available (10 with
    /// the default 20), yet subtracts the whole cost.
    /// </summary>
    public float runCost = 30f;
    public float dodgeCost = 20f;
    /// <summary>
    /// Target z rotation in degrees, taken from Atan2 plus 90. Moving right gives 0 + 90 = 90,
    /// which turns the sprite's local -y toward +x.
    /// </summary>
    private float angle = 0f;

    /// <summary>
    /// Velocity for the next physics step. Update resets it and sets it from input, Dodge adds to
    /// it and FixedUpdate adds currentSpeed.
    /// </summary>
    public Vector2 moving;
    /// <summary>
    /// Reused list that LockOnEnemy refills from CombatantAI.UnitsActive on every call.
    /// </summary>
    private readonly List<CombatantAI> lockableEnemies = new List<CombatantAI>();
    public CombatantAI selectedEne = null;

    public bool sheathe = true;
    /// <summary>
    /// Part of the step lost to rounding in FixedUpdate, added back on the next step. Walking at
    /// 0.045 with a 0.02 s step moves 0.0009 per step; after six steps the total 0.0054 rounds to
    /// 0.01, leaving a debt of -0.0046.
    /// </summary>
    private Vector2 positionDebt = new Vector2();

    void Awake()
    {
        Instance = this;

        // Get components
        body = GetComponent<Rigidbody2D>();
        animators = new List<Animator>(GetComponentsInChildren<Animator>());
        animators.RemoveAt(1); //Required to remove the cloth since it’s on the bottom of the animator list

        // Start stepping sound
        StartCoroutine(StepsSound());

        // Load data
        Vector2 position;
        Vector3 angles;
        // Position and rotation are applied only when both are stored, and the sheathe state is
        // read only inside that branch.
        if (DataManager.TemporalLoad("PlayerPos", out position) && DataManager.TemporalLoad("PlayerRot", out angles))
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
            LookRotation(angles.z);

            object sheatheState;
            if (DataManager.TemporalLoad("Sheathe", out sheatheState))
                sheathe = (bool)sheatheState;
        }
    }

    void Start()
    {
        // If the scene has interior clouds, force-disable them when the player respawns.
        if (InteriorVisibilityManager.Instance != null)
            clouds.SetActive(false);

        // A restored unsheathed state jumps straight to IdleUnsheathe rather than starting in the
        // animators' default state.
        if (!sheathe)
        {
            foreach (Animator animator in animators)
            {
                animator.SetBool("Sheathe", sheathe);
                animator.Play("IdleUnsheathe");
            }
        }
    }

    /// <summary>
    /// The early returns below also skip the trigger resets and the rotation at the end, so
    /// one-shot flags set meanwhile wait for the next full pass.
    /// </summary>
    void Update()
    {
        // Reset movement input
        moving = Vector2.zero;

        // Cancel if player is in event, dead, or cutscene is playing
        if (PlayerCombatant.Instance.dead || StoryManager.Instance.IsEventInProgress)
            return;

        // Cancel block if player is attacking
        if (PlayerCombatant.Instance.IsAttacking())
        {
            // The block is dropped and the frame ends here, so animators and facing are not
            // updated during an attack.
            defending = false;
            return;
        }

        // Cancel if animation is playing
        if (cooldown > 0f)
        {
            // During cooldown the animators are forced to zero speed and not running, which idles
            // the legs through sheathing or interacting.
            running = false;
            cooldown -= Time.deltaTime;

            foreach (Animator animator in animators)
            {
                animator.SetFloat("Speed", 0);
                animator.SetBool("Running", running);
            }
            return;
        }

        // Cooldown reduction
        if (cooldownDodge > 0f)
            cooldownDodge -= Time.deltaTime;

        // Get player state
        bool attacking = PlayerCombatant.Instance.IsPreparingAttack();
        bool charging = PlayerCombatant.Instance.IsChargingAttack();
        bool knockedBack = PlayerCombatant.Instance.IsKnockedBack();

        // Aim around player
        Vector2 lockDir;
        // lockDir is the right-stick vector on gamepad, or the world offset from the player to the
        // cursor. Later code treats a length above 0.01 as aiming.
        if (InputManager.Instance.IsUsingGamepad)
            lockDir = new Vector2(Input.GetAxis("CombatX"), Input.GetAxis("CombatY"));
        else
            lockDir = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;

        // Sheathe
        if (!attacking && !defending && !dodging)
        {
            // Check for sheathe purpouses
            if (!bow && InputManager.Instance.GetInputDown("SHEATHE"))
            {
                // Each toggle starts sheathCooldown, which blocks input for that long through the
                // cooldown branch above.
                sheathe = !sheathe;
                cooldown = sheathCooldown;

                if (sheathe)
                    AudioManager.Instance.PlayRandomizedSound("SheatheKatana", transform.position, 1f, 1f, 0.2f, 0.1f);
                else
                    AudioManager.Instance.PlayRandomizedSound("UnsheatheKatana", transform.position, 1f, 1f, 0.2f, 0.1f);
            }
            else if (PlayerCombatant.Instance.Arrows > 0 && InputManager.Instance.GetInput("AIM"))
                bow = true;
            else
                bow = false;
        }

        // Movement input
        Vector2 dir = new Vector2(InputManager.Instance.GetAxis("RIGHT"), InputManager.Instance.GetAxis("UP")).normalized;

        // If player is charging an attack, disable movement
        if (charging || knockedBack || PlayerCombatant.Instance.IsAttacking())
        {
            // Charging lets the player turn toward the input without moving. Knockback and attacks
            // ignore the input entirely.
            if (charging)
            {
                if (dir.sqrMagnitude > 0.01f)
                    LookAt(dir, false);
            }
            dir = Vector2.zero;
        }
        else // !charging
        {
            // Check for dodge or block only if energy is Greater Than 0.1
            if (PlayerCombatant.Instance.Energy > 0.1f)
            {
                // Check if player is dodging
                if (!dodging && !running && cooldown <= 0f && cooldownDodge <= 0f && InputManager.Instance.GetInputDown("DODGE/RUN") && runTime <= 0.2f && PlayerCombatant.Instance.Energy >= dodgeCost * 0.5f)
                {
                    // One button does both: a press dodges, holding it while moving runs. The
                    // !running and runTime checks keep a held run from turning into a dodge.
                    dodging = true;
                    PlayerCombatant.Instance.Energy -= dodgeCost;
                    if (defending)
                        defending = false; // STOP BLOCK if Dodge
                    // Started by name so SetIdle can stop it with StopCoroutine("Dodge"), which
                    // only stops coroutines started by string.
                    StartCoroutine("Dodge", dir);
                }

                // Player blocks with punch
                if (!sheathe && !bow && !dodging)
                {
                    // Comparing with the previous frame's value raises startDefending on press and
                    // stopDefending on release.
                    bool prev = defending;
                    defending = InputManager.Instance.GetInput("BLOCK");

                    if (prev && !defending)
                        stopDefending = true;
                    else if (!prev && defending)
                        startDefending = true;

                    // Update angle
                    if (defending && lockDir.magnitude > 0.01f)
                        angle = Mathf.Atan2(lockDir.y, lockDir.x) * Mathf.Rad2Deg + 90f;
                }
            }
        }

        // If moving, then look towards the movement direction
        if (!dodging && !defending && !knockedBack && dir.sqrMagnitude > 0.01f)
        {
            // Check if running
            if (InputManager.Instance.GetInput("DODGE/RUN") && PlayerCombatant.Instance.Energy > 0f)
                runTime += Time.deltaTime;
            else
                runTime = 0f;

            // Running costs runCost * deltaTime each frame, for example 30 * 1/60 = 0.5 energy per
            // frame at 60 fps.
            if (runTime > 0.1f)
            {
                PlayerCombatant.Instance.Energy -= runCost * Time.deltaTime;
                running = true;
            }
            else
                running = false;

            angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f;
        }
        else
        {
            // Standing still, dodging, blocking or being knocked back resets the run timer, so
            // running has to build up again.
            running = false;
            runTime = 0f;
        }

        // Velocity
        float s = running ? runningSpeed : speed;
        if (!sheathe)
            s *= unsheatheSpeedMultiplier;

        // Zeroing dir also sends Speed 0 to the animators. Dodge motion comes only from what the
        // Dodge coroutine adds to moving.
        if (dodging || knockedBack || bow)
            dir = Vector2.zero;
        else
            moving = dir * s;

        // Lock-on functionality
        lockOn = InputManager.Instance.GetInputDown("LOCK") ? !lockOn : lockOn;

        // If block, then lockon
        if (defending && lockDir.magnitude > 0.01f)
            lockOn = true;

        // With no active units, lock-on is switched off even if it was toggled on.
        if (CombatantAI.UnitsActive == null || CombatantAI.UnitsActive.Count < 1)
            lockOn = false;

        // While aiming the bow, running or charging, lock-on stays on but the target is not
        // re-evaluated, so selectedEne keeps its last value.
        if (lockOn)
        {
            if (!bow && !running && !charging)
                LockOnEnemy(lockDir);
        }
        else
            selectedEne = null;

        // Check interact
        Interactable interactable = Interactable.GetCloserInteractable(transform);
        StoryEvent storyEvent = interactable as StoryEvent;
        if (interactable != null)
        {
            // Interactables that need no input have their Action started on every Update in which
            // they are the closest.
            if (interactable.NeedsToInteract())
            {
                // Story events choose whether the interact animation plays; other interactables
                // always play it.
                if (InputManager.Instance.GetInputDown("INTERACT") && interactable.IsCombatConditionsAcceptable())
                    StartCoroutine(Interact(interactable.GetCloserInteractPoint(), interactable.GetLookPosition(), interactable.Action(),
                        storyEvent != null ? storyEvent.needsAnimation : true));
            }
            else
                StartCoroutine(interactable.Action());
        }

        // Parameters for the animators
        float dirX = Mathf.Abs(sprite.transform.InverseTransformDirection(new Vector3(dir.x, dir.y, 0)).x);
        foreach (Animator animator in animators)
        {
            animator.SetFloat("Speed", dir.magnitude);
            animator.SetBool("Sheathe", sheathe);
            animator.SetBool("Bow", bow);
            animator.SetBool("Running", running);
            animator.SetFloat("DirX", dirX);
            if (interact)
                animator.SetTrigger("Interact");
            if (startDefending)
                animator.SetTrigger("Defending");
            if (defenseImpact)
                animator.SetTrigger("DefenseImpact");
            if (stopDefending)
                animator.SetTrigger("StopDefending");
        }

        // Cleared after being sent, so each trigger fires once per request.
        startDefending = false;
        stopDefending = false;
        interact = false;
        defenseImpact = false;

        // Rotate
        sprite.rotation = Quaternion.RotateTowards(sprite.rotation, Quaternion.Euler(0, 0, angle), 625f * Time.deltaTime);
        // Sprite and shadow turn toward angle at 625 degrees per second at most, so a half turn
        // takes about 0.29 s. LookAt and LookRotation can snap them instead.
        shadow.rotation = Quaternion.RotateTowards(shadow.rotation, Quaternion.Euler(0, 0, angle), 625f * Time.deltaTime);
    }

    // Forcing player to be in idle state
    public void SetIdle()
    {
        // Clears combat state and forces every animator into the idle that matches the sheathe
        // state. The cooldown and cooldownDodge timers are left as they are.
        startDefending = false;
        stopDefending = false;
        defenseImpact = false;
        defending = false;
        dodging = false;

        StopCoroutine("Dodge");

        moving = Vector2.zero;
        running = false;
        foreach (Animator animator in animators)
        {
            animator.SetFloat("Speed", 0);
            animator.SetBool("Sheathe", sheathe);
            animator.SetBool("Bow", bow);
            animator.SetBool("Running", false);
            animator.SetBool("Dodging", false);
            animator.SetFloat("DirX", 0);

            animator.ResetTrigger("Interact");
            animator.ResetTrigger("Defending");
            animator.ResetTrigger("DefenseImpact");
            animator.ResetTrigger("StopDefending");

            if (sheathe)
                animator.Play("IdleSheathe");
            else
                animator.Play("IdleUnsheathe");
        }

        // After-images are stopped because a Dodge interrupted here would otherwise leave its
        // effect running.
        AfterImageEffect.Current.StopAllEffects();
    }

    void FixedUpdate()
    {
        // Cancel if dead
        if (PlayerCombatant.Instance.dead)
            return;

        // Any external push queued on the combatant is added for this step and cleared once the
        // body has moved.
        moving += PlayerCombatant.Instance.currentSpeed;

        // If player not moving, cancel entire FixedUpdate
        if (Mathf.Approximately(moving.magnitude, 0f))
            return;

        Vector2 cur = body.position + moving * Time.fixedDeltaTime + positionDebt;
        // Rounds to the nearest 0.01; the part lost to rounding goes into positionDebt below.
        Vector2 pos = new Vector2(Mathf.Round(cur.x * 100f) * 0.01f, Mathf.Round(cur.y * 100f) * 0.01f);
        body.MovePosition(pos);

        positionDebt = cur - pos;
        PlayerCombatant.Instance.currentSpeed = Vector2.zero;
    }

    // 100% PIXEL PERFECT SNAP
    void LateUpdate()
    {
        SnapToPixelPerfect();
    }

    public void SnapToPixelPerfect()
    {
        // Snaps even when FixedUpdate did not move the body, so outside changes to its position
        // also land on the 0.01 grid.
        Vector2 cur = body.position;
        Vector2 pos = new Vector2(Mathf.Round(cur.x * 100f) * 0.01f, Mathf.Round(cur.y * 100f) * 0.01f);
        body.position = pos;
    }

    // Play sounds when walking
    public IEnumerator StepsSound()
    {
        // Runs every frame until play stops. It plays a step every 0.5 s when walking or 0.25 s
        // when running, alternating feet.
        float lastStep = 0f;
        bool right = true;
        bool lastRun = running;

        // Foot points in sprite space, 0.1 to either side and 0.15 down. sprite.TransformDirection
        // turns them with the facing.
        var reference_right = new Vector3(-0.1f, -0.15f, 0);
        var reference_left = new Vector3(0.1f, -0.15f, 0);

        while (Application.isPlaying)
        {
            lastStep += Time.deltaTime;
            // Stopping, or switching between walking and running, resets to the right foot and
            // restarts the timer. The first step after a change therefore waits a full delay.
            if (moving.sqrMagnitude > 0f && lastRun == running)
            {
                float volume = running ? 1.5f : 1f;
                float delay = running ? 0.25f : 0.5f;
                if (lastStep > delay)
                {
                    Vector3 refPoint = transform.position + sprite.TransformDirection(right ? reference_right : reference_left);
                    var surface = StepSoundManager.TryGetStepTypeAt(refPoint);
                    // The surface type name is prefixed to Step to pick the sound, so each surface
                    // needs a matching sound entry.
                    AudioManager.Instance.PlayRandomizedSound(surface + "Step", refPoint, 1f, volume, 0.2f, 0.1f);
                    lastStep = 0f;
                    right = !right;
                }
            }
            else
            {
                right = true;
                lastRun = running;
                lastStep = 0f;
            }
            yield return null;
        }
    }

    // Interact with Story Event, for example: Save Point
    public IEnumerator Interact(Vector2 point, Vector2 lookPosition, IEnumerator coroutine, bool useAnimation = true)
    {
        // Waits one frame, then gives up if a cooldown is already running.
        yield return null;

        if (cooldown > 0f)
            yield break;

        Vector3 dir = (Vector3)point - transform.position;
        dir.z = 0f;
        float distance = dir.magnitude;
        dir.Normalize();

        Vector3 look = (Vector3)lookPosition - transform.position;

        // Move towards position
        while (distance > 0.035f)
        {
            // Holding cooldown at 1 each frame keeps Update from handling input during the walk.
            // After arrival it counts down from 1, or from 0.75 when the animation plays.
            cooldown = 1f;
            // The walk moves the transform directly at walking speed, bypassing moving and the
            // Rigidbody2D. It stops once the remaining distance, reduced by each step rather than
            // measured again, drops to 0.035 or less.
            float step = speed * Time.deltaTime;
            transform.position += dir * step;
            distance -= step;
            look = (Vector3)lookPosition - transform.position;
            LookAt(look);

            foreach (Animator animator in animators)
                animator.SetFloat("Speed", 1f);

            yield return null;
        }

        look = (Vector3)lookPosition - transform.position;
        LookAt(look);

        // Start animation
        if (useAnimation)
        {
            foreach (Animator animator in animators)
                animator.SetTrigger("Interact");
            cooldown = 0.75f;
        }

        // The interactable's own action coroutine runs only after the player has arrived and only
        // if still alive.
        if (!PlayerCombatant.Instance.dead)
            StartCoroutine(coroutine);
    }

    // Dodge coroutine
    IEnumerator Dodge(Vector2 direction)
    {
        // Without input the dodge goes along sprite.up, the opposite of the direction set by
        // angle.
        if (direction.magnitude < 0.01f)
            direction = sprite.up;

        // The direction is turned into the sprite's frame and negated to drive the DirX and DirY
        // parameters of the dodge animation.
        Vector2 worldDirection = -sprite.InverseTransformDirection(direction);
        foreach (Animator animator in animators)
        {
            animator.SetBool("Dodging", dodging);
            animator.SetFloat("DirX", worldDirection.x);
            animator.SetFloat("DirY", worldDirection.y);
        }

        float timeout = 0.25f;
        // With the defaults the speed is 1 / 0.25 = 4 units per second for 0.25 s, about
        // dodgeDistance in total.
        float step = dodgeDistance / timeout;

        dodging = true;

        AfterImageEffect.Current.ActivateEffect(sprite.GetChild(0), sprite.gameObject.GetComponentInChildren<SpriteRenderer>(), 0.3f);
        AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position, 1f, 0.75f, 0.1f, 0.1f);
        while (timeout > 0f)
        {
            timeout -= Time.deltaTime;
            yield return null;
            // Coroutines keep running on a disabled component, so the push is skipped while the
            // component is disabled.
            if (enabled)
                moving += direction * step;
        }

        foreach (Animator animator in animators)
        {
            animator.SetBool("Dodging", false);
            animator.SetFloat("DirX", worldDirection.x);
            animator.SetFloat("DirY", worldDirection.y);
        }

        dodging = false;
        // The next dodge must wait dodgeCooldown, which Update counts down.
        cooldownDodge = dodgeCooldown;
    }

    // Lock-on system to a closer demon or an enemy that is closer to the crosshair
    private void LockOnEnemy(Vector2 direction)
    {
        // Find new enemies
        lockableEnemies.Clear();
        lockableEnemies.AddRange(CombatantAI.UnitsActive);

        if (lockableEnemies == null || lockableEnemies.Count < 1)
            return;

        // Check change input
        if (InputManager.Instance.GetInputDown("CHANGE"))
            lockIndex++;

        // Clamp index
        if (lockIndex >= lockableEnemies.Count)
            lockIndex = 0;

        selectedEne = null; // Reset selected

        // Check distance
        // If player has a straight direction, search for enemies in front of player. Otherwise, search the closest one
        if (lockableEnemies.Count == 1 || direction.magnitude < 0.01f || !defending)
        {
            // Main system, need to find a enemy which has to be in line of sight and not be hidden by an Interior Cloud
            bool found = false;
            // init marks where the search started, so a full loop with no enemy in range and
            // visible ends with selectedEne null. With three enemies starting at 1, it checks 1, 2
            // and 0, then stops back at 1.
            int init = lockIndex;
            while (!found)
            {
                selectedEne = lockableEnemies[lockIndex];
                float distance = Vector2.Distance(selectedEne.transform.position.ToVector2(), transform.position.ToVector2());
                if (distance > lockableDistance || (InteriorVisibilityManager.Instance != null && !InteriorVisibilityManager.Instance.IsVisible(selectedEne.gameObject)))
                {
                    lockIndex++;
                    if (lockIndex >= lockableEnemies.Count)
                        lockIndex = 0;

                    // Prevent infinite loop
                    if (init == lockIndex)
                    {
                        found = true;
                        selectedEne = null;
                    } 
                }
                else
                    found = true;
            }
        }
        else
        {
            // Directional system
            List<CombatantAI> others = new List<CombatantAI>();
            List<int> indexes = new List<int>();

            direction = direction.normalized;
            int i = 0;
            foreach (CombatantAI ene in lockableEnemies)
            {
                // Create a dot relation between enemy direction and player axis
                Vector2 v = (ene.transform.position - transform.position).ToVector2();
                float m = v.magnitude;
                v /= m;
                // A dot product above 0.9 keeps enemies within about 25.8 degrees of the aim and
                // within lockableDistance.
                if (m <= lockableDistance && Vector2.Dot(v, direction) > 0.9f)
                {
                    indexes.Add(i);
                    others.Add(ene);
                }

                i++;
            }

            float dist = float.MaxValue;
            i = 0;
            foreach (CombatantAI other in others)
            {
                // Closer to the player
                float distance = (other.transform.position - transform.position).sqrMagnitude;
                if (distance < dist)
                {
                    // Is on Line of Sight from Interior Visibility
                    if (InteriorVisibilityManager.Instance == null || InteriorVisibilityManager.Instance.IsVisible(other.gameObject))
                    {
                        dist = distance;
                        selectedEne = other;
                        // The index follows the chosen enemy, so a later CHANGE cycles on from it.
                        lockIndex = indexes[i];
                    }
                }

                i++;
            }
        }

        EnemyMelee melee = selectedEne as EnemyMelee;
        // && binds tighter than ||, so the player turns to the target when not blocking, or when
        // blocking without aim, unless the target is a melee enemy that is dodging.
        if (direction.magnitude < 0.01f && defending || !defending)
            if (selectedEne != null)
                if (melee == null || !melee.IsDodging)
                {
                    Vector3 d = selectedEne.transform.position - transform.position;
                    angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + 90f;
                }
    }

    public void LookAt(Vector3 direction, bool instantly = true)
    {
        direction = direction.normalized;
        angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f;
        // With instantly false only angle changes, and Update's RotateTowards turns the sprite
        // gradually.
        if (instantly)
        {
            Quaternion to = Quaternion.Euler(0, 0, angle);
            sprite.rotation = to;
            shadow.rotation = to;
        }
    }

    /// <summary>
    /// Takes a raw z angle with no +90 offset. Awake uses it to restore the saved rotation.
    /// </summary>
    public void LookRotation(float zAngle)
    {
        angle = zAngle;
        Quaternion to = Quaternion.Euler(0, 0, zAngle);
        sprite.rotation = to;
        shadow.rotation = to;
    }

    public bool IsInCooldown() { return cooldown > 0f; }

    void OnDestroy()
    {
        // Awake only reads this value back when saved position and rotation are also present.
        DataManager.TemporalSave("Sheathe", sheathe);
    }
}
