/*
 * Door variant whose root stays put while two leaf transforms slide apart, upDoor along openOffset
 * and downDoor the opposite way, with the fog sprites fading over the same duration.
 */
using System.Collections;
using UnityEngine;

public class DoubleDoor : Door
{
	public Transform upDoor;
	public Transform downDoor;

	public override void StartOpen()
	{
		upDoor.position += transform.TransformDirection(openOffset);
		downDoor.position += -transform.TransformDirection(openOffset);

		foreach (var fog in fogOfWar)
		{
			fog.color = Color.clear;
		}
	}

	protected override IEnumerator OpenDoor()
	{
		// Set before the velocity line, so the sign factor is always 1 and the leaves move in the
		// same directions StartOpen uses.
		open = true;
		var velocity = openOffset / time * (open ? 1 : -1);
		var worldVel = transform.TransformDirection(velocity);
		var fogVel = 1f / time;
		var elapsed = 0f;

		opening = true;
		AudioManager.Instance.PlayRandomizedSound(string.IsNullOrEmpty(overrideOpenSound) ? "SlideDoor" : overrideOpenSound, transform.position);

		while (elapsed < time)
		{
			upDoor.position += worldVel * Time.deltaTime;
			downDoor.position -= worldVel * Time.deltaTime;

			foreach (var fog in fogOfWar)
			{
				fog.color -= new Color(0, 0, 0, fogVel * Time.deltaTime);
			}

			elapsed += Time.deltaTime;
			yield return null;
		}

		opening = false;
	}
}
