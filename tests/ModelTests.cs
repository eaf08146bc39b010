/*
 * Checks glTF model loading for MeshEntity. A bare file name is read from StreamingAssets, while
 * an http URL is first downloaded into the test folder. Either way the imported hierarchy ends up
 * under a child named Mesh of the entity's object. Each URL must be imported only once and copied
 * for later entities, and every download or import failure must be logged with no model attached.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// glTF models from StreamingAssets and http(s), imported once per URL.
/// </summary>
public class ModelTests : HostTest
{
    /// <summary>
    /// The named object must exist, or reading its transform fails. Only its Mesh child may be
    /// absent, giving null.
    /// </summary>
    private static Transform Model(string name) { return GameObject.Find(name).transform.Find("Mesh"); }

    [Fact]
    public void GltfFromStreamingAssetsBecomesTheEntitysModel()
    {
        var entity = new MeshEntity("climatiseur.gltf") { PrefabName = "Clim" };
        entity.Perform();
        Transform model = Model("Clim");
        // 24 is the vertex count of the bundled climatiseur.gltf. A box collider is also expected
        // somewhere in the model.
        Assert.Equal(24, model.GetComponentInChildren<MeshFilter>().sharedMesh.vertices.Length);
        Assert.NotNull(model.GetComponentInChildren<BoxCollider>());
        // The entity must be found again from the mesh's own object, deep inside the model.
        Assert.Same(entity, EntityManager.Instance.FindEntity(model.GetComponentInChildren<MeshFilter>().gameObject));
    }

    [Fact]
    public void OneUrlIsImportedOnceAndClonedForEachEntity()
    {
        new MeshEntity("prise230v.gltf") { PrefabName = "First" }.Perform();
        new MeshEntity("prise230v.gltf") { PrefabName = "Second" }.Perform();
        // A single "Load from" line across both entities shows that the second one reused the
        // first import.
        Assert.Single(Logs, log => log.StartsWith("Log: Load from"));
        Assert.NotSame(Model("First"), Model("Second"));
        Assert.NotNull(Model("Second").GetComponentInChildren<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void HttpModelIsDownloadedAndImported()
    {
        // Binding port 0 lets the system choose a free port. The port is read and then released so
        // the HttpListener can take it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(prefix);
        server.Start();
        // Answers exactly one request, whatever its path, with the bytes of the bundled
        // prise230v.gltf.
        Task.Run(() =>
        {
            HttpListenerContext context = server.GetContext();
            byte[] body = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "prise230v.gltf"));
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        new MeshEntity(prefix + "plug.gltf") { PrefabName = "Web" }.Perform();
        Assert.NotNull(Model("Web").GetComponentInChildren<MeshFilter>().sharedMesh);
        // The download is stored in the test folder under the file name taken from the URL.
        Assert.True(File.Exists(Path.Combine(Folder, "plug.gltf")));
    }

    [Fact]
    public void FailedDownloadOrImportIsLoggedAndLeavesNoModel()
    {
        new MeshEntity("missing.gltf") { PrefabName = "Missing" }.Perform();
        Assert.Contains(Logs, log => log.StartsWith("Error: An error has occured while loading"));
        Assert.Null(Model("Missing"));
        // A connection that fails is a download error, not a file to import.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string closed = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/closed.gltf";
        port.Stop();
        new MeshEntity(closed) { PrefabName = "Closed" }.Perform();
        Assert.Contains("Error: An error has occured while loading " + closed, Logs);
        // A failed connection writes nothing to disk.
        Assert.False(File.Exists(Path.Combine(Folder, "closed.gltf")));
        string streamingAssets = Application.streamingAssetsPath;
        // StreamingAssets is pointed at the test folder so a malformed file can be placed there.
        // The path is restored right after Perform.
        Application.streamingAssetsPath = Folder;
        File.WriteAllText(Path.Combine(Folder, "broken.gltf"), "{ not gltf");
        new MeshEntity("broken.gltf") { PrefabName = "Broken" }.Perform();
        Application.streamingAssetsPath = streamingAssets;
        // An import failure is logged with a different message from the download failure above.
        Assert.Contains(Logs, log => log.StartsWith("Error: Unable to load"));
        Assert.Null(Model("Broken"));
    }
}
