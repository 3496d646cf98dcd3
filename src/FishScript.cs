/*
 * Makes a sprite wander around the point where it started: it picks a random spot within radius,
 * swims there, idles, then picks again. It turns toward the target and feeds its speed to every
 * child Animator, running only once it becomes visible.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class FishScript : MonoBehaviour 
{
	public float radius = 5;
	public float speed = 0.1f;
	public float speedBonus = 1f;
	public float waitTime = 0.3f;
	public float waitTimeBonus = 5f;
	private float currentSpeed = 0.01f;
	
	private Vector3 destination;
	private Vector3 pivotPoint;
	private float waitCounter;
	private Animator[] anims;
	
	private void Awake() 
	{
		pivotPoint = transform.position;
		destination = pivotPoint;
		anims = GetComponentsInChildren<Animator>();
		
		// Starts disabled; OnBecameVisible switches the script and animators back on.
		OnBecameInvisible();
	}
	
	private void OnBecameVisible()
	{
		enabled = true;

		foreach (var anim in anims)
		{
			anim.enabled = true;
		}
	}
	
	private void OnBecameInvisible()
	{
		enabled = false;

		foreach (var anim in anims)
		{
			anim.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (waitCounter <= 0)
		{
			// The counter only runs down while the fish sits at its destination; with the defaults
			// the idle lasts 0.3 to 5.3 seconds and the travel speed is 0.1 to 1.1.
			waitCounter = waitTime + Random.Range(0, waitTimeBonus);
			Vector2 point = Random.insideUnitCircle * radius;
			destination = pivotPoint + new Vector3(point.x, point.y, 0);
			currentSpeed = speed + Random.Range(0, speedBonus);
		}
		else if (Vector3.Distance(transform.position, destination) < 0.1f)
		{
			waitCounter -= Time.deltaTime;
			currentSpeed = 0;
		}
		else
		{
			transform.position += (destination - transform.position).normalized * currentSpeed * Time.deltaTime;
		}

		foreach (var anim in anims)
		{
			anim.SetFloat("Speed", currentSpeed);
		}

		LookAtTarget();
	}
	
	private void LookAtTarget()
	{
		// Look at target.
		var angle = Mathf.Atan2((destination.y) - transform.position.y, (destination.x) - transform.position.x) * Mathf.Rad2Deg;
		// The minus 90 turns the sprite's local up axis, not its right axis, toward the
		// destination.
		transform.rotation = Quaternion.Lerp(transform.rotation, 
		                                     Quaternion.Euler(new Vector3(0, 0, angle - 90)), 
		                                     Time.deltaTime * 10f);
	}

	public void OnDrawGizmosSelected()
	{
		if (pivotPoint != Vector3.zero)
		{
			Extension.DrawCircle(pivotPoint, radius);
		}
		else
		{
			Extension.DrawCircle(transform.position, radius);
		}
	}
}
