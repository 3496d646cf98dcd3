/*
 * Fades a single fog renderer in and out by animating the alpha of its material's tint. Instance
 * is set in Awake. FadeIn and FadeOut each stop any running fade first, so only one coroutine
 * writes the color at a time, and FadeOut leaves the renderer disabled.
 */
using System.Collections;
using UnityEngine;

public class FogManager : MonoBehaviour
{
	public static readonly string COLOR = "_Tint";

	public static FogManager Instance { get; set; }

	private Renderer rend;
	private Material fogMaterial;
	private Color orgColor;
	private Coroutine currentCoroutine;

	void Awake() 
	{
		Instance = this;
		rend = GetComponent<Renderer>();
		fogMaterial = rend.material;
		// The authored tint is the target of fade-in and the start of fade-out.
		orgColor = fogMaterial.GetColor(COLOR);
		rend.enabled = false;
	}

	public void FadeIn(float time)
	{
		if (currentCoroutine != null)
		{
			StopCoroutine(currentCoroutine);
		}

		fogMaterial.SetColor(COLOR, new Color(orgColor.r, orgColor.g, orgColor.b, 0f));
		rend.enabled = true;
		currentCoroutine = StartCoroutine(FadeInCoroutine(time));
	}

	public void FadeOut(float time)
	{
		if (currentCoroutine != null)
		{
			StopCoroutine(currentCoroutine);
		}

		fogMaterial.SetColor(COLOR, orgColor);
		currentCoroutine = StartCoroutine(FadeOutCoroutine(time));
	}

	// assumes that fog is enabled
	IEnumerator FadeInCoroutine(float time)
	{		
		// Alpha rises by orgColor.a over time seconds; for example, alpha 0.8 over 2 seconds
		// climbs 0.4 per second. With time at or below 0 the loop is skipped and the final color
		// is set at once.
		var total = orgColor.a / time;
		var alpha = 0f;

		while (time > 0)
		{
			alpha += total * Time.deltaTime;
			time -= Time.deltaTime;

			fogMaterial.SetColor(COLOR, new Color(orgColor.r, orgColor.g, orgColor.b, alpha));
			yield return null;
		}

		fogMaterial.SetColor(COLOR, orgColor);
		currentCoroutine = null;
	}

	IEnumerator FadeOutCoroutine(float time)
	{	
		var total = orgColor.a / time;
		var alpha = orgColor.a;

		while (time > 0)
		{
			alpha -= total * Time.deltaTime;
			time -= Time.deltaTime;

			fogMaterial.SetColor(COLOR, new Color(orgColor.r, orgColor.g, orgColor.b, alpha));
			yield return null;
		}

		fogMaterial.SetColor(COLOR, new Color(orgColor.r, orgColor.g, orgColor.b, 0f));
		rend.enabled = false;
		currentCoroutine = null;
	}
}
