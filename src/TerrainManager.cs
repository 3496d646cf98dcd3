/*
 * Streams a tiled 2D terrain map around the player. A grid cell gets an empty piece object when
 * the player comes within renderDistance, each of the cell's layer images is loaded asynchronously
 * from Resources onto its own quad, and the piece is destroyed once the player is far enough away.
 * Awake turns the paths in files into a table of layers per cell, and Start runs three coroutines
 * that share the pieces grid and two lists. TerrainLoader creates pieces and queues loads,
 * AsyncPieceLoad builds quads from the finished loads, and TerrainEraser removes distant pieces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using System.IO;

public class TerrainManager : MonoBehaviour
{
    public MeshRenderer waterRenderer;

    public Material waterMaterial;
    public Material underWaterMaterial;
    /// <summary>
    /// A copy of the water material taken in Awake, used on quit to restore any property that was
    /// changed on the shared waterMaterial during play.
    /// </summary>
    Material originalWaterMaterial;
    public Transform playerTransform;
    public GameObject piecePrefab;
    public int mapWidth;
    public int mapHeight;

    public float quadSize = 5.12f;

    public float renderDistance = 10.24f;

    public int waterLayer = 5;

    public static TerrainManager Instance { get; set; }

    /// <summary>
    /// Indexed by grid cell; null means no piece exists there, and only then does TerrainLoader
    /// create one.
    /// </summary>
    GameObject[,] pieces;

    List<MeshRenderer> waterRenderers = null;

    public string[] files;

    public Dictionary<uint, List<PieceLayerData>> pathList;

    List<PieceLayerLoader> piecesLoading;
    List<GameObject> piecesActive;

    private void Awake()
    {
        Instance = this;
        RemoveChildren();
        originalWaterMaterial = new Material(waterMaterial);
        waterRenderers = new List<MeshRenderer>
        {
            waterRenderer
        };
        piecesLoading = new List<PieceLayerLoader>();
        piecesActive = new List<GameObject>();
        // Builds the table from files as it is already set, since GetPiecePaths is not called
        // here.
        CreatePieceList();
    }

    public bool IsFinishedLoading()
    {
        return piecesLoading.Count <= 0;
    }

    public void RemoveChildren()
    {
        while (transform.childCount > 0)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }
    }

    public uint GetPieceID(int x, int y)
    {
        // Packs x into the upper 16 bits and adds y, so (3, 7) gives 196615. Distinct cells get
        // distinct IDs only while y stays within 0 to 65535.
        return (uint)((x << 16) + y);
    }

    public List<MeshRenderer> GetWaterRenderers()
    {
        return waterRenderers;
    }

    public void GetPiecePaths()
    {
        files = Directory.GetFiles(Application.dataPath + "/Resources", "zonepiece_*.png", SearchOption.AllDirectories);
        for (int i = 0; i < files.Length; i++)
        {
            // Keeps the part after "Resources/" (9 letters plus the slash) and before the
            // extension, the form that Resources loading expects:
            // ".../Resources/Terrain/zonepiece_3_7_2.png" becomes "Terrain/zonepiece_3_7_2".
            int start = files[i].IndexOf("Resources") + 10;
            int end = files[i].IndexOf(".png");
            string str = files[i].Substring(start, end - start);
            str = str.Replace("\\", "/");
            files[i] = str;
        }
    }

    public void CreatePieceList()
    {
        pathList = new Dictionary<uint, List<PieceLayerData>>();

        for (int i = 0; i < files.Length; i++)
        {
            // Splits the path at its first three underscores, so no folder name before the file
            // may contain one. "zonepiece_3_7_2" gives x 3, y 7 and layer 2, and a part that is
            // not a number makes int.Parse throw.
            int firstUnderscore = files[i].IndexOf('_');
            int secondUnderscore = files[i].IndexOf('_', firstUnderscore + 1);
            int thirdUnderscore = files[i].IndexOf('_', secondUnderscore + 1);

            int pieceX = int.Parse(files[i].Substring(firstUnderscore + 1, secondUnderscore - firstUnderscore - 1));
            int pieceY = int.Parse(files[i].Substring(secondUnderscore + 1, thirdUnderscore - secondUnderscore - 1));
            int layer = int.Parse(files[i].Substring(thirdUnderscore + 1));
            uint pieceID = GetPieceID(pieceX, pieceY);
            if (!pathList.ContainsKey(pieceID))
            {
                pathList.Add(pieceID, new List<PieceLayerData>());
            }
            pathList[pieceID].Add(new PieceLayerData(layer, pieceX, pieceY, files[i]));
        }
    }

    void Start()
    {
        pieces = new GameObject[mapWidth, mapHeight];
        StartCoroutine(AsyncPieceLoad());
        StartCoroutine(TerrainLoader());
        StartCoroutine(TerrainEraser());
    }

    private void Update()
    {
        // Destroyed renderers compare equal to null and are dropped, with i stepped back so the
        // next entry is not skipped.
        for (int i = 0; i < waterRenderers.Count; i++)
        {
            var mRend = waterRenderers[i];
            if (mRend == null)
            {
                waterRenderers.RemoveAt(i);
                i--;
            }
        }
    }

    Vector3 GetWorldPosition(int x, int y)
    {
        int newX = x;
        // Rows count downward: row y sits at world y = (mapHeight - y) * quadSize. With mapHeight
        // 100 and quadSize 5.12, cell (2, 10) is at (10.24, 460.8, 0).
        int newY = mapHeight - y;
        return new Vector3(newX * quadSize, newY * quadSize, 0);
    }

    Vector2 GetMapPosition(Vector3 pos)
    {
        // Inverts GetWorldPosition with flooring, so world y 460.8 gives row 100 - 90 = 10.
        return new Vector2(Mathf.Floor(pos.x / quadSize), Mathf.Floor(mapHeight - pos.y / quadSize));
    }

    bool IsWithinRange(int x, int y)
    {
        if (x < 0 || y < 0 || x >= mapWidth || y >= mapHeight)
        {
            return false;
        }
        return Vector3.Distance(GetWorldPosition(x, y), playerTransform.position) <= renderDistance;
    }
    bool IsWithinRange(Vector3 pos, float rendDistOffset = 0)
    {
        // The eraser passes an extra 15.36, so a piece is destroyed only well beyond the distance
        // at which it was created.
        return Vector3.Distance(pos, playerTransform.position) <= renderDistance + rendDistOffset;
    }

    public IEnumerator TerrainLoader()
    {
        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();
        // The loader waits while more than this many loads are pending, so at most two are pending
        // just after one is queued.
        const int maxPiecesWait = 1;
        while (Application.isPlaying || Application.isEditor)
        {
            Vector2 playerPos = GetMapPosition(playerTransform.position);

            // Scans a square of cells around the player, then IsWithinRange trims it to a circle.
            // renderDistance 10.24 and quadSize 5.12 give 2 cells, so from cell (10, 10) the scan
            // covers columns and rows 8 to 12.
            float rendDist = renderDistance / quadSize;
            int startX = Mathf.Max(Mathf.RoundToInt(playerPos.x - rendDist), 0);
            int startY = Mathf.Max(Mathf.RoundToInt(playerPos.y - rendDist), 0);
            int maxX = Mathf.Min(Mathf.RoundToInt(playerPos.x + rendDist) + 1, mapWidth);
            int maxY = Mathf.Min(Mathf.RoundToInt(playerPos.y + rendDist) + 1, mapHeight);

            for (int x = startX; x < maxX; x++)
            {
                for (int y = startY; y < maxY; y++)
                {
                    // Yields once more than 3 ms have passed in this frame, keeping each frame's
                    // scan short.
                    if (timer.ElapsedMilliseconds > 3)
                    {
                        timer.Reset();
                        yield return null;
                        timer.Start();
                    }

                    var piece = pieces[x, y];
                    if (IsWithinRange(x, y) && piece == null)
                    {
                        piece = new GameObject();
                        piece.transform.position = GetWorldPosition(x, y);
                        pieces[x, y] = piece;
                        piece.transform.parent = transform;
                        piece.name = "Piece " + x + " " + y;

                        piecesActive.Add(piece);

                        List<PieceLayerData> pieceLayers;
                        // A cell without any image still gets an empty piece, so it is not
                        // revisited until it is erased.
                        if (pathList.TryGetValue(GetPieceID(x, y), out pieceLayers))
                        {
                            for (int i = 0; i < pieceLayers.Count; i++)
                            {
                                while (piecesLoading.Count > maxPiecesWait || timer.ElapsedMilliseconds > 3)
                                {
                                    timer.Reset();
                                    yield return null;
                                    timer.Start();
                                }
                                ResourceRequest texture = Resources.LoadAsync(pieceLayers[i].path);
                                piecesLoading.Add(new PieceLayerLoader(piece, pieceLayers[i].layer, texture));
                            }
                        }
                    }
                }
            }
            // One scan a frame at most, so a short or empty scan does not spin without yielding.
            timer.Reset();
            yield return null;
            timer.Start();
        }
    }
    public IEnumerator AsyncPieceLoad()
    {
        while (Application.isPlaying || Application.isEditor)
        {
            for (int i = 0; i < piecesLoading.Count; i++)
            {
                PieceLayerLoader piece = piecesLoading[i];
                if (piece.loader.isDone)
                {
                    var texture = piece.loader.asset as Texture2D;
                    if (texture != null)
                    {
                        // The piece may have been erased while its texture loaded, and the texture
                        // is then dropped.
                        if (piece.root != null)
                        {
                            GameObject overPiece = Instantiate(piecePrefab);
                            overPiece.name = piece.layer.ToString();
                            MeshRenderer mRend = overPiece.GetComponent<MeshRenderer>();
                            // The water layer uses the shared water material and is tracked in
                            // waterRenderers. Layers below it use underWaterMaterial, and layers
                            // above it keep the prefab's material.
                            if (piece.layer == waterLayer)
                            {
                                mRend.sharedMaterial = waterMaterial;
                                waterRenderers.Add(mRend);
                            }
                            else
                            if (piece.layer < waterLayer)
                            {
                                mRend.material = underWaterMaterial;
                            }
                            overPiece.transform.parent = piece.root.transform;
                            overPiece.transform.localPosition = Vector3.zero;
                            // Each layer moves 0.01 further toward negative z per layer number, so
                            // layer 3 sits at -0.03 relative to its piece.
                            overPiece.transform.position += Vector3.forward * (-piece.layer * 0.01f);

                            // Copies the material before setting the texture, so the texture is
                            // not written into the shared material.
                            var material = new Material(mRend.sharedMaterial);
                            material.mainTexture = texture;
                            mRend.sharedMaterial = material;

                            // Builds at most one quad a frame. Meanwhile the list is only appended
                            // to, so index i still refers to this request afterwards.
                            yield return null;
                        }
                    }
                    // Every finished request leaves the list, including ones with no texture or no
                    // piece, which lets TerrainLoader queue more.
                    piecesLoading.RemoveAt(i);
                    i--;
                }
            }
            yield return null;
        }
    }

    public IEnumerator TerrainEraser()
    {
        int count = 0;
        int erased = 0;
        while (Application.isPlaying || Application.isEditor)
        {
            for (int i = 0; i < piecesActive.Count; i++)
            {
                GameObject go = piecesActive[i];
                // The grid cell is cleared along with the piece, so TerrainLoader creates the
                // piece again when the player returns.
                if (!IsWithinRange(go.transform.position, 15.36f))
                {
                    var t = GetMapPosition(go.transform.position);
                    pieces[(int)t.x, (int)t.y] = null;
                    piecesActive.RemoveAt(i);
                    Destroy(go);
                    i--;
                    erased++;
                }
                count++;
                // Yields after every 26 pieces checked; the count carries over from one pass to
                // the next.
                if (count > 25)
                {
                    count = 0;
                    yield return null;
                }
            }
            // Once more than 40 pieces have been erased since the last unload, assets that are no
            // longer referenced are unloaded.
            if (erased > 40)
            {
                Resources.UnloadUnusedAssets();
                erased = 0;
            }
            yield return null;
        }

    }
    private void OnApplicationQuit()
    {
        waterMaterial.CopyPropertiesFromMaterial(originalWaterMaterial);
    }

}
