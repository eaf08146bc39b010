// Replacement of the UnityGLTF importer written for this project: reads glTF 2.0 (text or binary)
// through SharpGLTF and builds GameObjects, converting right-handed glTF to Unity's left-handed axes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;
using UnityGLTF.Loader;

namespace UnityGLTF.Loader
{
    public interface ILoader { Stream LoadStream(string relativeFilePath); }

    public class FileLoader : ILoader
    {
        readonly string root;
        public FileLoader(string rootDirectoryPath) { root = rootDirectoryPath; }
        public Stream LoadStream(string relativeFilePath) => File.OpenRead(Path.Combine(root, relativeFilePath));
    }
}

namespace UnityGLTF
{
    public class ImportOptions { public ILoader DataLoader; }

    public class GLTFSceneImporter
    {
        readonly string fileName;
        readonly ImportOptions options;

        public GLTFSceneImporter(string gltfFileName, ImportOptions options) { fileName = gltfFileName; this.options = options; }

        /// <summary>
        /// The whole import runs synchronously before an already completed task is returned, unlike
        /// UnityGLTF, whose import runs asynchronously.
        /// </summary>
        public Task LoadSceneAsync(int sceneIndex = -1, bool showSceneObj = true, Action<GameObject, ExceptionDispatchInfo> callback = null)
        {
            GameObject root;
            try { root = Load(sceneIndex); }
            catch (Exception e) { callback?.Invoke(null, ExceptionDispatchInfo.Capture(e)); return Task.CompletedTask; }
            root.SetActive(showSceneObj);
            callback?.Invoke(root, null);
            return Task.CompletedTask;
        }

        GameObject Load(int sceneIndex)
        {
            ILoader loader = options?.DataLoader ?? new FileLoader(".");
            string dir = Path.GetDirectoryName(fileName) ?? "";
            var context = ReadContext.Create(uri =>
            {
                using var s = loader.LoadStream(Path.Combine(dir, Uri.UnescapeDataString(uri)));
                var m = new MemoryStream(); s.CopyTo(m); return new ArraySegment<byte>(m.ToArray());
            });
            ModelRoot model;
            using (var stream = loader.LoadStream(fileName)) model = context.ReadSchema2(stream);
            SharpGLTF.Schema2.Scene scene = sceneIndex < 0 ? model.DefaultScene : model.LogicalScenes[sceneIndex];
            if (scene == null) throw new InvalidDataException("No scene in " + fileName);
            var root = new GameObject(string.IsNullOrEmpty(scene.Name) ? "GLTFScene" : scene.Name);
            foreach (var node in scene.VisualChildren) Build(node, root.transform);
            return root;
        }

        static void Build(Node node, Transform parent)
        {
            var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "GLTFNode" : node.Name);
            var t = node.LocalTransform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(t.Translation.X, t.Translation.Y, -t.Translation.Z);
            go.transform.localRotation = new Quaternion(-t.Rotation.X, -t.Rotation.Y, t.Rotation.Z, t.Rotation.W);
            go.transform.localScale = new Vector3(t.Scale.X, t.Scale.Y, t.Scale.Z);
            if (node.Mesh != null)
            {
                go.AddComponent<MeshFilter>().mesh = ToMesh(node.Mesh);
                // The renderer gets no material here, unlike UnityGLTF, which imports the glTF
                // materials and textures.
                go.AddComponent<MeshRenderer>();
            }
            foreach (var child in node.VisualChildren) Build(child, go.transform);
        }

        // All triangle primitives go into one sub-mesh; normals are kept only when every primitive has them.
        static UnityEngine.Mesh ToMesh(SharpGLTF.Schema2.Mesh source)
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var triangles = new List<int>();
            bool hasNormals = true;
            foreach (var p in source.Primitives)
            {
                if (p.DrawPrimitiveType != SharpGLTF.Schema2.PrimitiveType.TRIANGLES) continue;
                int start = vertices.Count;
                foreach (var v in p.GetVertexAccessor("POSITION").AsVector3Array()) vertices.Add(new Vector3(v.X, v.Y, -v.Z));
                var n = p.GetVertexAccessor("NORMAL");
                if (n == null) hasNormals = false;
                else foreach (var v in n.AsVector3Array()) normals.Add(new Vector3(v.X, v.Y, -v.Z));
                foreach (var (a, b, c) in p.GetTriangleIndices()) { triangles.Add(start + a); triangles.Add(start + c); triangles.Add(start + b); }
            }
            var mesh = new UnityEngine.Mesh { name = source.Name ?? "" };
            mesh.SetVertices(vertices);
            if (hasNormals) mesh.SetNormals(normals);
            mesh.SetTriangles(triangles, 0);
            return mesh;
        }
    }
}
