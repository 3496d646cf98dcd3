/*
 * Holds the health, stance and hit logic shared by the player and enemies, and resolves sword
 * clashes between them. When the player's sword collider enters a combatant's trigger,
 * OnTriggerEnter2D works out which side is the player, drops repeats from the same combatant
 * within 0.15 seconds, finds the enemy's stance by its animator clip name, and picks the
 * CollisionInfo for the player's current stance or the stance's default. ExecuteHit then damages
 * and knocks back both sides unless an obstacle lies between them. Knockback and Displace push
 * through a per-frame coroutine that also keeps the knockback flag set through a stun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Combatant : MonoBehaviour
{
  /// <summary>
  /// Outcome of one clash between an enemy stance and a player stance: the two damage fields scale
  /// the other side's damage, and the knockback fields are push intensities.
  /// </summary>
  [System.Serializable]
  public class CollisionInfo
  {
    public string playerAttackName;
    [Range(0.0f, 2.0f)]
    public float playerDamageReceived;
    [Range(0.0f, 2.0f)]
    public float enemyDamageReceived;
    [Range(0.0f, 5.0f)]
    public float playerKnockback;
    [Range(0.0f, 5.0f)]
    public float enemyKnockback;
    /// <summary>
    /// Filled in on the shared instance just before ExecuteHit, so it reflects only the most recent
    /// clash.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public StanceInfo enemyAttack;
    [System.NonSerialized, HideInInspector]
    public PlayerCombatant.AttackPattern playerAttack;
  }

  [System.Serializable]
  public class StanceInfo
  {
    public string name;
    public bool isAnAttack;
    public bool isUnblockable;
    public bool breakGuard;
    public bool loops;
    public float windup;
    public float cooldown;
    public Vector3 displacement;
    public CollisionInfo defaultCollision;
    public CollisionInfo[] specificCollisions;

    /// <summary>
    /// Defaults make a plain slash: a clash with most player stances only pushes both sides by 0.3,
    /// while one against a player in Idle deals the enemy's full baseDamage to the player and
    /// pushes them by 0.5.
    /// </summary>
    public StanceInfo()
    {
      name = "Slash";
      isAnAttack = true;
      isUnblockable = false;
      loops = false;
      windup = 0;
      cooldown = 0.5f;
      displacement = new Vector3(0, -0.25f, 0);
      defaultCollision = new CollisionInfo();
      defaultCollision.enemyKnockback = 0.3f;
      defaultCollision.playerKnockback = 0.3f;
      specificCollisions = new CollisionInfo[1];
      specificCollisions[0] = new CollisionInfo();
      specificCollisions[0].playerAttackName = "Idle";
      specificCollisions[0].playerDamageReceived = 1;
      specificCollisions[0].playerKnockback = 0.5f;
    }
  }

  public static float DEATH_Z = -0.6f;
  /// <summary>
  /// Time of the last accepted hit from each other combatant, used to ignore repeats within 0.15
  /// seconds.
  /// </summary>
  public Dictionary<Combatant, float> lastCombatantsHit;
  public StanceInfo[] stances;
  public Transform parentTransform;

  [SerializeField]
  protected float maxHealth = 100.0f;
  protected float health = 100.0f;
  public float baseDamage = 30.0f;
  public Vector2 currentSpeed = Vector2.zero;
  public bool dead;
  /// <summary>
  /// Scales displacement speed per frame in ForceDisplacement.
  /// </summary>
  public static float SPEED_BASE = 59.998802f;
  protected Animator animator;
  /// <summary>
  /// Set throughout a displacement and its stun; cleared only by the newest one.
  /// </summary>
  protected bool knockback;
  /// <summary>
  /// Counts displacements started on this combatant, so each can tell whether it is still the
  /// latest.
  /// </summary>
  int displacements;

  public virtual float Health
  {
    get { return health; }
    set
    {
      // Only writes through this property are clamped to 0 to maxHealth; Damage and RangeDamage
      // subtract from the field directly.
      health = Mathf.Clamp(value, 0, maxHealth);
    }
  }

  public virtual void Awake()
  {
    health = maxHealth;
    lastCombatantsHit = new Dictionary<Combatant, float>();
    animator = GetComponent<Animator>();
    parentTransform = transform;
  }

  public virtual void Start() { }

  public string GetCurrentStance()
  {
    // The name of the first clip playing on layer 0 serves as the stance name, matched against
    // StanceInfo.name and compared with Idle.
    return animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
  }

  public float GetHealthPercentage()
  {
    // For example, 25 health out of 100 gives 0.25.
    return (Health / maxHealth);
  }

  public void ExecuteHit(CollisionInfo cinfo, Combatant enemy, PlayerCombatant player)
  {
    Transform playerTransform = player.transform;
    Vector3 dir = enemy.transform.position - playerTransform.position;
    // Casts from the player toward the enemy over their full distance; any collider hit cancels
    // the whole exchange, with no damage or knockback to either side.
    RaycastHit2D obstacle = SteeringBehaviours2D.IsObstacleInFront(playerTransform, dir, dir.magnitude, 0.01f);
    if (obstacle.collider == null)
    {
      // Example: baseDamage 30, damage multiplier 1 (used when no attack pattern is set), charge 1
      // and katana at 50% give 30 × 0.75 = 22.5, which an enemyDamageReceived of 2 turns into 45.
      float playerDamage = player.baseDamage * ((cinfo.playerAttack != null) ? cinfo.playerAttack.damageMultiplier : 1.0f) * player.GetChargeMultiplier() * (0.5f + player.GetKatanaPercentage() * 0.5f);
      enemy.Damage(cinfo.enemyDamageReceived * playerDamage, player, cinfo);
      // Both sides are hit in the same exchange; a zero multiplier still calls Damage, which plays
      // the cut sound.
      player.Damage(cinfo.playerDamageReceived * enemy.baseDamage, enemy, cinfo);
      Knockback(enemy, player, cinfo.enemyKnockback);
      Knockback(player, enemy, cinfo.playerKnockback);
    }
  }

  public virtual void Damage(float damage, Combatant aggressor, CollisionInfo ci)
  {
    health -= damage;
    AudioManager.Instance.PlayRandomizedSound("SwordCut", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
    if (health <= 0)
    {
      // The aggressor's current stance name is passed on for death handling.
      OnDeath(aggressor.GetCurrentStance());
    }
  }

  public virtual void RangeDamage(float damageMultiplier, Combatant aggressor)
  {
    health -= damageMultiplier * aggressor.baseDamage;
    AudioManager.Instance.PlayRandomizedSound("ArrowWound", transform.position, 1.0f, 1.0f, 0.2f, 0.2f);
    if (health <= 0)
    {
      OnDeath(aggressor.GetCurrentStance());
    }
  }

  public virtual void OnDeath(string lastAttack)
  {
    // Disabling every child collider keeps the dead combatant out of further trigger hits;
    // StopAllCoroutines ends coroutines running on this component, such as displacements started
    // on it.
    foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
    {
      c.enabled = false;
    }
    dead = true;
    StopAllCoroutines();
  }

  public virtual bool IsAttacking()
  {
    return GetCurrentStance() != "Idle";
  }

  public virtual void Knockback(Combatant knockedBack, Combatant knocker, float intensity)
  {
    Vector3 point = knockedBack.transform.position - knocker.transform.position;
    point.z = 0; // Assume everything is on the z = 0 plane
    point.Normalize();
    // The coroutine runs on the pushed combatant, so that combatant's StopAllCoroutines ends it.
    knockedBack.StartCoroutine(ForceDisplacement(knockedBack, point, intensity));
  }

  public void Displace(Combatant displaced, Vector3 displacement, float time = 0.2f, float stunTime = 0.5f)
  {
    // Only x and y move; the length becomes the intensity, so (0, -0.25) pushes 0.25 downward over
    // the given time.
    displacement.z = 0;
    displaced.StartCoroutine(ForceDisplacement(displaced, displacement.normalized, displacement.magnitude, time, stunTime));
  }

  IEnumerator ForceDisplacement(Combatant target, Vector3 direction, float intensity, float time = 0.15f, float stunTime = 0.5f)
  {
    // Pre-incrementing tags this push with a number no earlier push on the same target shares.
    int displacement = ++target.displacements;
    direction.z = 0; // Enforce it so no funny business is performed
    // Dividing by time keeps the total push independent of duration: intensity 0.3 over 0.15
    // seconds adds 2 per second, about 0.3 × SPEED_BASE of velocity in all.
    intensity /= time; // Just to be consistent with the time it is meant to move for       

    while (time > 0)
    {
      // enabled belongs to the Combatant that created this coroutine, which can differ from
      // target.
      if (enabled)
      {
        target.currentSpeed += SteeringBehaviours2D.ToVector2(direction) * intensity * SPEED_BASE * Time.deltaTime;
      }
      time -= Time.deltaTime;
      target.knockback = true;
      yield return null;
    }
    // The flag stays set for stunTime after the movement ends.
    yield return new WaitForSeconds(stunTime);
    // Only the latest push clears it, so an earlier one ending does not cut a later stun short.
    if (displacement == target.displacements) target.knockback = false;
    yield break;
  }

  /// <summary>
  /// Only a GameObject named Sword counts as a weapon, and a combatant's own sword is ignored;
  /// every melee hit flows from here into ExecuteHit.
  /// </summary>
  public void OnTriggerEnter2D(Collider2D otherCollider)
  {
    // Check if we've been hit by a knife or sword
    Combatant other = otherCollider.GetComponentInParent<Combatant>();
    // As I can confirm it's the player or the boss, we can confirm it by the name (though we should consider making it a subclass)
    if (otherCollider.gameObject.name == "Sword" && other != this) // Player's weapon
    {
      PlayerCombatant player;
      Combatant enemy;
      // Exact type comparison: only a PlayerCombatant itself counts as the player, and a clash
      // between two non-player combatants is ignored.
      if (GetType() == typeof(PlayerCombatant))
      {
        player = this as PlayerCombatant;
        enemy = other;
      }
      else if (other.GetType() == typeof(PlayerCombatant))
      {
        player = other as PlayerCombatant;
        enemy = this;
      }
      else
      {
        return;
      }

      // Example: hits at 1.00 and 1.10 seconds from the same combatant give one accepted hit; a
      // rejected hit does not move the timestamp, so one at 1.16 is accepted.
      if (lastCombatantsHit.ContainsKey(other))
      {
        if (Time.time - lastCombatantsHit[other] < 0.15f)
        {
          return;
        }
        lastCombatantsHit[other] = Time.time;
      }
      else
      {
        lastCombatantsHit.Add(other, Time.time);
      }

      PlayerCombatant.AttackPattern playerAttack = player.GetCurrentAttack();
      // Uses the first stance named like the enemy's current clip; if none matches, nothing
      // happens and the katana keeps its durability.
      foreach (StanceInfo si in enemy.stances)
      {
        if (si.name == enemy.GetCurrentStance())
        {
          bool found = false;
          foreach (CollisionInfo specificCollision in si.specificCollisions)
          {
            // The first specific entry matching the player's stance wins; otherwise the stance's
            // defaultCollision is used.
            if (specificCollision.playerAttackName == player.GetCurrentStance())
            {
              found = true;
              specificCollision.enemyAttack = si;
              specificCollision.playerAttack = playerAttack;
              ExecuteHit(specificCollision, enemy, player);
              break;
            }
          }
          if (!found)
          {
            CollisionInfo defaultCInfo = si.defaultCollision;
            defaultCInfo.enemyAttack = si;
            defaultCInfo.playerAttack = playerAttack;
            ExecuteHit(defaultCInfo, enemy, player);
          }
          // Durability drops once per accepted clash whenever the player is not Idle, whichever
          // CollisionInfo applied.
          if (player.GetCurrentStance() != "Idle")
          {
            player.KatanaDurability -= player.katanaCost;
          }
          break;
        }
      }
    }
  }
}
