/*
 * An arrow pickup, refused while the player is at maxArrows, that adds its count to the player's
 * arrows and then destroys itself.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DroppedArrows : DroppedBase
{
    public int arrows = 0;

    public override bool CanActivate()
    {
        return PlayerCombatant.Instance.Arrows < PlayerCombatant.Instance.maxArrows && base.CanActivate();
    }

    public override bool IsCombatConditionsAcceptable()
    {
        return true;
    }

    public override IEnumerator Action()
    {
        yield return StartCoroutine(base.Action());

        // The HUD shows the difference read back from Arrows rather than the field arrows, so it
        // reports whatever the property ends up holding.
        var orgArrows = PlayerCombatant.Instance.Arrows;
        PlayerCombatant.Instance.Arrows += arrows;
        PlayerHUD.Instance.LogItem(TextManager.Instance.GetMenuText("ARROWS") + " x" + (PlayerCombatant.Instance.Arrows - orgArrows), 2f);

        if (!fromEnemy)
        {
            DataManager.InteractablesUsed.Add(this.GetLongHashCode());
        }

        Destroy(gameObject);
    }
}
