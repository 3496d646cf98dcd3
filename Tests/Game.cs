// Test helper: starts a scene through Player's builders and drives it as a player would.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static readonly List<string> Log = new List<string>();

    /// <summary>A fresh engine with Player's scenes, a fresh save folder, and the first scene loaded.</summary>
    public static void Start(string scene, string steamLanguage = null)
    {
        Engine.Reset();
        Log.Clear();
        Engine.Log = Log.Add;
        FreshStatics();
        DataManager.ClearAllData();
        UnityEngine.Screen.SetResolution(1920, 1080, true);
        QualitySettings.vSyncCount = 1;
        Environment.SetEnvironmentVariable("STEAM_LANGUAGE", steamLanguage);
        var saves = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saves);
        Scenes.RegisterAll();
        Engine.LoadSceneNow(scene);
    }

    /// <summary>The game's static lists as a new process has them, so each test starts alike.</summary>
    static void FreshStatics()
    {
        TextManager.currentLanguage = TextManager.Language.None;
        CombatantAI.unitsActive = CombatantAI.unitsInactive = CombatantAI.unitsInCombat = null;
        NPC.unitsActive = null;
        ItemLog.itemLogs.Clear();
        foreach (var name in new[] { "activeInteractables", "closeInteractables" })
            typeof(Interactable).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>Loads a scene again on the same save folder, as a restart of Player does.</summary>
    public static void Restart(string scene)
    {
        Engine.Reset();
        Engine.Log = Log.Add;
        FreshStatics();
        Scenes.RegisterAll();
        Engine.LoadSceneNow(scene);
    }

    public static void Wait(float seconds) { Engine.Run(seconds); }

    /// <summary>Plays on another thread, so that a game that hangs fails the test after a minute
    /// instead of stopping the whole run.</summary>
    public static void WithoutHanging(Action play)
    {
        Xunit.Assert.True(System.Threading.Tasks.Task.Run(play).Wait(60000), "the game hangs");
    }

    public static void Tap(KeyCode key)
    {
        Engine.SetKey(key, true);
        Engine.Frame();
        Engine.SetKey(key, false);
        Engine.Frame();
    }

    /// <summary>Runs a scenario that rests on a fight up to three times, each from a fresh scene:
    /// the enemies' state machines draw their chances from the wall clock, so a fight's course
    /// varies from run to run, and a lost or drawn-out fight is fought again, as a player would.
    /// A broken job fails every time.</summary>
    public static void Attempts(Action scenario)
    {
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                scenario();
                return;
            }
            catch (Exception) when (attempt < 3) { }
        }
    }

    /// <summary>A key press, then a pause long enough for the menus to take the next one.</summary>
    public static void Press(KeyCode key)
    {
        Tap(key);
        Wait(0.2f);
    }

    /// <summary>Whether a sound of that name has played.</summary>
    public static bool Played(string clip) { return Log.Contains("[audio] " + clip); }

    public static string Screen(string filter = "") { return Program.ShowScreen(filter); }

    public static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

    public static string Selected
    {
        get
        {
            var go = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            return go == null ? null : go.name;
        }
    }

    /// <summary>The object (active or not) at the end of the path (names joined with '/').</summary>
    public static GameObject Find(string path)
    {
        foreach (var root in Engine.RootObjects)
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (Path(t).EndsWith(path)) return t.gameObject;
        return null;
    }

    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
}
