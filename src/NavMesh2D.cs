/*
 * Runs Unity NavMesh queries for a 2D game whose navigation mesh lies in the XZ plane. Input x/y
 * is mapped to navmesh x/z with y set to 0, and results are mapped back to x/y. GetFleePath
 * combines the other two methods: it picks a destination, snaps it to the mesh, then paths to it.
 */
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine;

public class NavMesh2D
{
  public static List<Vector2> GetPath(Vector3 position, Vector3 destination)
  {
    position = new Vector3(position.x, 0f, position.y);
    destination = new Vector3(destination.x, 0f, destination.y);

    NavMeshPath navMeshPath = new NavMeshPath();
    NavMesh.CalculatePath(position, destination, NavMesh.AllAreas, navMeshPath);

    var newPath = new List<Vector2>();
    foreach (Vector3 v in navMeshPath.corners)
    {
      Vector2 newV = new Vector2(v.x, v.z);
      newPath.Add(newV);
    }

    return newPath;
  }

  public static Vector3 GetClosestPoint(Vector3 position, float distance = 2f)
  {
    position = new Vector3(position.x, 0f, position.y);

    // Up to five samples with the radius growing 1.5 times each try, for example 2, 3, 4.5, 6.75,
    // 10.125. Failing all five returns the input point with z set to 0.
    NavMeshHit hit;
    for (int i = 0; i < 5; i++)
    {
        NavMesh.SamplePosition(position, out hit, distance, NavMesh.AllAreas);
        distance *= 1.5f;

        if (hit.hit)
        {
            return new Vector3(hit.position.x, hit.position.z, 0f);
        }
    }

    position = new Vector3(position.x, position.z, 0f);
    return position;
  }

  public static List<Vector2> GetFleePath(Vector3 position, Vector3 danger, float distance = 5f)
  {
    Vector3 randomDirection = Random.onUnitSphere;
    randomDirection.z = 0f;
    randomDirection.Normalize();

    // Example: position (0,0), danger (-1,0), random (0,1) gives (1,0.5), normalized to about
    // (0.894,0.447), times 5 is about (4.47,2.24).
    Vector3 fleeDestination = position + ((position - danger).normalized + randomDirection * 0.5f).normalized * distance;

    Vector3 destination = GetClosestPoint(fleeDestination, distance);

    return GetPath(position, destination);
  }
}
