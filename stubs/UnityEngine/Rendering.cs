// A stand-in for the Unity engine: camera, meshes, materials, textures, sprites, fonts,
// resources and sound. Meshes keep their data, textures and sounds their size; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { SolidColor = 2 }

    /// <summary>An orthographic camera looking down +z at the screen.</summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public bool allowMSAA { get; set; }

        // pixels per world unit: the view is 2 * orthographicSize high
        float Scale => Screen.height / (2f * orthographicSize);

        /// <summary>
        /// The projection is always orthographic and ignores the camera's rotation, even when
        /// orthographic is false, whereas Unity uses a perspective projection in that case.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var d = position - transform.position;
            return new Vector3(Screen.width / 2f + d.x * Scale, Screen.height / 2f + d.y * Scale, d.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var at = transform.position;
            return new Vector3(at.x + (position.x - Screen.width / 2f) / Scale, at.y + (position.y - Screen.height / 2f) / Scale, at.z + position.z);
        }
    }

    public sealed class Mesh : Object
    {
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Color32[] colors32 { get; private set; } = new Color32[0];
        public Vector2[] uv { get; private set; } = new Vector2[0];
        public int[] triangles { get; private set; } = new int[0];

        public void MarkDynamic() { }

        public void Clear()
        {
            vertices = new Vector3[0];
            colors32 = new Color32[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        /// <summary>
        /// The channel is ignored, so any channel lands in uv, whereas in Unity only channel 0 is
        /// uv.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        /// <summary>
        /// The submesh and calculateBounds are ignored, so bounds keeps whatever was last set,
        /// whereas Unity recalculates it when calculateBounds is true.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => this.triangles = triangles.ToArray();
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Shader : Object { }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
        }

        public Texture mainTexture { get; set; }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels32(Color32[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Left, bottom, right, top edges that do not stretch, in pixels.</summary>
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, border = border };
    }

    public sealed class Font : Object { }

    public static class Resources
    {
        static readonly Font builtin = new Font { name = "LegacyRuntime" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>An asset the game ships in its Resources folder, beside the program; null when
        /// there is none. Shaders are read from their .shader file.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out var asset)) {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".shader");
                // Only a .shader file is looked for, so a texture, font or any other asset comes
                // back null, whereas Unity would load it.
                if (File.Exists(file)) asset = new Shader { name = Regex.Match(File.ReadAllText(file), "Shader\\s*\"([^\"]*)\"").Groups[1].Value };
                loaded[path] = asset;
            }
            return asset as T;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object =>
            path == "LegacyRuntime.ttf" ? builtin as T : null;
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };

        /// <summary>
        /// The samples are discarded and true is returned regardless, whereas Unity stores them in
        /// the clip.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples) => true;
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public void Play() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public sealed class AudioListener : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt32 }
}
