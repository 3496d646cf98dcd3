/*
 * Answers which surface type lies under a world position, for choosing footstep sounds. The map is
 * a dictionary of square chunks keyed by an integer built from chunk coordinates, and each chunk
 * stores one byte per cell that is cast to CellType. Awake sets the static Instance and loads the
 * map from the savedMap binary asset. The static TryGetStepTypeAt lets callers query without first
 * checking for an instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class StepSoundManager : MonoBehaviour
{
    public static StepSoundManager Instance { get; private set; }
    public Dictionary<int, Chunk> map;
    public TextAsset savedMap;

    public float chunkSize = 5.12f;
    public int chunkResolution = 32;
    public enum CellType { Grass, Dirt, Wood, Rock, Gravel, Carpet,
        Grass2, Wood2, Wood3, Grit, Tatami }

    public void Awake()
    {
        Instance = this;
        if (map != null && savedMap != null)
        {
            // A saved map whose asset name does not contain the active scene's name is dropped, so
            // LoadMap then builds an empty map.
            if (!savedMap.name.Contains(SceneManager.GetActiveScene().name))
            {
                map = null;
                savedMap = null;
            }
        }
        if (map == null)
        {
            LoadMap();
        }
    }

    public class Chunk
    {
        public byte[] cells;
        public int size;
        public Chunk(int size)
        {
            cells = new byte[size * size];
            this.size = size;
        }
        /// <summary>
        /// Cells are stored column by column at index x * size + y, so in a 32-cell chunk (2, 3) is
        /// cells[67].
        /// </summary>
        public byte Get(int x, int y)
        {
            return cells[x * size + y];
        }
        public void Set(int x, int y, byte b)
        {
            cells[x * size + y] = b;
        }
    }

    public int GetPositionID(Vector2 position)
    {
        var chunkPos = GetPositionChunk(position);
        return GetChunkID(chunkPos);
    }
    public int GetChunkID(int[] xy) // xy is chunk indexing
    {
        // Packs chunk coordinates as x * 10000 + y; for example chunk (3, 7) becomes 30007.
        return xy[0] * 10000 + xy[1];
    }
    public int[] GetPositionChunk(Vector2 position) // returns x, y chunk coord
    {
        return new int[] {
            Mathf.RoundToInt(position.x / chunkSize),
            Mathf.RoundToInt(position.y / chunkSize),
        };
    }
    public Vector2 GetChunkWorldPosition(int[] xy)
    {
        return GetChunkWorldPosition(xy[0], xy[1]);
    }
    public Vector2 GetChunkWorldPosition(int x, int y)
    {
        return new Vector2(x * chunkSize, y * chunkSize);
    }

    public static CellType TryGetStepTypeAt(Vector2 position)
    {
        if (Instance != null)
        {
            return Instance.GetStepTypeAt(position);
        }
        return CellType.Wood;
    }
    public CellType GetStepTypeAt(Vector2 position)
    {
        int chunkID = GetPositionID(position);
        map.TryGetValue(chunkID, out Chunk chunk);
        if (chunk == null)
        {
            if (InteriorVisibilityManager.Instance == null)
            {
                return CellType.Grass;
            }
            return CellType.Wood;
        }

        var size = chunk.size;
        float x = 0.5f;
        float y = 0.5f;
        // GetPositionChunk rounds, so chunk k spans (k - 0.5) to (k + 0.5) times chunkSize. The
        // 0.5 offset therefore puts that chunk's lower edge at a whole number before Frac and the
        // scaling by the chunk's own size.
        int xInCell = Mathf.FloorToInt((position.x / chunkSize + x).Frac() * size);
        int yInCell = Mathf.FloorToInt((position.y / chunkSize + y).Frac() * size);

        return (CellType)chunk.Get(xInCell, yInCell);
    }

    public void LoadMap()
    {
        map = new Dictionary<int, Chunk>();
        if (savedMap == null)
        {
            return;
        }

        Stream fs = new MemoryStream(savedMap.bytes);
        using (var sr = new BinaryReader(fs))
        {
            // The format is an int32 chunk count, then for each chunk an int32 ID, an int32 side
            // length and side-squared cell bytes. Duplicate IDs are read but not added, so reading
            // continues until chunkCount distinct IDs exist.
            int chunkCount = sr.ReadInt32();
            while (map.Count < chunkCount)
            {
                int chunkID = sr.ReadInt32();
                int chunkSize = sr.ReadInt32();
                Chunk chunk = new Chunk(chunkSize);
                chunk.cells = sr.ReadBytes(chunkSize * chunkSize);
                if (!map.ContainsKey(chunkID))
                    map.Add(chunkID, chunk);
            }
        }
    }
}
