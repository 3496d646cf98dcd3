/*
 * Spawns particle effect prefabs by type and destroys each one after its particle system stops
 * playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffectManager : MonoBehaviour {
    public enum EffectType
    {
        Sparks, Blood, Sparkle, Death,
        Explosion, Shot
    }

    public static ParticleEffectManager Instance {get; set;}

    /// <summary>
    /// Prefabs are indexed by the EffectType value, so their order must follow the enum.
    /// </summary>
    public ParticleSystem[] effects;
    private List<ParticleSystem> currentEffects;

	void Awake () {
        Instance = this;
        currentEffects = new List<ParticleSystem>();
	}

    private void Update()
    {
        for (int i = 0; i < currentEffects.Count; i++)
        {
            var ps = currentEffects[i];
            // An effect destroyed with the object it was placed under only leaves the list.
            if (ps == null) { currentEffects.RemoveAt(i--); continue; }
            if (!ps.isPlaying)
            {
                currentEffects.RemoveAt(i);
                i--;
                Destroy(ps.gameObject);
            }
        }
    }

    public void CreateEffect(EffectType effectType, Transform parent, Vector3 offset)
    {
        CreateEffect(effectType, parent, offset, Quaternion.identity);
    }

    public void CreateEffect(EffectType effectType, Transform parent, Vector3 offset, Quaternion rotation, bool makeChild = true)
    {
        GameObject go = effects[(int)effectType].gameObject;
        // The effect is placed at the parent's position plus offset, with the prefab's own
        // rotation followed by the given one.
        go = Instantiate(go, parent.position + offset, go.transform.rotation);
        go.transform.rotation *= rotation;
        if (makeChild)
            go.transform.parent = parent;
        // Only the first ParticleSystem found in the new object is tracked; Update destroys that
        // system's GameObject once it stops playing.
        currentEffects.Add(go.GetComponentInChildren<ParticleSystem>());
    }
}
