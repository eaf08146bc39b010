// Stand-in for UnityEngine written for this project: meshes, renderers, materials, textures, text
// assets and Resources.Load (files under Application.dataPath + "/Resources/"). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] v = new Vector3[0], n = new Vector3[0];
        internal int[] t = new int[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])v.Clone(); set { v = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])t.Clone(); set { t = (int[])value.Clone(); RecalculateBounds(); } }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        /// <summary>
        /// The submesh index is ignored and the triangles replace the mesh's single list, unlike
        /// Unity, which keeps a list per submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
        public void SetTriangles(int[] triangles, int submesh) => this.triangles = triangles;
        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            Vector3 a = v[0], b = v[0];
            foreach (var p in v)
            {
                a = new Vector3(Math.Min(a.x, p.x), Math.Min(a.y, p.y), Math.Min(a.z, p.z));
                b = new Vector3(Math.Max(b.x, p.x), Math.Max(b.y, p.y), Math.Max(b.z, p.z));
            }
            var r = new Bounds(); r.SetMinMax(a, b); bounds = r;
        }

        // Unity's unit cube: 4 vertices per face with the face normal, front faces clockwise from outside.
        internal static Mesh Cube()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            foreach (var f in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 u = new Vector3(f.y, f.z, f.x), w = Vector3.Cross(f, u);
                int i = v.Count;
                foreach (var (a, b) in new[] { (-1, -1), (1, -1), (-1, 1), (1, 1) }) { v.Add((f + u * a + w * b) * 0.5f); n.Add(f); }
                t.AddRange(new[] { i, i + 1, i + 2, i + 2, i + 1, i + 3 });
            }
            var m = new Mesh { nm = "Cube" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0);
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Gives the shared mesh itself here; Unity's mesh getter gives the filter its own copy of
        /// the shared mesh on first use.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    // material(s) give the shared materials: no per-renderer instances are made.
    public class Renderer : Component
    {
        Material[] ms = new Material[0];
        public Material[] materials { get => (Material[])ms.Clone(); set => ms = (Material[])value.Clone(); }
        public Material material { get => ms.Length > 0 ? ms[0] : null; set => ms = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Material() { }
        public Material(Material source) { colors = new Dictionary<string, Color>(source.colors); nm = source.nm; }
        internal override Object Dup() => new Material(this);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : name == "_Color" ? Color.white : default;
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Holds a size only, with no pixels, unlike a Unity texture.
        /// </summary>
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is ignored here, while a Unity sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    // Load(path) reads dataPath/Resources/path + .json/.txt (TextAsset), .mat (Material, white) or
    // .prefab (GameObject asset, one line per object: "path[: Component, ...]", empty path for the root;
    // "MeshFilter(Cube)" holds the built-in cube mesh).
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Clear() => cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var o) && o) return o;
            foreach (var ext in new[] { ".json", ".txt", ".mat", ".prefab" })
            {
                var f = Application.dataPath + "/Resources/" + path + ext;
                if (!File.Exists(f)) continue;
                o = ext == ".mat" ? new Material() : ext == ".prefab" ? Prefab(File.ReadAllLines(f)) : new TextAsset(File.ReadAllText(f));
                o.name = Path.GetFileName(path);
                return cache[path] = o;
            }
            return null;
        }

        static GameObject Prefab(string[] lines)
        {
            var root = new GameObject { asset = true };
            foreach (var line in lines)
            {
                if (line.Trim().Length == 0) continue;
                var parts = line.Split(':', 2);
                var t = root.transform;
                foreach (var s in parts[0].Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    t = t.Find(s) ?? Child(t, s);
                if (parts.Length > 1)
                    foreach (var entry in parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        var c = entry.Split('(')[0];
                        var added = t.gameObject.AddComponent(typeof(Object).Assembly.GetType("UnityEngine." + c) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + c)
                            ?? throw new InvalidDataException("Unknown component " + c));
                        if (entry == "MeshFilter(Cube)") ((MeshFilter)added).sharedMesh = Mesh.Cube();
                    }
            }
            return root;
        }

        static Transform Child(Transform parent, string name)
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            return g.transform;
        }
    }
}
