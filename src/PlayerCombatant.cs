/*
 * Turns the player's combat input into attacks, bow shots and item use, and tracks energy, health,
 * bleed, katana durability and arrows. Each Update recovers energy after a pause, then either
 * handles bow aiming or runs a gesture state machine (None, Go, End) that matches the swept input
 * direction against each pattern's start, go and end directions and queues finished gestures in
 * nextAttacks. A queued attack runs on a later frame when PlayerMovement reports the player free.
 * Damage chooses between a hit and a guarded block. Stats pass through DataManager's temporal
 * store as StatsData across room changes, loaded in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCombatant : Combatant {
  [System.Serializable]
  public class AttackPattern {
    public string trigger;
    public float damageMultiplier;
    public float energyCost;
    public float cooldown;
    public float minimumPrecision;
    public Vector3 displacement;
    public Vector2 start; public Vector2 go; public Vector2 end;
    public bool noBuffer;
    public bool charge;
    public bool isUnblockable;
    public bool breakGuard;
    public string finishTrigger;
    public bool executeOnSheathe;
  }

  public bool attackingDebug;
  public Animator[] visualAnimators;
  public float bowCooldown = 1f;
  public float energyRecovery = 0.5f;
  public int maxArrows = 15;
  public int maxObjects = 4;
  public float katanaCost = 1f;

  //Stats
  float energy = 100; float maxEnergy = 100;
  float katanaDur = 100; float maxKatanaDur = 100;
  /// <summary>
  /// Seconds left before energy recovery resumes.
  /// </summary>
  float energyCooldown;
  /// <summary>
  /// Remaining boost seconds and boost fraction; saved in StatsData so a room change resumes the
  /// boost.
  /// </summary>
  float lastBoostTime, lastBoostPercentage;

  int arrows = 0;
  float bleed = 0; float maxBleed = 50;

  public PlayerInventory inventory;

  //Graphics
  public GameObject arrow;
  public Vector3 arrowOffset;
  public Vector3 arrowSparkleOffset;

  public List<AttackPattern> attackPatterns;
  List<AttackPattern> possibleAttacks;
  /// <summary>
  /// True while an AttackCooldown runs; blocks queued attacks and the bow.
  /// </summary>
  bool isAttacking = false;
  public static PlayerCombatant Instance {get; private set;}

  Animator anim;
  Transform tr;

  public ControlReadingStates cReadState;
  /// <summary>
  /// Seconds the bow has been held back; bowForce moves from 0 to 1 after 0.5 s and to 2 after 1.5
  /// s.
  /// </summary>
  float bowAiming;
  int bowForce;
  /// <summary>
  /// Seconds spent charging; above 1 it doubles GetChargeMultiplier. Cleared when an AttackCooldown
  /// ends and by SetIdle.
  /// </summary>
  float chargeAttack;
  bool chargeSparkle;
  /// <summary>
  /// First-in, first-out queue of completed gestures; at most one is taken per Update.
  /// </summary>
  List<AttackPattern> nextAttacks;
  /// <summary>
  /// Last frame's input; IsSimilarDirection sweeps from it to the current input.
  /// </summary>
  Vector2 lastJoyDir;
  float goTime;
  float lastObjectChange;
  float lastObjectUse;
  /// <summary>
  /// Non-null while a boost runs, which also makes EnergyBoost ignore further calls.
  /// </summary>
  IEnumerator energyBoostIEnum;

  public int Arrows {
    get { return arrows; }
    set { arrows = Mathf.Clamp(value, 0, maxArrows); }
  }

  public float Energy {
    get { return energy; }
    set {
      // Any decrease pauses recovery for 1 s, or 2 s if energy drops below 0.01; increases leave
      // the pause alone, so recovery cannot extend it.
      if(value < energy) {
        energyCooldown = 1;
        if(value < 0.01f) { energyCooldown++; }
      }
      energy = Mathf.Clamp(value, 0, maxEnergy);
    }
  }

  public float KatanaDurability {
    get { return katanaDur; }
    set { katanaDur = Mathf.Clamp(value, 0, maxKatanaDur); }
  }

  public override float Health {
    get { return health; }
    set {
      // Bleed lowers the reachable maximum: with maxHealth 100 and Bleed 20, health cannot exceed
      // 80. Every assignment resets the ambience, to the heartbeat loop only while alive and below
      // 20 percent.
      health = Mathf.Clamp(value, 0, maxHealth - Bleed);
      //HEARTBEATS
      if(health > 0 && health < maxHealth* 0.2f) {
        AudioManager.Instance.PlayAmbience("HeartbeatLOOP90bpm");
      }
      else {
        AudioManager.Instance.PlayAmbience("");
      }
    }
  }

  public float Bleed {
    get { return bleed; }
    set { bleed = Mathf.Clamp(value, 0, maxBleed); }
  }
  //--------------------------------------------------------------------------------------------------//
  private void Awake() {
    base.Awake();
    // The death effect is spawned on this ancestor, so the object needs at least three ancestors.
    parentTransform = transform.parent.parent.parent;
    Instance = this;

    anim = GetComponent<Animator>();
    tr = transform;

    nextAttacks = new List<AttackPattern>();
    possibleAttacks = new List<AttackPattern>();
    // A minimumPrecision of 0.9 then means within about 25.8 degrees of the direction.
    for(int i = 0; i < attackPatterns.Count; i++) {
      attackPatterns[i].start = attackPatterns[i].start.normalized;
      attackPatterns[i].go = attackPatterns[i].go.normalized;
      attackPatterns[i].end = attackPatterns[i].end.normalized;
    }

    // Created empty before loading so restored items are added to a fresh inventory.
    inventory = new PlayerInventory();
    TemporalLoadStats();
  }

  private void Update() {
    if(dead) { return; }

    if(energyCooldown > 0) { energyCooldown -= Time.deltaTime; }
    else {
      // With maxEnergy 100 and energyRecovery 0.5, recovery is 50 per second, or 15 while
      // defending.
      float rec = PlayerMovement.Instance.defending ? maxEnergy * energyRecovery * 0.3f : maxEnergy * energyRecovery;
      Energy += rec * Time.deltaTime; }

    //Mouse or Joystick of attacks
    Vector2 joyDir = Vector2.zero;
    joyDir += Vector2.right * Input.GetAxis("CombatX");
    joyDir += Vector2.up * Input.GetAxis("CombatY");
    bool clicked;

    //If clicked, direction from the screen center to the mouse
    if(clicked = Input.GetMouseButton(0)) {
      Vector2 mousePosChunks = new Vector2(Input.mousePosition.x/Screen.width, Input.mousePosition.y/Screen.height);
      mousePosChunks.x = mousePosChunks.x* 1920- 1920/2;
      mousePosChunks.y = mousePosChunks.y* 1080- 1080/2;
      joyDir = mousePosChunks.normalized;
    }
    if(InputManager.Instance.playerViewAttacks) {
      // Inverts the input and expresses it in the player's local frame, so gestures are read
      // relative to facing.
      joyDir = transform.InverseTransformDirection(-joyDir.x, -joyDir.y, 0);
    }
    Vector2 joyDirNorm = joyDir.normalized;

    //Bow
    if(PlayerMovement.Instance.bow && !isAttacking && !PlayerMovement.Instance.dodging) {
      //If not attacking, there is no direction and pulled back, aim
      if(Arrows > 0 && Vector2.Dot(joyDirNorm, -Vector2.up) > 0.9f) {
        UpdateVisualAnimators("BowAim", true);
        bowAiming += Time.deltaTime;
        if(bowForce == 0 && bowAiming > 0.5f) { bowForce = 1; }
        else if(bowForce == 1 && bowAiming > 1.5f) { 
          bowForce = 2;
          //SPECIAL VFX
          ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparkle, tr, tr.TransformDirection(arrowSparkleOffset));
        }
      }
      //If not bow and already aiming, release shot
      else if(bowAiming > 0.5f) {
        // Fires on release or on moving off the aim direction, only after at least 0.5 s of
        // aiming.
        if(joyDir == Vector2.zero || Vector2.Dot(joyDirNorm, -Vector2.up) < 0.9f) {
          UpdateVisualAnimators("BowShoot");
          StartCoroutine(AttackCooldown(bowCooldown));

          // Integer Random.Range excludes its maximum, so the spread is -2, -1, 0 or 1 degrees.
          GameObject a = Instantiate(arrow, tr.position + tr.TransformDirection(arrowOffset), tr.rotation* Quaternion.Euler(0, 0, UnityEngine.Random.Range(-2, 2)));
          Arrow ar = a.GetComponent<Arrow>();
          ar.archer = this;
          // Only full force empowers the arrow: the damage multiplier doubles and speed rises by
          // 1.
          if (bowForce > 1) {
            ar.empowered = true;
            ar.damageMultiplier *= bowForce;
            ar.speed += bowForce - 1;
          }
          //SOUND
          AudioManager.Instance.PlayRandomizedSound("BowShot", transform.position, 1.2f, 0.9f, 0.1f, 0.1f);
          
          bowAiming = 0;
          Arrows--;
          bowForce = 0;
        }
      }
      else {
        UpdateVisualAnimators("BowAim", false);
        bowForce = 0;
        bowAiming = 0;
      }
    }
    else {
      bowAiming = 0;
      //IF NOT AIMING, NORMAL ATTACK MODE
      AttackPatternUpdate(joyDir, joyDirNorm, clicked);
    }
    // Stored after both branches so the next sweep starts from this frame's input.
    lastJoyDir = joyDir;

    Vector2 objInp = new Vector2(InputManager.Instance.GetAxis("OBJ_R"), InputManager.Instance.GetAxis("OBJ_U"));
    // Each axis rounds to -1, 0 or 1; selection changes at most every 0.2 s.
    if(objInp.sqrMagnitude > 0.01f && Time.time - lastObjectChange > 0.2f) {
      Instance.inventory.ChangeSelection(Mathf.RoundToInt(objInp.x), Mathf.RoundToInt(objInp.y));
      lastObjectChange = Time.time;
    }
    // Use fires at most every 0.5 s and not within 0.2 s of a selection change.
    if(InputManager.Instance.GetInput("USE") && Instance.inventory.selected != null
      && Time.time - lastObjectUse > 0.5f && Time.time - lastObjectChange > 0.2f) {
      Instance.inventory.selected.Use();
      lastObjectUse = Time.time;
    }
  }

  private void AttackPatternUpdate(Vector2 joyDir, Vector2 joyDirNorm, bool clicked) {
    Vector2 avgJoyDir = (joyDirNorm + lastJoyDir).normalized;

    // A queued attack is removed even if it is unaffordable or blocked by sheathing. Only half its
    // cost is required: cost 40 with energy 25 still runs, and energy clamps to 0. Returning skips
    // reading new input that frame.
    if(nextAttacks.Count > 0 && !isAttacking && !PlayerMovement.Instance.dodging && !PlayerMovement.Instance.defending && !PlayerMovement.Instance.IsInCooldown()) {
      AttackPattern ap = nextAttacks[0];
      if(ap.energyCost * 0.5f <= Energy) {
        if(ap.executeOnSheathe || !PlayerMovement.Instance.sheathe) {
          ExecuteAttack(ap);
        }
      }
      nextAttacks.RemoveAt(0);
      return;
    }

    if(PlayerMovement.Instance.defending) { return; }

    bool simplified = InputManager.Instance.simplifiedAttacks;

    switch(cReadState) {
      case ControlReadingStates.None: {
        // Every affordable pattern whose start matches becomes a candidate; simplified mode
        // loosens precision by 10 percent unless noBuffer, e.g. 0.9 becomes 0.81.
        if((joyDir != Vector2.zero && joyDir.magnitude > 0.5f) || clicked) {
          possibleAttacks.Clear();
          for(int i = 0; i < attackPatterns.Count; i++) {
            AttackPattern ap = attackPatterns[i];

            if(ap.energyCost * 0.5f <= Energy) {
              if(ap.executeOnSheathe || !PlayerMovement.Instance.sheathe) {
                if(IsSimilarDirection(joyDir, ap.start, simplified && !ap.noBuffer ? ap.minimumPrecision * 0.90f : ap.minimumPrecision)) {
                  possibleAttacks.Add(ap);
                  cReadState = ControlReadingStates.Go;
                }
              }
            }
          }
        }
        break;
      }
      case ControlReadingStates.Go: {
        // The go direction must come within 0.2 s of goTime, otherwise the gesture is dropped. In
        // simplified mode any input while free picks the first candidate without checking go;
        // noBuffer and charge patterns are picked only if an attack could start now.
        if(goTime < 0.2f) {
          if(joyDir != Vector2.zero || clicked) {
            if(possibleAttacks.Count > 0) {
              for(int i = 0; i < possibleAttacks.Count; i++) {
                AttackPattern ap = possibleAttacks[i];

                bool canStart = !isAttacking && !PlayerMovement.Instance.dodging && !PlayerMovement.Instance.IsInCooldown();
                bool previosInp = simplified && canStart;
                if(previosInp || (!simplified && IsSimilarDirection(joyDir, ap.go, ap.minimumPrecision))) {
                  if((!ap.noBuffer && !ap.charge) || canStart) {
                    possibleAttacks.Clear();
                    possibleAttacks.Add(ap);
                    cReadState = ControlReadingStates.End;
                    // A charge pattern plays its trigger on entering End; finishTrigger plays when
                    // it executes.
                    if(ap.charge) { UpdateAnimators(ap.trigger); }
                    goTime = 0;
                    break;
                  }
                }
              }
              goTime += Time.deltaTime;
            }
            else { cReadState = ControlReadingStates.None; goTime = 0; }
          }
          else { cReadState = ControlReadingStates.None; goTime = 0; }
        }
        else { cReadState = ControlReadingStates.None; goTime = 0; }
        break;
      }
      case ControlReadingStates.End: {
        AttackPattern ap = possibleAttacks[0];
        if(joyDir != Vector2.zero || clicked || ap.charge) {
          // A matched end queues the attack. A charge pattern stays in End without input, and
          // while unmatched and free it cancels defending and accumulates charge, sparkling once
          // after 1 s.
          if((simplified && !ap.charge) || IsSimilarDirection(joyDir, ap.end, ap.minimumPrecision)) {
            nextAttacks.Add(ap);
            cReadState = ControlReadingStates.None;
          }
          else if(ap.charge) {
            if(!isAttacking && !PlayerMovement.Instance.dodging && !PlayerMovement.Instance.IsInCooldown()) {
              PlayerMovement.Instance.defending = false;
              chargeAttack += Time.deltaTime;

              if(!chargeSparkle && chargeAttack > 1) {
                ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparkle, tr, tr.up * 0.5f);
                chargeSparkle = true;
              }
            }
          }
        }
        else { cReadState = ControlReadingStates.None; }
        break;
      }
    }
  }

  /// <summary>
  /// Steps from lastJoyDir toward joyDir in 0.05 increments and tests each normalized point, so a
  /// flick past the target between frames still counts: from (1,0) to (0,1), the point (0.5,0.5)
  /// normalizes to (0.707,0.707). With unchanged input only lastJoyDir is tested.
  /// </summary>
  private bool IsSimilarDirection(Vector2 joyDir, Vector2 target, float minDot, float step = 0.05f) {
    Vector2 diff = joyDir - lastJoyDir;
    float dist = diff.magnitude;
    Vector2 step2 = diff / dist * step;
    float actD = 0;
    Vector2 actDir = lastJoyDir;
    do {
      if(Vector2.Dot(actDir.normalized, target) >= minDot) {
        return true;
      }
      actDir += step2;
      actD += step;
    } while(actD < dist - 0.01f);
    return false;
  }

  public void ExecuteAttack(AttackPattern ap) {
    string trigger = ap.charge ? ap.finishTrigger : ap.trigger;
    // Sheathed attacks add 0.25 s to draw the blade before the swing.
    if(PlayerMovement.Instance.sheathe) {
      StartCoroutine(FromSheatheAttack(trigger, 0.25f, ap.displacement));
      StartCoroutine(AttackCooldown(ap.cooldown + 0.25f));
    }
    else { 
      UpdateAnimators(trigger);
      AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position); 
      Displace(this, transform.TransformDirection(ap.displacement), 0.2f, 0.5f);
      StartCoroutine(AttackCooldown(ap.cooldown)); 
    }
    // The full cost is deducted here, though starting needs only half.
    Energy -= ap.energyCost;
    // The after-image appears only if the charge lasted past 1 s.
    if (chargeSparkle)
      AfterImageEffect.Current.ActivateEffect(PlayerMovement.Instance.sprite.GetChild(0), PlayerMovement.Instance.sprite.gameObject.GetComponentInChildren<SpriteRenderer>(), 0.3f);
    chargeSparkle = false;
  }

  /// <summary>
  /// Clears charge, aiming and gesture state, and resets every pattern trigger so pending triggers
  /// do not fire later; nextAttacks is left as is.
  /// </summary>
  public void SetIdle() {
    chargeAttack = 0;
    chargeSparkle = false;
    bowAiming = 0;
    cReadState = ControlReadingStates.None;

    foreach(AttackPattern ap in attackPatterns) {
      anim.ResetTrigger(ap.trigger);
      if (!string.IsNullOrEmpty(ap.finishTrigger)) {
        anim.ResetTrigger(ap.finishTrigger);
      }
    }
  }

  public int GetChargeMultiplier() {
    return chargeAttack > 1 ? 2 : 1;
  }

  /// <summary>
  /// Returns the pattern whose trigger equals the current stance name, or null.
  /// </summary>
  public AttackPattern GetCurrentAttack() {
    string last = GetCurrentStance();
    foreach(AttackPattern ap in attackPatterns) {
      if(ap.trigger.Equals(last)) { return ap; }
    }
    return null;
  }

  public float GetBleedPercentage() {
    // Relative to maxHealth, so it shows how much of the health bar bleed has closed off.
    return Bleed / maxHealth;
  }

  public bool IsEnergyBoosted() {
    return energyBoostIEnum != null;
  }

  public void EnergyBoost(float percentage, float time) {
    if(energyBoostIEnum == null) {
      StartCoroutine(energyBoostIEnum = StartEnergyBoost(percentage, time));
    }
  }

  IEnumerator StartEnergyBoost(float percentage, float time) {
    lastBoostTime = time;
    lastBoostPercentage = percentage;
    float orgEnergy = maxEnergy;
    // Raises only the cap; current energy is not refilled. lastBoostTime counts down so a room
    // change can resume what remains. The cap is raised at once, so the first Update after a room
    // change does not clamp the loaded energy to the unboosted cap.
    maxEnergy += maxEnergy * percentage;
    yield return null;
    while(lastBoostTime > 0) {
      lastBoostTime -= Time.deltaTime;
      yield return null;
    }
    // Energy above the restored cap stays until the next Energy assignment clamps it.
    maxEnergy = orgEnergy;
    energyBoostIEnum = null;
  }

  /// <summary>
  /// Overlapping cooldowns share one flag, so the first to finish clears isAttacking.
  /// </summary>
  IEnumerator AttackCooldown(float cooldown) {
    isAttacking = true;
    while(cooldown > 0) {
      yield return null;
      cooldown -= Time.deltaTime;
    }
    chargeAttack = 0;
    isAttacking = false;
  }

  /// <summary>
  /// Visual animators trigger at once and the blade counts as drawn; after the delay the body
  /// animator triggers with the lunge and sound.
  /// </summary>
  IEnumerator FromSheatheAttack(string trigger, float cooldown, Vector3 displacement) {
    foreach(Animator anim in visualAnimators) {
      anim.SetTrigger(trigger);
    }
    PlayerMovement.Instance.sheathe = false;
    while(cooldown > 0) {
      yield return null;
      cooldown -= Time.deltaTime;
    }
    foreach(Animator anim in visualAnimators) {
      anim.SetBool("Sheathe", false);
    }
    Displace(this, transform.TransformDirection(displacement), 0.2f, 0.5f);
    AudioManager.Instance.PlayRandomizedSound("SwingSmooth", transform.position);
    anim.SetTrigger(trigger);
  }

  private void UpdateAnimators(string trigger) {
    anim.SetTrigger(trigger);
    foreach(Animator animator in visualAnimators) {
      animator.SetTrigger(trigger);
    }
  }

  private void UpdateVisualAnimators(string trigger) {
    foreach(Animator animator in visualAnimators) {
      animator.SetTrigger(trigger);
    }
  }

  private void UpdateVisualAnimators(string name, bool value) {
    foreach(Animator animator in visualAnimators) {
      animator.SetBool(name, value);
    }
  }

  public override void Damage(float damage, Combatant aggressor, CollisionInfo ci) {
    // Dodging ignores damage entirely.
    if(PlayerMovement.Instance.dodging) { return; }

    // The guard holds only if the aggressor is within about 75.5 degrees of the player's facing,
    // minus up, and the attack is blockable.
    if(ci.enemyAttack.isUnblockable || !PlayerMovement.Instance.defending ||
      Vector2.Dot((aggressor.transform.position - tr.position).normalized, -tr.up) < 0.25f) {
      if(damage > 0) {
        Health -= damage;
        // A quarter of damage becomes bleed, e.g. 20 damage adds 5, up to maxBleed.
        Bleed += damage*0.25f;

        ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Blood, tr, -Vector3.forward * 0.01f, Quaternion.LookRotation(Vector3.forward, transform.position - aggressor.transform.position), true);
        AudioManager.Instance.PlayRandomizedSound("SwordCut", transform.position);

        if(Health <= 0) {
          OnDeath(aggressor.GetCurrentStance());
        }
      }
      else if(this.IsAttacking() && aggressor.IsAttacking()) {
        ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparks, tr, -tr.up * 0.5f - Vector3.forward * 0.01f);
        AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position);
      }
    }
    else {
      // A block costs half the damage in energy, or 125 percent against guard breakers, and wears
      // the katana by katanaCost.
      Energy -= damage * (ci.enemyAttack.breakGuard ? 1.25f : 0.5f);
      KatanaDurability -= katanaCost;
      ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Sparks, tr, -tr.up * 0.1f - Vector3.forward * 0.01f);
      AudioManager.Instance.PlayRandomizedSound("SwordClash", transform.position);

      if(ci.enemyAttack.breakGuard) {
        // Overrides the setter's 1 to 2 s pause.
        energyCooldown = 2;
      }

      if(Energy < 0.1f) {
        Energy = 0;
        UpdateVisualAnimators("DefenseBreak");
        Knockback(this, aggressor, 0.5f);
        PlayerMovement.Instance.LookAt(aggressor.transform.position - transform.position, true);
        PlayerMovement.Instance.defending = false;
      }
      else { PlayerMovement.Instance.defenseImpact = true; }

    }
  }

  public override void Knockback(Combatant knockedBack, Combatant knocker, float intensity) {
    //No knocked back if dodging
    if(!PlayerMovement.Instance.dodging) {
      base.Knockback(knockedBack, knocker, intensity);
    }
  }

  /// <summary>
  /// Freezes the player, disables every collider on this object, its children and parents, stops
  /// coroutines on both components and moves the player to DEATH_Z before choosing a death
  /// animation from the killing attack's name.
  /// </summary>
  public override void OnDeath(string lastAttack) {
    PlayerMovement.Instance.SetIdle();
    SetIdle();

    Collider2D[] cols1 = GetComponentsInChildren<Collider2D>();
    for(int i = 0; i < cols1.Length; i++) { cols1[i].enabled = false; }
    Collider2D[] cols2 = GetComponentsInParent<Collider2D>();
    for(int i = 0; i < cols2.Length; i++) { cols2[i].enabled = false; }

    PlayerMovement.Instance.StopAllCoroutines();
    StopAllCoroutines();
    dead = true;

    int deadIndex = -1;
    ParticleEffectManager.Instance.CreateEffect(ParticleEffectManager.EffectType.Death, parentTransform, Vector3.forward * -0.1f);
    var pos = PlayerMovement.Instance.transform.position;
    pos.z = DEATH_Z;
    PlayerMovement.Instance.transform.position = pos;

    if(PlayerMovement.Instance.bow) {
      if(lastAttack.Contains("Slash")) {
        // Integer Random.Range excludes the maximum: with the bow, vertical slashes pick 11 to 12,
        // other slashes 4 to 8, idle 0 to 3, the rest 9 to 10.
        if(lastAttack.Contains("Vertical")) { deadIndex = UnityEngine.Random.Range(11, 13); }
        else { deadIndex = UnityEngine.Random.Range(4, 9); }
      }
      else if(lastAttack.Contains("Idle")) { deadIndex = UnityEngine.Random.Range(0, 4); }
      else { deadIndex = UnityEngine.Random.Range(9, 11); }
    }
    else {
      // Without the bow, vertical slashes use 4, other slashes 5 to 14, idle 0 to 3, the rest 15
      // to 18.
      if(lastAttack.Contains("Slash")) {
        if(lastAttack.Contains("Vertical")) { deadIndex = 4; }
        else { deadIndex = UnityEngine.Random.Range(5, 15); }
      }
      else if(lastAttack.Contains("Idle")) { deadIndex = UnityEngine.Random.Range(0, 4); }
      else { deadIndex = UnityEngine.Random.Range(15, 19); }
    }

    foreach(Animator animator in visualAnimators) {
      animator.SetTrigger("Dead");
      animator.SetInteger("DeadIndex", deadIndex);
    }
    PlayerMovement.Instance.shadow.gameObject.SetActive(false);
  }

  public bool IsPreparingAttack() {
    return cReadState != ControlReadingStates.None;
  }

  public bool IsChargingAttack() {
    return chargeAttack > 0;
  }

  public override bool IsAttacking() {
    return attackingDebug || isAttacking;
  }

  public bool IsKnockedBack() {
    return knockback;
  }

  public float GetEnergyPercentage() {
    return Energy / maxEnergy;
  }

  public float GetKatanaPercentage() {
    return KatanaDurability / maxKatanaDur;
  }

  //Recover stats on room changes
  public class StatsData {
    public float health, energy, bleed, katanaDurability;
    public float boostTime, boostPercentage;
    public int arrows;
    public Vector2Int selectedItem;
    public Item[] items;
  }

  public StatsData GetStatsData() {
    StatsData data = new StatsData();
    data.health = Health;
    data.energy = Energy;
    data.bleed = Bleed;
    data.katanaDurability = KatanaDurability;
    data.arrows = Arrows;
    data.boostPercentage = lastBoostPercentage;
    data.boostTime = lastBoostTime;

    data.selectedItem = inventory.GetSelectedIndex();
    // Items are cloned so the snapshot shares no objects with the live inventory.
    data.items = new Item[inventory.items.Count];
    for(int i = 0; i < data.items.Length; i++) {
      data.items[i] = inventory.items[i].Clone();
    }

    return data;
  }

  public void TemporalSaveStats() {
    DataManager.TemporalSave("PlayerStats", GetStatsData());
  }

  /// <summary>
  /// Writes backing fields directly, skipping the setters' clamps, ambience and recovery pause. A
  /// boost resumes only if more than 0.1 s remained.
  /// </summary>
  public void TemporalLoadStats() {
    object data;
    if(DataManager.TemporalLoad("PlayerStats", out data)) {
      StatsData sd = data as StatsData;
      health = sd.health;
      energy = sd.energy;
      bleed = sd.bleed;
      katanaDur = sd.katanaDurability;
      arrows = sd.arrows;

      foreach(Item i in sd.items) { inventory.AddItem(i.Clone()); }
      // A negative x means nothing was selected.
      if(sd.selectedItem.x >= 0) {
        inventory.Select((ItemType)sd.selectedItem.x, sd.selectedItem.y);
      }
      if(sd.boostTime > 0.1f) {
        EnergyBoost(sd.boostPercentage, sd.boostTime);
      }
    }
  }

  //--------------------------------------------------------------------------------------------------//
  public enum ControlReadingStates {
    None, Start, Go, End
  }
}
