// Stand-in for the Unity engine: assets from Assets/Resources, scenes and the nav mesh.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>Host side: a text asset read from a file, named after it.</summary>
        public static TextAsset FromFile(string path)
        {
            return new TextAsset(File.ReadAllBytes(path)) { name = Path.GetFileNameWithoutExtension(path) };
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".yaml" };

        static string Find(string path, string[] extensions)
        {
            var root = Path.Combine(Application.dataPath, "Resources");
            foreach (var ext in extensions)
            {
                var file = Path.Combine(root, path + ext);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string file;
            if (type == typeof(Sprite))
            {
                file = Find(path, new[] { ".png" });
                if (file == null) return null;
                var tex = Texture2D.FromFile(file);
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = tex.name;
                return sprite;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Object))
            {
                file = Find(path, new[] { ".png" });
                if (file != null) return Texture2D.FromFile(file);
                if (type != typeof(Object)) return null;
            }
            file = Find(path, TextExtensions);
            return file == null ? null : TextAsset.FromFile(file);
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // The request is created already finished, with the asset loaded on the spot and
            // isDone true; in Unity, LoadAsync loads over later frames, so isDone may start false.
            return new ResourceRequest { asset = Load(path), isDone = true };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // This collects garbage at once and hands back a finished operation; Unity's
            // UnloadUnusedAssets does its work asynchronously, with the operation done only later.
            GC.Collect();
            return new AsyncOperation { isDone = true };
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static AsyncOperation s_Pending;

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.ActiveScene, buildIndex = Engine.SceneNames.IndexOf(Engine.ActiveScene) };
        }

        /// <summary>Replaces the scene at the end of this frame.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName, 0); }

        public static void LoadScene(int buildIndex) { LoadScene(Engine.SceneNames[buildIndex]); }

        /// <summary>Replaces the scene a frame later; the operation is done once it has loaded.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            s_Pending = new AsyncOperation();
            Engine.RequestScene(sceneName, 1);
            return s_Pending;
        }

        internal static void CompletePending()
        {
            if (s_Pending != null) s_Pending.isDone = true;
            s_Pending = null;
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    /// <summary>A nav mesh that covers everything: paths go straight, samples are the point itself.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Both maxDistance and areaMask are ignored, so this never returns false. Unity returns
        /// false when no nav mesh point lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }
}
