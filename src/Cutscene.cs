/*
 * Walks the player through waypoints, one segment per PlayNext call, and turns or hides NPCs
 * during a scripted scene. Waypoints in playerPos are local to pivot and shifted by offset in
 * world space. The class is not a MonoBehaviour, so its walk coroutine runs on the player's
 * PlayerMovement, and ie keeps it so Skip can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Cutscene {
  public bool IsPlaying { get; private set; }
  public Transform pivot;
  public Vector2 offset;
  public List<Vector2> playerPos;
  public List<Transform> npcs;

  /// <summary>
  /// Index of the waypoint the next PlayNext walks to; only a walk that reaches its point advances
  /// it and nothing resets it, so PlayNext must be called at most once per playerPos entry.
  /// </summary>
  int step = 0;
  PlayerMovement pm;
  IEnumerator ie;

  public void PlayNext() {
    pm = PlayerMovement.Instance;
    ie = MoveTo();
    pm.StartCoroutine(ie);
  }

  /// <summary>
  /// Jumps to the final point facing along the last segment; a walk still running is stopped and
  /// ended as a finished walk ends.
  /// </summary>
  public void Skip() {
    pm = PlayerMovement.Instance;
    if(playerPos.Count > 0) {
      // With one waypoint, facing comes from the pivot origin plus offset; e.g. an unrotated,
      // unscaled pivot at (0,0), offset (1,0) and point (0,2) give previous (1,0), last (1,2),
      // facing (0,2).
      Vector2 previous = playerPos.Count < 2 ? SteeringBehaviours2D.ToVector2(pivot.position) + offset :
        SteeringBehaviours2D.ToVector2(pivot.TransformPoint(playerPos[playerPos.Count - 2])) + offset;
      Vector2 last = SteeringBehaviours2D.ToVector2(pivot.TransformPoint(playerPos[playerPos.Count - 1])) + offset;
      pm.transform.position = new Vector3(last.x, last.y, pm.transform.position.z);
      pm.LookAt(last - previous, true);
      pm.SnapToPixelPerfect();
    }
    if(IsPlaying) {
      pm.StopCoroutine(ie);
      foreach(Animator animator in pm.animators) { animator.SetFloat("Speed", 0); }
      pm.moving = Vector2.zero;
      IsPlaying = false;
      pm.GetComponent<Collider2D>().enabled = true;
    }
  }

  private IEnumerator MoveTo() {
    IsPlaying = true;
    Vector2 next = SteeringBehaviours2D.ToVector2(pivot.TransformPoint(playerPos[step])) + offset;
    Vector2 dir = (next - SteeringBehaviours2D.ToVector2(pm.transform.position)).normalized* pm.speed;
    // Facing stays fixed for the whole walk: along the segment from the previous waypoint, or, for
    // the first waypoint, toward the target from the player's start.
    Vector2 look = step > 0 ? next - (SteeringBehaviours2D.ToVector2(pivot.TransformPoint(playerPos[step - 1])) + offset) : dir;

    Collider2D col = pm.GetComponent<Collider2D>();
    // Collider off so the walk cannot be blocked; it is turned back on when the walk reaches its
    // point or is skipped.
    col.enabled = false;

    foreach(Animator animator in pm.animators) { animator.SetFloat("Speed", pm.speed); }
    while((next - SteeringBehaviours2D.ToVector2(pm.transform.position)).magnitude > 0.1f) {
      dir = (next - SteeringBehaviours2D.ToVector2(pm.transform.position)).normalized * pm.speed;
      pm.transform.position += new Vector3(dir.x* Time.deltaTime, dir.y* Time.deltaTime, 0);
      pm.LookAt(look, true);

      pm.SnapToPixelPerfect();
      pm.moving = dir;
      yield return null;
    }
    foreach(Animator animator in pm.animators) { animator.SetFloat("Speed", 0); }
    pm.moving = Vector2.zero;

    step++;
    IsPlaying = false;
    col.enabled = true;
  }

  /// <summary>
  /// A negative index means the player. Turns the looker's up axis away from the target over 0.25 s
  /// of unscaled time, so it still runs while time is paused.
  /// </summary>
  public IEnumerator Look(int looker, int looked) {
    Transform lker = looker < 0 ? PlayerMovement.Instance.transform : npcs[looker];
    Transform lked = looked < 0 ? PlayerMovement.Instance.transform : npcs[looked];

    //Rotate
    float t = 0.25f;
    Vector3 start = lker.up;
    Vector3 final = -(lked.position - lker.position).normalized;
    while(t > 0) {
      lker.up = Vector3.Lerp(final, start, t / 0.25f);
      t -= Time.unscaledDeltaTime;
      yield return null;
    }
  }

  public void ToggleHide(int index, bool hide) {
    if(npcs.Count > index) {
      npcs[index].gameObject.SetActive(!hide);
    }
  }
}
