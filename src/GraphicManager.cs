/*
 * Holds the display settings, applies them and keeps them in Graphics.conf under the application
 * root. The settings are a resolution index into Screen.resolutions, fullscreen and vsync. Awake
 * loads the file and applies it, and each Apply call changes one setting, applies it and rewrites
 * the file, which stores an Int32 and two bools in that order.
 */
using UnityEngine;
using System;
using System.IO;

public class GraphicManager : MonoBehaviour {
    private const string SAVE_FILE = "/Graphics.conf";

    public static GraphicManager Instance { get; private set; }

    /// <summary>
    /// -1 means no resolution has been chosen; it is written and read like any other index.
    /// </summary>
    public int resolution = -1;
    public bool fullscreen = true;
    public bool vSync = true;

    void Awake()
    {
        Instance = this;
        LoadConfiguration();
    }

    public void ApplyResolution(int index, bool fscreen)
    {
        resolution = index;
        fullscreen = fscreen;
        // index must be valid for Screen.resolutions on this display, or this throws before
        // anything is saved.
        var r = Screen.resolutions[index];
        Screen.SetResolution(r.width, r.height, fullscreen);
        SaveConfiguration();
    }

    public void ApplyVsync(bool vsync)
    {
        this.vSync = vsync;
        // 1 syncs to every vertical blank, and 0 turns syncing off.
        QualitySettings.vSyncCount = vsync ? 1 : 0;
        SaveConfiguration();
    }

    public void SaveConfiguration()
    {
        string localPath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        using (Stream s = new FileStream(localPath, FileMode.OpenOrCreate))
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(s))
                {
                    writer.Write(resolution);
                    writer.Write(fullscreen);
                    writer.Write(vSync);
                }
                s.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                s.Close();
            }
        }
    }

    public void LoadConfiguration()
    {
        string localPath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        if (!File.Exists(localPath))
            return;

        using (Stream s = new FileStream(localPath, FileMode.Open))
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(s))
                {
                    resolution = reader.ReadInt32();
                    fullscreen = reader.ReadBoolean();
                    vSync = reader.ReadBoolean();
                }
                s.Close();

                // Vsync goes first, as it holds even when no resolution was chosen (-1). A stored
                // index that is out of range for this display throws here and is logged, and the
                // resolution stays as it was.
                QualitySettings.vSyncCount = vSync ? 1 : 0;
                var r = Screen.resolutions[resolution];
                Screen.SetResolution(r.width, r.height, fullscreen);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                s.Close();
            }
        }
    }
}
