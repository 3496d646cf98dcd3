/*
 * Moves a splash along a fixed angle for duration seconds, shaping its step, z and uniform scale
 * with curves evaluated at elapsed/duration. After that it stays where it is.
 */
using UnityEngine;


public class BloodSplash : MonoBehaviour {

	public float angle;
	public float duration;
	public AnimationCurve speedCurve;
	public float speed;
	public AnimationCurve scaleCurve;
	public float scale;
	public AnimationCurve zValue;

	private float elapsedTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		elapsedTime += Time.deltaTime;
		if(elapsedTime < duration)
		{
            float normalizedTime = elapsedTime / duration;
			// Angle is in degrees from the x axis, and the step is added once per frame.
			transform.position += speedCurve.Evaluate(normalizedTime) * speed *
                new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
            Vector3 pos = transform.position;
            pos.z = zValue.Evaluate(normalizedTime);
			transform.position = pos;
            transform.localScale = scaleCurve.Evaluate(normalizedTime) * scale * new Vector3(1, 1, 1);
		}
	}
}
