/*
 * An item pickup that is refused once the player holds maxObjects of that item name. Otherwise it
 * adds the item, records level-placed drops and logs the quantity change.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DroppedItem : DroppedBase
{
	public Item item;

	public override bool CanActivate()
	{
		return PlayerCombatant.Instance.inventory.GetQuantity(item.name) < PlayerCombatant.Instance.maxObjects && base.CanActivate();
	}

	public override bool IsCombatConditionsAcceptable()
	{
		return true;
	}

	public override IEnumerator Action()
	{
		yield return StartCoroutine(base.Action());

		var orgQuantity = PlayerCombatant.Instance.inventory.GetQuantity(item.name);
		PlayerCombatant.Instance.inventory.AddItem(item);

		if (!fromEnemy)
		{
			DataManager.InteractablesUsed.Add(this.GetLongHashCode());
		}

		// Logs the quantity difference measured around AddItem rather than assuming one was added.
		PlayerHUD.Instance.LogItem(TextManager.Instance.GetMenuText(item.name) + " x" + (PlayerCombatant.Instance.inventory.GetQuantity(item.name) - orgQuantity), 2f);
		Destroy(gameObject);
	}
}
