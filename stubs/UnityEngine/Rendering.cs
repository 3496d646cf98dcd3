// Stand-in for the Unity engine: pictures, cameras, renderers and materials. Nothing is drawn;
// textures hold real pixels, and PNG goes through the BigGustave package.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, Default = 7, RGHalf = 13 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color[] m_Pixels;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }

        internal void Resize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(0.8f, 0.8f, 0.8f, 0.8f);
        }

        internal static Texture2D FromFile(string path)
        {
            var tex = new Texture2D(1, 1);
            tex.LoadImage(File.ReadAllBytes(path));
            tex.name = Path.GetFileNameWithoutExtension(path);
            return tex;
        }

        public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }

        public void SetPixel(int x, int y, Color c) { m_Pixels[y * m_Width + x] = c; }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return block;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data specified to be set.");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        /// <summary>Copies pixels from the active render texture into this one.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx < src.m_Width && sy < src.m_Height && dx < m_Width && dy < m_Height)
                        m_Pixels[dy * m_Width + dx] = src.m_Pixels[sy * src.m_Width + sx];
                }
        }

        /// <summary>
        /// This does nothing here, where Unity uploads the changed pixels to the GPU; reads in this
        /// stub see SetPixel changes at once without it.
        /// </summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>PNG bytes of the texture; rows run top to bottom in the file, bottom to top in Unity.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var builder = PngBuilder.Create(tex.width, tex.height, true);
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = tex.m_Pixels[(tex.height - 1 - y) * tex.width + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, y);
                }
            using (var ms = new MemoryStream())
            {
                builder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Reads PNG bytes into the texture, resizing it to the picture.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            Png png;
            // Only PNG decodes here, so JPG bytes, which Unity's LoadImage also accepts, return
            // false and leave the texture unchanged.
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            tex.Resize(png.Width, png.Height);
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    var p = png.GetPixel(x, y);
                    tex.m_Pixels[(png.Height - 1 - y) * png.Width + x] = new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255);
                }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Resize(width, height);
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.name };
        }
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        /// <summary>
        /// Every name gives a new shader here, unlike Unity, which returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }

        /// <summary>Host side: a global that a shader would read.</summary>
        public static object GetGlobal(string name) { return s_Globals.TryGetValue(name, out var v) ? v : null; }
    }

    public class Material : Object
    {
        internal Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = new Dictionary<string, object>(source.m_Values);
        }

        /// <summary>Every value set on the material, for the host's text screen.</summary>
        public IDictionary<string, object> values { get { return m_Values; } }

        T Get<T>(string name) { return m_Values.TryGetValue(name, out var v) && v is T t ? t : default(T); }

        public float GetFloat(string name) { return Get<float>(name); }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var kv in mat.m_Values) m_Values[kv.Key] = kv.Value;
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
    }

    public static class Gizmos
    {
        /// <summary>Editor only: draws nothing at play time.</summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Graphics
    {
        /// <summary>Copies the source picture into the destination (the screen when null), scaled.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat = null)
        {
            // The material is ignored and a null destination copies nothing, where Unity draws
            // through the material's shader and blits to the screen when dest is null.
            if (source == null || dest == null || source.m_Pixels == null) return;
            for (int y = 0; y < dest.m_Height; y++)
                for (int x = 0; x < dest.m_Width; x++)
                    dest.m_Pixels[y * dest.m_Width + x] = source.m_Pixels[(y * source.m_Height / dest.m_Height) * source.m_Width + x * source.m_Width / dest.m_Width];
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1;
    }

    public class Renderer : Behaviour
    {
        [NonSerialized] bool m_Visible;
        public Material sharedMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !m_OwnMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    m_OwnMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_OwnMaterial = true; }
        }

        [NonSerialized] bool m_OwnMaterial;

        public bool isVisible { get { return m_Visible; } }

        internal override void OnAttached() { Camera.s_Renderers.Add(this); }

        internal void UpdateVisibility(Camera cam)
        {
            // Only the main camera's view counts, judged from its position and projection with
            // half a unit of slack, while Unity counts a renderer visible when any camera, the
            // Scene view included, sees its bounds.
            bool visible = cam != null && enabled && gameObject.activeInHierarchy && cam.Sees(transform.position);
            if (visible == m_Visible) return;
            m_Visible = visible;
            gameObject.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible");
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        internal static readonly List<Renderer> s_Renderers = new List<Renderer>();
        internal static readonly List<Camera> s_Cameras = new List<Camera>();

        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public RenderTexture targetTexture;
        [NonSerialized] Matrix4x4? m_Projection;

        public static Camera main
        {
            get
            {
                foreach (var c in s_Cameras)
                    if (!c.m_Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float aspect
        {
            get { return targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height; }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return m_Projection ?? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane); }
            set { m_Projection = value; }
        }

        public void ResetProjectionMatrix() { m_Projection = null; }

        internal override void OnAttached() { s_Cameras.Add(this); }

        float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>
        /// The conversion assumes an orthographic camera with no rotation and ignores a
        /// projectionMatrix that was set, where Unity's conversion uses the camera's full transform
        /// and projection, perspective included.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / PixelWidth - 0.5f) * 2 * orthographicSize * aspect,
                               c.y + (p.y / PixelHeight - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * PixelWidth,
                               ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * PixelHeight, p.z - c.z);
        }

        internal bool Sees(Vector3 p)
        {
            // The view's half extents come from the projection in force, as OnPreCull may have set it.
            var c = transform.position;
            var m = projectionMatrix;
            return Mathf.Abs(p.x - c.x) <= 1 / m.m00 + 0.5f && Mathf.Abs(p.y - c.y) <= 1 / m.m11 + 0.5f;
        }

        /// <summary>Runs the camera's render callbacks; the picture is its target cleared to black.</summary>
        public void Render()
        {
            gameObject.SendMessage("OnPreCull");
            gameObject.SendMessage("OnPreRender");
            var image = new RenderTexture((int)PixelWidth, (int)PixelHeight, 0);
            for (int i = 0; i < image.m_Pixels.Length; i++) image.m_Pixels[i] = Color.black;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                if (!mb.enabled || Messages.Find(mb.GetType(), "OnRenderImage") == null) continue;
                var dest = new RenderTexture(image.width, image.height, 0);
                Messages.CallWith(mb, "OnRenderImage", image, dest);
                image = dest;
            }
            if (targetTexture != null) Graphics.Blit(image, targetTexture);
        }

        internal static void RenderFrame()
        {
            s_Cameras.RemoveAll(c => c.m_Destroyed);
            s_Renderers.RemoveAll(r => r.m_Destroyed);
            var cam = main;
            if (cam == null) foreach (var r in s_Renderers.ToArray()) r.UpdateVisibility(null);
            foreach (var c in s_Cameras.ToArray())
                if (c.isActiveAndEnabled)
                {
                    c.gameObject.SendMessage("OnPreCull");
                    // Visibility is decided between OnPreCull and OnPreRender, as Unity culls there.
                    if (c == cam) foreach (var r in s_Renderers.ToArray()) r.UpdateVisibility(cam);
                    c.gameObject.SendMessage("OnPreRender");
                    foreach (var mb in c.GetComponents<MonoBehaviour>())
                        if (mb.enabled && Messages.Find(mb.GetType(), "OnRenderImage") != null)
                            Messages.CallWith(mb, "OnRenderImage", ScreenImage, null);
                }
        }

        static RenderTexture s_Screen;

        static RenderTexture ScreenImage
        {
            // OnRenderImage gets a fixed 16 by 9 source here, kept across frames and cameras,
            // where Unity hands over an image the size of the screen.
            get { return s_Screen ?? (s_Screen = new RenderTexture(16, 9, 0)); }
        }
    }

    public class ParticleSystem : Component
    {
        internal static readonly List<ParticleSystem> s_Systems = new List<ParticleSystem>();

        public float duration = 1;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Time;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public void Play() { m_Playing = true; m_Paused = false; m_Time = 0; }
        public void Pause() { m_Paused = true; }
        public void Stop() { m_Playing = false; m_Paused = false; }

        internal override void OnAttached() { s_Systems.Add(this); }

        internal override void OnActiveChanged(bool active)
        {
            if (active && playOnAwake && !m_Playing) Play();
            if (!active) Stop();
        }

        internal static void StepAll(float dt)
        {
            s_Systems.RemoveAll(p => p.m_Destroyed);
            foreach (var p in s_Systems)
                if (p.isPlaying && (p.m_Time += dt) >= p.duration && !p.loop) p.m_Playing = false;
        }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>The value at time, straight between keys and held past the ends.</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    // This interpolates along a straight line, where Unity eases between keys
                    // using each key's tangents, so curves with non-zero tangents give other
                    // values.
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }
}
