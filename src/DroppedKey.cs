/*
 * A key pickup that adds its key string to DataManager.Keys and logs its display name.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DroppedKey : DroppedBase
{
	public string key;

	public override bool IsCombatConditionsAcceptable()
	{
		return true;
	}

	public override IEnumerator Action()
	{
		yield return StartCoroutine(base.Action());

		if (!fromEnemy)
		{
			DataManager.InteractablesUsed.Add(this.GetLongHashCode());
		}

		DataManager.Keys.Add(key);

		string text;
		// If the key has no menu text of its own, keys containing "KS" fall back to the KSDEFAULT
		// label and all others to KDEFAULT.
		if (key.Contains("KS"))
		{
			PlayerHUD.Instance.LogItem((TextManager.Instance.TryGetMenuText(key, out text) ? text : TextManager.Instance.GetMenuText("KSDEFAULT")) + " x1", 2f);
		}
		else
		{
			PlayerHUD.Instance.LogItem((TextManager.Instance.TryGetMenuText(key, out text) ? text : TextManager.Instance.GetMenuText("KDEFAULT")) + " x1", 2f);
		}

		Destroy(gameObject);
	}
}
