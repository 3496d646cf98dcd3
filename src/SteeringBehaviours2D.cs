/*
 * Lists item colours; Total comes after the real colours, so its value equals their count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SteeringBehaviours2D
{
    /// <summary>
    /// Layer names that obstacle casts ignore; the methods below invert this mask so that every
    /// other layer can be hit.
    /// </summary>
    private static string[] masks = new string[] { "Enemies", "Player", "NPCs" };

    public static Vector2 ToVector2(this Vector3 vec)
    {
        return new Vector2(vec.x, vec.y);
    }

    public static Vector2 GetPerpendicular(this Vector2 vec)
    {
        // Rotates 90° counter-clockwise, e.g. (1, 0) becomes (0, 1).
        return new Vector2(-vec.y, vec.x);
    }

    /// <summary>
    /// Packs day, hour, minute and second into decimal digit pairs, e.g. day 15 at 13:45:30 gives
    /// 15134530. The largest value, 31235959, fits in an int.
    /// </summary>
    public static int GetTimeSeed()
    {
        DateTime time = DateTime.Now;
        return time.Second + (time.Minute * 100) + (time.Hour * 10000) + (time.Day * 1000000);
    }

    public static Vector2 GetSeekForce(
        Transform agent,
        Vector2 target,
        Vector2 velocity,
        float maxSpeed)
    {
        // Desired velocity points straight at the target at full speed; steering is the change
        // needed to get there from the current velocity.
        Vector2 desired = (target - agent.position.ToVector2()).normalized * maxSpeed;
        Vector2 steering = desired - velocity;
        return steering;
    }

    public static Vector2 GetWanderForce(Transform agent, Vector2 velocity, float maxSpeed, float timeMultiplier = 0.5f)
    {
        Vector2 wander = Vector2.zero;

        // Halving and rounding the seed keeps it the same for a run of calls, so an agent keeps
        // one heading across consecutive frames instead of jittering.
        float timeSeed = Mathf.Round(GetTimeSeed() * timeMultiplier);
        int agentID = Mathf.Abs(agent.GetInstanceID());
        System.Random random = new System.Random(Mathf.RoundToInt(agentID + timeSeed));
        // Both components fall in [-0.5, 0.5). Adding them to the current velocity bends the
        // heading only slightly when the agent is already moving fast.
        wander = new Vector2((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
        wander += velocity;
        wander = wander.normalized * maxSpeed;

        return wander;
    }

    public static Vector2 GetPursueForce(
        Transform agent,
        Vector2 target,
        Vector2 agentVelocity,
        Vector2 targetVelocity,
        float maxSpeed)
    {
        // Look-ahead grows with distance: at 8 units away with maxSpeed 4, the target is projected
        // by targetVelocity * 0.5.
        Vector2 predictedPosition =
            target + (targetVelocity * 0.25f * (agent.position.ToVector2() - target).magnitude / maxSpeed);
        Vector2 desired = (predictedPosition - agent.position.ToVector2()).normalized * maxSpeed;
        Vector2 steering = desired - agentVelocity;
        return steering;
    }

    public static Vector2 GetFleeForce(
        Transform agent,
        Vector2 target,
        Vector2 agentVelocity,
        Vector2 targetVelocity,
        float maxSpeed)
    {
        // Flee is pursue reversed. If the escape line is blocked within 1 unit, rotated
        // alternatives are tried.
        Vector2 steering = -GetPursueForce(agent, target, agentVelocity, targetVelocity, maxSpeed);
        RaycastHit2D obstacle = IsObstacleInFront(agent, steering, 1f);

        if (obstacle.collider) // si hi ha obstacle a davant
        {
            for (int i = 1; i <= 5; ++i)
            {
                // Angles come out as +30, -60, +90, -120 and +150 degrees, alternating sides and
                // widening each time. If all five are blocked, the original steering is kept.
                Vector2 newVelocityFlee = Quaternion.Euler(0f, 0f, ((i % 2 == 1) ? 60f : -60f) * i * 0.5f) * steering; // provem amb cada cop un angle diferent, una vegada a l'esquerra i una altra cap a la dreta
                obstacle = IsObstacleInFront(agent, newVelocityFlee, 1f);
                if (!obstacle.collider)
                {
                    steering = newVelocityFlee;
                    break;
                }
            }
        }

        return steering;
    }

    public static RaycastHit2D IsObstacleInFront(Transform agent, Vector2 direction, float sightDistance = 1f, float radius = 0.1f)
    {
        int mask = LayerMask.GetMask(masks);
        mask = ~mask;

        return IsObstacleInFront(agent, direction, mask, sightDistance, radius);
    }

    public static RaycastHit2D IsObstacleInFront(Transform agent, Vector2 direction, int mask, float sightDistance = 1f, float radius = 0.1f)
    {
        Vector2 directionNormalized = direction.normalized;

        // The cast starts half a radius ahead of the agent's centre, along the direction.
        Vector2 offset = new Vector2(agent.position.x, agent.position.y) + directionNormalized * radius * 0.5f;

        return Physics2D.CircleCast(offset, radius, directionNormalized, sightDistance, mask);
    }

    public static bool IsCornered(Transform agent, Vector2 direction, float sightDistance = 1f, float radius = 0.1f)
    {
        Vector2 directionNormalized = direction.normalized;
        // Left perpendicular (same as GetPerpendicular). pn is the right one. Unlike
        // IsObstacleInFront, these casts start at the agent's centre.
        Vector2 pp = new Vector2(-directionNormalized.y, directionNormalized.x);
        Vector2 pn = -pp;

        Vector2 offset = new Vector2(agent.position.x, agent.position.y);

        int mask = LayerMask.GetMask(masks);
        mask = ~mask;

        // Counts as cornered only when the front, left and right casts all hit something.
        return Physics2D.CircleCast(offset, radius, directionNormalized, sightDistance, mask).collider
            && Physics2D.CircleCast(offset, radius, pp, sightDistance, mask).collider
            && Physics2D.CircleCast(offset, radius, pn, sightDistance, mask).collider;
    }

    public static Vector2 GetObstacleAvoidanceForce(Transform agent, Vector2 direction, float sightDistance = 1f, float maxForce = 1.5f)
    {
        Vector2 directionNormalized = direction.normalized;

        Vector2 steering = Vector2.zero;

        Vector2 circlePosition = new Vector2(agent.position.x, agent.position.y);

        int mask = LayerMask.GetMask(masks);
        mask = ~mask;

        RaycastHit2D obstacle = Physics2D.CircleCast(
            circlePosition, 0.15f, directionNormalized, sightDistance, mask);
        // Closer hits weigh more: a hit at the start of the cast gives 1, a hit halfway gives
        // 0.25. This value is only used when something was hit.
        float mult = Mathf.Pow(1 - obstacle.fraction, 2);

        if (obstacle.collider != null) 
        {
            // Pushes away from the obstacle's bounds centre, towards the point sightDistance ahead
            // of the agent.
            steering += ((circlePosition +
                (directionNormalized * sightDistance) -
                obstacle.collider.bounds.center.ToVector2()).normalized * maxForce)
                * mult;
        }

        return steering;
    }

    public static Vector2 GetGroupSeparationForce(Transform agent, IEnumerator group,
                                                Vector2 velocity, float maxForce = 2f, float distance = 2f)
    {
        Vector2 steering = Vector2.zero;
        float distanceSqr = distance * distance;

        // Consumes the enumerator without resetting it. Each element must be a MonoBehaviour.
        while (group.MoveNext())
        {
            Transform transform = (group.Current as MonoBehaviour).transform;
            Vector2 direction = (agent.position - transform.position).ToVector2();
            float distanceToAgent = direction.sqrMagnitude;

            if (transform != agent && distanceToAgent < distanceSqr)
            {
                // Weight falls off with squared distance: with distance 2, a neighbour 1 unit away
                // adds 0.75 of a unit push. The agent itself is skipped.
                steering += direction.normalized * (distanceSqr - distanceToAgent) / distanceSqr;
            }
        }

        steering *= maxForce;
        // Keeps only the part of the push that is sideways to the velocity, so separation never
        // speeds the agent up or slows it down. With zero velocity the axis is zero and no push
        // remains.
        steering = Vector3.Project(steering, new Vector2(-velocity.y, velocity.x).normalized);

        return steering;
    }

    public static Vector2 ApplySteeringForce(Vector2 force, Vector2 velocity, float maxSpeed, float maxForce = 0.1f)
    {
        // Force is capped to maxForce, then scaled by 20 * deltaTime. With maxForce 0.1 at 50 fps,
        // velocity changes by at most 0.04 per frame before the speed cap.
        Vector2 newVelocity = Vector2.ClampMagnitude(Vector2.ClampMagnitude(force , maxForce) * 20f * Time.deltaTime + velocity, maxSpeed);

        // Snaps near-zero speeds to exactly zero.
        if (newVelocity.magnitude < 0.0001f)
        {
            newVelocity = Vector2.zero;
        }

        return newVelocity;
    }
}
