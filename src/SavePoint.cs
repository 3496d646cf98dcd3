/*
 * Waits interactAnimationDelay, takes a 256x144 screenshot before opening the save/load menu with
 * its first button selected, then plays the SavePoint sound at the player's position offset by -1
 * on z.
 */
using System.Collections;
using UnityEngine;

public class SavePoint : Interactable
{
    public override IEnumerator Action()
    {
        yield return new WaitForSeconds(interactAnimationDelay);
        CameraPixelPerfect.Instance.TakeScreenshot(256, 144);
        SaveLoadMenu.Instance.ActivateSaveLoadMenu(true);
        PauseMenu.Instance.AutoSelectFirstButton();
        AudioManager.Instance.PlaySound("SavePoint", PlayerMovement.Instance.transform.position - Vector3.forward, 1f, 1f);
    }
}
