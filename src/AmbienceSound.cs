/*
 * Registers this object's AudioSource with AudioManager.externalAmbience once, at Start.
 */
using UnityEngine;
[RequireComponent(typeof(AudioSource))]
public class AmbienceSound : MonoBehaviour {
    void Start() {
        AudioSource src = GetComponent<AudioSource>();
        AudioManager.externalAmbience.Add(src);
    }
}
