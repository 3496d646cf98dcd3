/*
 * A door that slides away from its starting spot when activated and stays open on later visits.
 * The base interactable runs first. If it leaves the door unlocked, the door's position key is
 * recorded in DataManager.InteractablesUsed and OpenDoor animates the door while fading the
 * fog-of-war sprites. On a later Start the recorded key sets open, and StartOpen jumps straight to
 * the end state.
 */
using System.Collections;
using UnityEngine;

public class Door : InteractableLocked
{
	public bool open;
	public float time = 0.5f;
	public SpriteRenderer[] fogOfWar;
	public Vector3 openOffset;
	public string overrideOpenSound;
	protected bool opening;
	/// <summary>
	/// Captured in Awake before anything moves the door, so the look position stays at the closed
	/// spot.
	/// </summary>
	protected Vector3 orgPos;

	protected override void Awake()
	{
		base.Awake();
		orgPos = transform.position;
	}

	protected override void Start()
	{
		base.Start();

		if (DataManager.InteractablesUsed.Contains(this.GetLongHashCode()))
		{
			open = true;
		}

		if (open)
		{
			StartOpen();
		}
	}

	public override Vector3 GetLookPosition()
	{
		return orgPos;
	}

	public override bool CanActivate()
	{
		return base.CanActivate() && !open && !opening;
	}

	// opens door if the door should be opened by default
	public virtual void StartOpen()
	{
		transform.position -= transform.TransformDirection(openOffset);

		foreach (var fog in fogOfWar)
		{
			fog.color = Color.clear;
		}
	}

	public override IEnumerator Action()
	{
		yield return StartCoroutine(base.Action());

		if (locked)
		{
			yield break;
		}

		// Recorded before OpenDoor moves the transform, because the key is derived from the
		// current position.
		DataManager.InteractablesUsed.Add(this.GetLongHashCode());
		yield return StartCoroutine(OpenDoor());
	}

	protected virtual IEnumerator OpenDoor()
	{
		var velocity = openOffset / time * (open ? 1 : -1);
		var worldVel = transform.TransformDirection(velocity);
		var fogVel = 1f / time;
		var elapsed = 0f;

		opening = true;
		AudioManager.Instance.PlayRandomizedSound(string.IsNullOrEmpty(overrideOpenSound) ? "SlideDoor":overrideOpenSound, transform.position);

		while (elapsed < time)
		{
			transform.position += worldVel * Time.deltaTime;
			bc.offset -= SteeringBehaviours2D.ToVector2(velocity) * Time.deltaTime;

			foreach (var fog in fogOfWar)
			{
				fog.transform.localPosition -= velocity * Time.deltaTime;
				fog.color -= new Color(0, 0, 0, fogVel * Time.deltaTime);
			}

			elapsed += Time.deltaTime;
			yield return null;
		}

		open = true;
		opening = false;
	}
}
