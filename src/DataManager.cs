/*
 * Keeps the game's progress in static state and moves it to and from binary .tptd files in the
 * Saves folder under the application root. Flags, keys, dead enemies and used interactables are
 * written and refilled directly. LoadGame instead parks the player's position, facing, stats and
 * day/night state in the temporal dictionaries under fixed names, for other code to pick up with
 * TemporalLoad. Each save file starts with a SaveMetadata header, which GetSavedGamesList reads on
 * its own to list saves. SaveGame and LoadGame must handle every later field in the same order and
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DataManager
{
    private const string PATH = "/Saves/";
    private const string EXT = ".tptd";
    /// <summary>
    /// Layout number that LoadGame hands to EnemiesData; when it is above 0, each dead enemy's
    /// record carries a drop list.
    /// </summary>
    private static int version = 1;

    /// <summary>
    /// Scratch values that live only in memory, one dictionary per value type; ClearAllData and
    /// LoadGame empty them, and nothing here writes them to disk.
    /// </summary>
    private static readonly Dictionary<string, Vector3> temporalVec3s = new Dictionary<string, Vector3>();
    private static readonly Dictionary<string, Vector2> temporalVec2s = new Dictionary<string, Vector2>();
    private static readonly Dictionary<string, string> temporalStrings = new Dictionary<string, string>();
    private static readonly Dictionary<string, object> temporalObjects = new Dictionary<string, object>();

    /// <summary>
    /// Progress that SaveGame writes and LoadGame refills; the properties below hand out these same
    /// instances, so callers change the live sets.
    /// </summary>
    private static HashSet<string> flags = new HashSet<string>();
    private static HashSet<string> keys = new HashSet<string>();
    private static Dictionary<long, EnemiesData> enemiesDead = new Dictionary<long, EnemiesData>();
    private static HashSet<long> interactablesUsed = new HashSet<long>();

    /// <summary>
    /// Set by LoadGame from the file header; its localPath stays empty because the reader
    /// constructor leaves it so.
    /// </summary>
    public static SaveMetadata currentSave;

    public static HashSet<string> Flags { get { return flags; } }
    public static HashSet<string> Keys { get { return keys; } }
    public static Dictionary<long, EnemiesData> EnemiesDead { get { return enemiesDead; } }
    public static HashSet<long> InteractablesUsed { get { return interactablesUsed; } }

    /// <summary>
    /// Overloads are chosen by the argument's static type, so a value passed as object, such as the
    /// boxed bool LoadGame stores for day/night, lands in temporalObjects and can only be read back
    /// through the object overload. Saving again under the same name replaces the earlier value.
    /// </summary>
    public static void TemporalSave(string name, Vector3 value) => temporalVec3s[name] = value;
    public static void TemporalSave(string name, Vector2 value) => temporalVec2s[name] = value;
    public static void TemporalSave(string name, string value) => temporalStrings[name] = value;
    public static void TemporalSave(string name, object value) => temporalObjects[name] = value;

    /// <summary>
    /// Each returns false and the type's default value when the name isn't in the dictionary for
    /// that type.
    /// </summary>
    public static bool TemporalLoad(string name, out Vector3 value) => temporalVec3s.TryGetValue(name, out value);
    public static bool TemporalLoad(string name, out Vector2 value) => temporalVec2s.TryGetValue(name, out value);
    public static bool TemporalLoad(string name, out string value) => temporalStrings.TryGetValue(name, out value);
    public static bool TemporalLoad(string name, out object value) => temporalObjects.TryGetValue(name, out value);

    public static List<SaveMetadata> GetSavedGamesList()
    {
        // The folder is created on first use, so an empty list comes back rather than an error
        // when no saves exist.
        string p = SystemManager.GetApplicationRootPath() + PATH;
        if (!Directory.Exists(p))
            Directory.CreateDirectory(p);

        string[] files = Directory.GetFiles(p, '*' + EXT);
        List<SaveMetadata> saves = new List<SaveMetadata>();
        foreach (string f in files)
        {
            // Only the header is read, so the rest of the file is never parsed here; a file whose
            // header can't be read is logged and left out of the list.
            using (Stream s = new FileStream(f, FileMode.Open))
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(s))
                    {
                        SaveMetadata data = new SaveMetadata(reader);
                        // The reader constructor leaves localPath empty, so the path is filled in
                        // here for later LoadGame, SaveGame or DeleteGame calls.
                        data.localPath = f;
                        saves.Add(data);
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
        return saves;
    }
    
    public static void NewSaveGame()
    {
        // The file name carries the current time as the long from DateTime.ToBinary, so saves made
        // at different moments get different files.
        string localPath = SystemManager.GetApplicationRootPath() + PATH + "Save" + DateTime.Now.ToBinary() + EXT;
        SaveGame(localPath);
    }

    /// <summary>
    /// Writes the header, then every field in the order LoadGame reads it. The values come from the
    /// live singletons, so the PlayerMovement, PlayerCombatant, DayNight, SystemManager and
    /// CameraPixelPerfect instances must exist. Failures are logged, and a partly written file is
    /// left as it is.
    /// </summary>
    public static void SaveGame(string localPath)
    {
        using (Stream s = new FileStream(localPath, FileMode.OpenOrCreate))
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(s))
                {
                    new SaveMetadata(SystemManager.Instance).GetBytesData(writer);

                    // Each collection is written as an Int32 count followed by its entries;
                    // strings use BinaryWriter's length-prefixed form, which ReadString expects.
                    writer.Write(Flags.Count);
                    foreach (string f in flags)
                        writer.Write(f);

                    writer.Write(Keys.Count);
                    foreach (string f in keys)
                        writer.Write(f);

                    Vector2 playerPos = SteeringBehaviours2D.ToVector2(PlayerMovement.Instance.transform.position);
                    // The facing is stored as the sprite's z angle in degrees, which LoadGame hands
                    // to PlayerMovement.LookRotation as TeleportPlayer's angle is.
                    float playerRot = PlayerMovement.Instance.sprite.localRotation.eulerAngles.z;
                    PlayerCombatant.StatsData pStats = PlayerCombatant.Instance.GetStatsData();

                    writer.Write(playerPos.x);
                    writer.Write(playerPos.y);
                    writer.Write(playerRot);

                    // LoadGame reads arrows with ReadInt32 and the next four with ReadSingle, so
                    // these fields' types fix the file layout.
                    writer.Write(pStats.arrows);
                    writer.Write(pStats.bleed);
                    writer.Write(pStats.energy);
                    writer.Write(pStats.health);
                    writer.Write(pStats.katanaDurability);

                    writer.Write(pStats.items.Length);
                    for (int i = 0; i < pStats.items.Length; i++)
                    {
                        // Item.Serialize must write exactly what the Item(BinaryReader)
                        // constructor reads, or everything after the items is misread.
                        pStats.items[i].Serialize(writer);
                    }

                    writer.Write(DayNight.Instance.isNight);

                    writer.Write(EnemiesDead.Count);
                    foreach (KeyValuePair<long, EnemiesData> d in enemiesDead)
                    {
                        // The enemy's long id comes first, followed by its EnemiesData record.
                        writer.Write(d.Key);
                        d.Value.GetBytesData(writer);
                    }

                    writer.Write(InteractablesUsed.Count);
                    foreach (long i in interactablesUsed)
                        writer.Write(i);
                }
                s.Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                s.Close();
            }
        }
    }
    public static void DeleteGame(string localPath)
    {
        File.Delete(localPath);
    }

    /// <summary>
    /// Does nothing when the file is missing. Otherwise it first wipes all in-memory progress and
    /// temporal values, so a failed read leaves them partly filled rather than still holding the
    /// previous game.
    /// </summary>
    public static void LoadGame(string localPath)
    {
        if (!File.Exists(localPath))
            return;

        ClearAllData();
        using (Stream stream = new FileStream(localPath, FileMode.Open))
        {
            try
            {
                using (BinaryReader r = new BinaryReader(stream))
                {
                    // The header has to be consumed first because the progress fields follow it in
                    // the stream.
                    currentSave = new SaveMetadata(r);

                    // The properties return the live sets, so clearing and filling these locals
                    // refills DataManager's own state.
                    HashSet<string> newFlags = Flags;
                    newFlags.Clear();
                    int c = r.ReadInt32();
                    while (c > 0)
                    {
                        c--;
                        newFlags.Add(r.ReadString());
                    }

                    HashSet<string> newKeys = Keys;
                    newKeys.Clear();
                    c = r.ReadInt32();
                    while (c > 0)
                    {
                        c--;
                        newKeys.Add(r.ReadString());
                    }

                    PlayerCombatant.StatsData pStats = new PlayerCombatant.StatsData();

                    // Arguments are evaluated left to right, so x is read before y, matching the
                    // write order.
                    TemporalSave("PlayerPos", new Vector2(r.ReadSingle(), r.ReadSingle()));
                    // Player state isn't applied here; it waits in the temporal store under
                    // PlayerPos, PlayerRot and PlayerStats for the scene's code to read.
                    TemporalSave("PlayerRot", new Vector3(0, 0, r.ReadSingle()));

                    pStats.arrows = r.ReadInt32();
                    pStats.bleed = r.ReadSingle();
                    pStats.energy = r.ReadSingle();
                    pStats.health = r.ReadSingle();
                    pStats.katanaDurability = r.ReadSingle();
                    // The selected item isn't stored in the file, so it is set to (-1, -1).
                    pStats.selectedItem = Vector2Int.one * -1;

                    c = r.ReadInt32();
                    List<Item> pItems = new List<Item>();
                    while (c > 0)
                    {
                        c--;
                        pItems.Add(new Item(r));
                    }
                    pStats.items = pItems.ToArray();
                    TemporalSave("PlayerStats", pStats);

                    // The bool is boxed and stored through the object overload under
                    // DayNight.DAYNIGHT.
                    TemporalSave(DayNight.DAYNIGHT, r.ReadBoolean());

                    c = r.ReadInt32();
                    Dictionary<long, EnemiesData> newDeadEnemies = EnemiesDead;
                    newDeadEnemies.Clear();
                    while (c > 0)
                    {
                        c--;
                        // Dictionary.Add throws on a repeated enemy id, which sends the load to
                        // the catch block like any other read error.
                        newDeadEnemies.Add(r.ReadInt64(), new EnemiesData(r, version));
                    }

                    c = r.ReadInt32();
                    HashSet<long> newInteractablesUsed = InteractablesUsed;
                    newInteractablesUsed.Clear();
                    while (c > 0)
                    {
                        c--;
                        newInteractablesUsed.Add(r.ReadInt64());
                    }
                }
                stream.Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                stream.Close();

                // On failure the version is lowered and the load is tried again, so a file written
                // with an older enemy layout can still load. With version 1 there is one retry at
                // 0, and below 0 it stops. The lowered version is put back afterwards.
                version--;
                if (version >= 0)
                    LoadGame(localPath);
                version++;
            }
        }
    }

    /// <summary>
    /// Empties both the temporal store and the persistent progress; currentSave is left untouched.
    /// </summary>
    public static void ClearAllData()
    {
        temporalObjects.Clear();
        temporalStrings.Clear();
        temporalVec2s.Clear();
        temporalVec3s.Clear();

        flags.Clear();
        keys.Clear();
        enemiesDead.Clear();
        interactablesUsed.Clear();
    }

    /// <summary>
    /// Header at the start of every save file: the date, scene name, play time and a PNG
    /// screenshot, which is enough to list saves without reading the rest.
    /// </summary>
    public struct SaveMetadata
    {
        public string localPath;
        public DateTime date;
        public string scene;
        public double playTimeSeconds;
        public Texture2D screenshot;

        /// <summary>
        /// Captures the current moment, the active scene, the play time from the given
        /// SystemManager and the camera's current texture.
        /// </summary>
        public SaveMetadata(SystemManager system)
        {
            date = DateTime.Now;
            scene = SceneManager.GetActiveScene().name;
            playTimeSeconds = system.playTimeSeconds;
            localPath = string.Empty;
            screenshot = CameraPixelPerfect.Instance.screenTexture2D;
        }

        public SaveMetadata(BinaryReader reader)
        {
            date = DateTime.FromBinary(reader.ReadInt64());
            scene = reader.ReadString();
            playTimeSeconds = reader.ReadDouble();
            localPath = string.Empty;
            // The 256 by 144 size is only a starting size, because LoadImage resizes the texture
            // to the PNG's own dimensions.
            screenshot = new Texture2D(256, 144);
            // The PNG is stored as an Int32 byte count followed by the bytes, as GetBytesData
            // writes it.
            screenshot.LoadImage(reader.ReadBytes(reader.ReadInt32()));
        }

        public override string ToString()
        {
            return date.ToString();
        }

        /// <summary>
        /// Writes the fields in the order the reader constructor reads them. The PNG is encoded
        /// from CameraPixelPerfect's texture at the time of the call, not from the screenshot
        /// field.
        /// </summary>
        public void GetBytesData(BinaryWriter writer)
        {
            writer.Write(date.ToBinary());
            writer.Write(scene);
            writer.Write(playTimeSeconds);
            byte[] sBytes = CameraPixelPerfect.Instance.screenTexture2D.EncodeToPNG();
            writer.Write(sBytes.Length);
            writer.Write(sBytes);
        }
    }

    /// <summary>
    /// Record of one dead enemy: an index, the position and angle of its death, and the drops it
    /// left. droppedObjects holds saved drop indexes, while droppedObjectsRefs maps indexes to
    /// objects that are still live in the scene.
    /// </summary>
    public struct EnemiesData
    {
        public int deadIndex;
        public Vector2 deathPosition;
        public float zAngle;
        public Dictionary<int, GameObject> droppedObjectsRefs;
        public List<int> droppedObjects;

        public EnemiesData(BinaryReader reader, int version)
        {
            deadIndex = reader.ReadInt32();
            deathPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            zAngle = reader.ReadSingle();


            droppedObjects = new List<int>();
            droppedObjectsRefs = new Dictionary<int, GameObject>();

            // Records read with version 0 carry no drop list, so droppedObjects stays empty.
            if (version > 0)
            {
                int c = reader.ReadInt32();
                // The exception reaches LoadGame's catch block, like any other read error.
                if (c > 256) // self-explanatory. This is done for security reasons
                    throw new Exception("Bad save");

                while (c > 0)
                {
                    c--;
                    droppedObjects.Add(reader.ReadInt32());
                }
            }
        }

        public void GetBytesData(BinaryWriter writer)
        {
            writer.Write(deadIndex);
            writer.Write(deathPosition.x);
            writer.Write(deathPosition.y);
            writer.Write(zAngle);
            if (droppedObjects == null)
                droppedObjects = new List<int>();

            // The keys of drops that still exist are written beside the stored indexes; the refs
            // stay, so a drop taken after this save is left out of the next one.
            var written = new List<int>(droppedObjects);

            if (droppedObjectsRefs != null)
            {
                foreach (KeyValuePair<int, GameObject> item in droppedObjectsRefs)
                    if (item.Value != null)
                        written.Add(item.Key);
                // The count goes before the indexes, matching the reader constructor's
                // count-then-Int32 loop.
                writer.Write(written.Count);
                foreach (int o in written)
                    writer.Write(o);
            }
        }

        /// <summary>
        /// Moves the indexes of drops whose objects still exist into droppedObjects, then empties
        /// the ref map. Both collections are reference types, so this works even when it is called
        /// on a copy of the struct.
        /// </summary>
        public void GetDroppedObjectsIndex()
        {
            if (droppedObjectsRefs != null)
            {
                foreach (KeyValuePair<int, GameObject> item in droppedObjectsRefs)
                {
                    if (item.Value != null)
                        droppedObjects.Add(item.Key);
                }
                droppedObjectsRefs.Clear();
            }
        }
    }
}
