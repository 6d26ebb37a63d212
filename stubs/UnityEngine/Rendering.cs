// Stand-in of the Unity engine: materials, renderers, terrain, cameras and textures, written from the callers in src/.
// Not a renderer: an orthographic camera colours each pixel from the nearest mesh under it.
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new Shader, even for a name that matches no shader, whereas Unity
        /// returns null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; colors = new Dictionary<string, Color>(source.colors); }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        /// <summary>
        /// The getter returns a copy of the shared array without instancing anything. Unity's
        /// Renderer.materials instead gives this renderer its own copies of the materials.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var m = (Material[])_materials.Clone();
                if (m.Length == 0) m = new Material[1];
                m[0] = value;
                _materials = m;
            }
        }

        // The first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                var m = sharedMaterial;
                if (m != null && m.owner != this) sharedMaterial = m = new Material(m) { name = m.name + " (Instance)", owner = this };
                return m;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public bool loop { get; set; }

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var p = new Vector3[value];
                System.Array.Copy(_positions, p, System.Math.Min(value, _positions.Length));
                _positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            var p = (Vector3[])_positions.Clone();
            p[index] = position;
            _positions = p;
        }

        public Vector3 GetPosition(int index) => _positions[index];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// This returns the shared mesh itself, while Unity's MeshFilter.mesh instantiates a copy
        /// of the mesh owned by this filter.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Terrain : Component
    {
        public TerrainData terrainData { get; set; }
    }

    public class TerrainData : Object
    {
        private float[,,] _alphamaps;

        public Vector3 size { get; set; }
        public int alphamapWidth { get; set; } = 512;
        public int alphamapHeight { get; set; } = 512;
        public int alphamapLayers { get; set; } = 1;

        // [row (z), column (x), layer]; a new map has full weight on layer 0.
        private float[,,] Alphamaps()
        {
            if (_alphamaps == null || _alphamaps.GetLength(0) != alphamapHeight || _alphamaps.GetLength(1) != alphamapWidth || _alphamaps.GetLength(2) != alphamapLayers)
            {
                _alphamaps = new float[alphamapHeight, alphamapWidth, alphamapLayers];
                for (var z = 0; z < alphamapHeight; z++)
                    for (var x = 0; x < alphamapWidth; x++) _alphamaps[z, x, 0] = 1f;
            }
            return _alphamaps;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            var a = Alphamaps();
            for (var r = 0; r < map.GetLength(0); r++)
                for (var c = 0; c < map.GetLength(1); c++)
                    for (var l = 0; l < map.GetLength(2); l++) a[y + r, x + c, l] = map[r, c, l];
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var a = Alphamaps();
            var map = new float[height, width, alphamapLayers];
            for (var r = 0; r < height; r++)
                for (var c = 0; c < width; c++)
                    for (var l = 0; l < alphamapLayers; l++) map[r, c, l] = a[y + r, x + c, l];
            return map;
        }
    }

    public class Camera : Behaviour
    {
        internal static RenderTexture screen;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool forceIntoRenderTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public static Camera main
        {
            get
            {
                foreach (var go in Player.Objects)
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (var c in go.GetComponents<Camera>())
                            if (c.enabled) return c;
                return null;
            }
        }

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        private Vector2 HalfView()
        {
            var aspect = (float)pixelWidth / pixelHeight;
            var h = orthographic ? orthographicSize : System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var half = HalfView();
            float x = (pos.x / pixelWidth * 2 - 1) * half.x, y = (pos.y / pixelHeight * 2 - 1) * half.y;
            var rot = transform.rotation;
            if (orthographic) return new Ray(transform.position + rot * new Vector3(x, y, nearClipPlane), rot * Vector3.forward);
            var local = new Vector3(x, y, 1f);
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var half = HalfView();
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var s = orthographic ? 1f : p.z;
            return new Vector3((p.x / s / half.x + 1) / 2 * pixelWidth, (p.y / s / half.y + 1) / 2 * pixelHeight, p.z);
        }

        public void Render()
        {
            int w = pixelWidth, h = pixelHeight;
            var px = new Color[w * h];
            var depth = new float[w * h];
            for (var i = 0; i < px.Length; i++) { px[i] = backgroundColor; depth[i] = float.PositiveInfinity; }
            // Only an orthographic camera draws meshes here, each as a flat fill of its first
            // material's _BaseColor with no lighting or textures. A perspective camera leaves
            // every pixel at backgroundColor, and clearFlags are ignored, whereas Unity renders
            // both kinds of camera.
            if (orthographic) Rasterize(px, depth, w, h);
            var target = targetTexture;
            if (target == null)
            {
                if (screen == null || screen.width != w || screen.height != h) screen = new RenderTexture(w, h, 24);
                target = screen;
            }
            target.pixels = px;
        }

        // Each pixel centre looks along forward; the nearest triangle (both faces) within the clip planes gives its colour.
        private void Rasterize(Color[] px, float[] depth, int w, int h)
        {
            var half = HalfView();
            var inv = Quaternion.Inverse(transform.rotation);
            var eye = transform.position;
            foreach (var go in Player.Objects)
            {
                if (!go.activeInHierarchy || (cullingMask & (1 << go.layer)) == 0) continue;
                var filter = go.GetComponent<MeshFilter>();
                var mr = go.GetComponent<MeshRenderer>();
                if (filter == null || filter.sharedMesh == null || mr == null || !mr.enabled || mr.sharedMaterial == null) continue;
                var color = mr.sharedMaterial.GetColor("_BaseColor");
                var v = filter.sharedMesh.v;
                var cam = new Vector3[v.Length];
                for (var i = 0; i < v.Length; i++)
                {
                    var p = inv * (go.transform.TransformPoint(v[i]) - eye);
                    cam[i] = new Vector3((p.x / half.x + 1) / 2 * w - 0.5f, (p.y / half.y + 1) / 2 * h - 0.5f, p.z);
                }
                var t = filter.sharedMesh.t;
                for (var i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = cam[t[i]], b = cam[t[i + 1]], c = cam[t[i + 2]];
                    var det = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
                    if (Mathf.Abs(det) < 1e-12f) continue;
                    int x0 = System.Math.Max(0, (int)System.MathF.Ceiling(Mathf.Min(a.x, Mathf.Min(b.x, c.x)))), x1 = System.Math.Min(w - 1, Mathf.FloorToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
                    int y0 = System.Math.Max(0, (int)System.MathF.Ceiling(Mathf.Min(a.y, Mathf.Min(b.y, c.y)))), y1 = System.Math.Min(h - 1, Mathf.FloorToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));
                    for (var y = y0; y <= y1; y++)
                        for (var x = x0; x <= x1; x++)
                        {
                            var l0 = ((b.y - c.y) * (x - c.x) + (c.x - b.x) * (y - c.y)) / det;
                            var l1 = ((c.y - a.y) * (x - c.x) + (a.x - c.x) * (y - c.y)) / det;
                            var l2 = 1 - l0 - l1;
                            if (l0 < -1e-5f || l1 < -1e-5f || l2 < -1e-5f) continue;
                            var z = l0 * a.z + l1 * b.z + l2 * c.z;
                            if (z < nearClipPlane || z > farClipPlane || z >= depth[y * w + x]) continue;
                            depth[y * w + x] = z;
                            px[y * w + x] = color;
                        }
                }
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class RenderTexture : Texture
    {
        internal Color[] pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            pixels = new Color[width * height];
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        /// <summary>
        /// Create always succeeds and Release does nothing here, because the pixels live in an
        /// array made by the constructor. Unity allocates and frees the texture's GPU memory.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The texture format and mipChain arguments are ignored here. The pixels are stored as
        /// Colors without mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        // Copies from RenderTexture.active, or from the screen when none is active.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active != null ? RenderTexture.active : Camera.screen;
            if (rt == null || rt.pixels == null) return;
            int sx0 = (int)source.x, sy0 = (int)source.y;
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                {
                    int sx = sx0 + x, sy = sy0 + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    _pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// This always clamps out-of-range coordinates, whatever wrapMode says. Unity clamps or
        /// repeats depending on the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public byte[] EncodeToJPG(int quality = 75)
        {
            var bytes = new byte[width * height * 3];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    var i = ((height - 1 - y) * width + x) * 3;
                    bytes[i] = c.r;
                    bytes[i + 1] = c.g;
                    bytes[i + 2] = c.b;
                }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(bytes, width, height, ColorComponents.RedGreenBlue, stream, quality);
                return stream.ToArray();
            }
        }
    }
}
