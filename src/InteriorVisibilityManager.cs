/*
 * Each frame decides, for every active CombatantAI, whether it can see the player past colliders
 * on the DynamicShadows layer, and fades the enemy's sprites in or out to match. Update first
 * applies the fades queued by the previous frame, then rebuilds visibleEnemies and refills the
 * queues, so a change in visibility shows one frame later. IsVisible answers from the set built by
 * the latest Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteriorVisibilityManager : MonoBehaviour {
    public static InteriorVisibilityManager Instance { get; private set; }

    private static string[] masks = new string[] { "DynamicShadows"};

    int mask;

    private readonly HashSet<GameObject> visibleEnemies = new HashSet<GameObject>();

    private readonly List<SpriteRenderer> toHidden = new List<SpriteRenderer>();
    private readonly List<SpriteRenderer> toVisible = new List<SpriteRenderer>();

    private void Awake()
    {
        Instance = this;
        mask = LayerMask.GetMask(masks);
    }

    public bool IsVisible(GameObject enemy)
    {
        return visibleEnemies.Contains(enemy);
    }

	void Fade()
    {
        // Alpha changes by 2 per second going out and by 4 per second coming in. At 60 fps a
        // sprite takes about 0.5 s to vanish and 0.25 s to return.
        float fadeOutStep = Time.deltaTime * 2f;
        float fadeInStep = fadeOutStep * 2;

        for (int i = 0; i < toHidden.Count; i++)
        {
            var sr = toHidden[i];
            var col = sr.color;
            col.a = Mathf.Clamp01(sr.color.a - fadeOutStep);
            sr.color = col;
        }

        for (int i = 0; i < toVisible.Count; i++)
        {
            var sr = toVisible[i];
            var col = sr.color;
            col.a = Mathf.Clamp01(sr.color.a + fadeInStep);
            sr.color = col;
        }
        
        toVisible.Clear();
        toHidden.Clear();
    }

    private void Update()
    {
        Fade();

        // The set is cleared before the null check, so with no unit list IsVisible is false for
        // every enemy.
        visibleEnemies.Clear();

        if (CombatantAI.UnitsActive == null)
            return;

		foreach (CombatantAI item in CombatantAI.UnitsActive)
        {
            RaycastHit2D hit;
            Vector2 origin = item.transform.position;
            Vector2 dir = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position) - origin;
            float dis = dir.magnitude;
            dir.Normalize();
            // The ray runs from the enemy towards the player and stops at the player's distance.
            hit = Physics2D.Raycast(origin, dir, dis, mask);

            bool isVisible = false;
            if (hit.collider == null)
            {
                isVisible = true;
            }
            else
            {
                // If the centre ray is blocked, two more rays start 0.2 units to either side of
                // the enemy, so an enemy only partly behind an edge still counts as visible. It is
                // hidden only when all three rays are blocked.
                origin = SteeringBehaviours2D.ToVector2(item.transform.position) - SteeringBehaviours2D.GetPerpendicular(dir) * 0.2f;
                Vector2 sideDir = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position) - origin;
                hit = Physics2D.Raycast(origin, sideDir, dis, mask);
                if (hit.collider == null)
                {
                    isVisible = true;
                }
                else
                {
                    origin = SteeringBehaviours2D.ToVector2(item.transform.position) + SteeringBehaviours2D.GetPerpendicular(dir) * 0.2f;
                    sideDir = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position) - origin;
                    hit = Physics2D.Raycast(origin, sideDir, dis, mask);
                    if (hit.collider == null)
                    {
                        isVisible = true;
                    }
                    else
                    {
                        isVisible = false;
                    }
                }
            }

            if (isVisible)
                visibleEnemies.Add(item.gameObject);

			foreach (SpriteRenderer sr in item.gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                if (sr.gameObject.layer == 12)
                    continue; // ignore shadows and decals

                if (isVisible)
                {
                    toVisible.Add(sr);
                }
                else
                {
                    toHidden.Add(sr);
                }
            }
        }
	}
}
