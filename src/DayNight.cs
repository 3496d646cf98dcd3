/*
 * Holds a day/night flag, restorable from DataManager's temporal store, and applies it on the
 * first frame and after each change: sun or moon light, ambient colour, the global _SunColor,
 * outdoor lamp renderers, and the onTimeChange callback.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DayNight : MonoBehaviour {
  public static DayNight Instance { get; private set; }
  public const string DAYNIGHT = "DayNight";

  public Light sun, moon;
  public bool isNight;
  public Color dayAmbience, nightAmbience;
  public Color sunColor, moonColor;
  public List<MeshRenderer> allLights;

  public Action onTimeChange;
  private bool isInside;
  private GameObject child;

  private void Awake() { Instance = this; }

  // Start is called before the first frame update
  void Start() {
    //Load from data manager
    if(DataManager.TemporalLoad(DAYNIGHT, out object day)) {
      isNight = Convert.ToBoolean(day);
    }

    // Starting unequal makes the first Update apply the loaded state.
    lastIsNight = !isNight;
    // Only scenes whose name contains "exterior", in any case, toggle allLights.
    isInside = !SceneManager.GetActiveScene().name.ToLower().Contains("exterior");
  }

  bool lastIsNight;

  // Update is called once per frame
  void Update() {
    if(lastIsNight != isNight) {
      sun.gameObject.SetActive(!isNight);
      moon.gameObject.SetActive(isNight);
      RenderSettings.ambientLight = isNight ? nightAmbience : dayAmbience;

      if(!isInside) {
        foreach(MeshRenderer m in allLights) { m.enabled = isNight; }
      }

      Shader.SetGlobalColor("_SunColor", isNight ? moonColor : sunColor);

      if(onTimeChange != null) { onTimeChange(); }
    }
    lastIsNight = isNight;
  }

  public void SetDayNight(bool night) {
    isNight = night;
  }
}
