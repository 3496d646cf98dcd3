using UnityEngine;

public class FogTrigger : MonoBehaviour
{
	public float fadeTime = 2f;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			FogManager.Instance.FadeIn(fadeTime);
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		// Only the Player tag counts. A non-positive health skips the fade-out.
		if (other.gameObject.CompareTag("Player") && PlayerCombatant.Instance.Health > 0.1f) // do it this way for when you get transported away from death
		{
			FogManager.Instance.FadeOut(fadeTime);
		}
	}
}
