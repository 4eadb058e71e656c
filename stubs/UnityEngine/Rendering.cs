// Stand-in for the Unity engine: rendering, textures, meshes, cameras, lights, particles, audio, UnityEngine.UI, Analytics and CrashLog
// hold their values and draw, play or send nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum AnisotropicFiltering { Disable, Enable }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default }
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class Texture : Object
    {
        public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, _pixels.Length); i++) _pixels[i] = colors[i]; }
        public void Apply() { }

        /// <summary>Reads the size from a PNG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            _pixels = new Color[width * height];
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }
        public bool IsCreated() => true;
    }

    public class Sprite : Object
    {
        public Rect rect, textureRect;
        public float pixelsPerUnit = 100f;
        public Texture2D texture;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> _props = new System.Collections.Generic.Dictionary<string, object>();
        public Material(Shader shader) { }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => _props.TryGetValue("_Color", out object c) ? (Color)c : Color.white; set => SetColor("_Color", value); }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public Texture GetTexture(string name) => _props.TryGetValue(name, out object t) ? t as Texture : null;
        public void SetColor(string name, Color value) { _props[name] = value; }
        public bool SetPass(int pass) => true;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; colors = new Color[0]; uv = new Vector2[0]; triangles = new int[0]; }
        public void MarkDynamic() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public int sortingOrder, sortingLayerID;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        // A new sprite renderer draws with the default sprite material, as Unity's does.
        public SpriteRenderer() { sharedMaterial = new Material((Shader)null) { name = "Sprites-Default" }; }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cameras.FirstOrDefault();
            }
        }
        public int cullingMask = -1;
        public float fieldOfView = 60f, orthographicSize = 5f;
        public bool orthographic = true;
        public RenderTexture targetTexture;
        public Color backgroundColor = Color.black;

        float HalfHeight(float z) => orthographic ? orthographicSize : Math.Abs(z) * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float Aspect => targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float h = HalfHeight(p.z), w = h * Aspect;
            return transform.position + new Vector3((p.x * 2 - 1) * w, (p.y * 2 - 1) * h, p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            float h = HalfHeight(d.z), w = h * Aspect;
            return new Vector3(d.x / w / 2 + 0.5f, d.y / h / 2 + 0.5f, d.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
    }

    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public int cullingMask = -1;
    }

    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Emit(int count) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }

    public class GUI
    {
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = Color.white;
        public static float ambientIntensity = 1f;
    }

    public class AudioClip : Object
    {
        float[] _data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float minDistance = 1f, maxDistance = 500f, spatialBlend, volume = 1f, pitch = 1f, time;
        public AudioRolloffMode rolloffMode;
        public bool playOnAwake = true, loop;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}

namespace UnityEngine.UI
{
    using System.Collections.Generic;

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }

    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;
        public void ClearOptions() { options.Clear(); value = 0; }
    }
}

namespace UnityEngine.Analytics
{
    using System.Collections.Generic;

    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Sends nothing: the stand-in has no analytics service.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        /// <summary>Reports nothing: the stand-in has no crash service.</summary>
        public static void Init(string cloudProjectId, string appVersion = "", string userId = "") { }
    }
}

namespace UnityEngine
{
    public class MovieTexture : Texture
    {
        public bool loop;
        public AudioClip audioClip;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
    }

    public class BitStream { }

    public struct NetworkMessageInfo { }
}
