/*
 * Base for pickups: it removes level-placed pickups already recorded as used and plays an optional
 * pick sound after the base action.
 */
using UnityEngine;
using System.Collections;

public class DroppedBase : Interactable
{
	public bool fromEnemy;
	public string pickSound;

	protected override void Awake()
	{
		base.Awake();

		if (!fromEnemy && DataManager.InteractablesUsed.Contains(this.GetLongHashCode()))
		{
			Destroy(gameObject);
		}
	}

	public override IEnumerator Action()
	{
		yield return StartCoroutine(base.Action());

		if (!string.IsNullOrEmpty(pickSound))
		{
			AudioManager.Instance.PlaySound(pickSound, transform.position);
		}
	}
}
