using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty stand-in scene, with the save folder in a temporary directory,
/// and keeps what is logged ("Log: ...", "Warning: ...", "Error: ...", "Exception: ...").
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "configurateur-test-" + Guid.NewGuid().ToString("N"));
    protected Configurateur Configurateur;

    protected HostTest()
    {
        EntityManager.Instance.RemoveAllEntities();
        StandIn.Reset();
        // The web loader's cache holds models of the objects that Reset destroyed.
        var cache = typeof(EntityManager.EntityWebLoader).GetField("mCache", BindingFlags.NonPublic | BindingFlags.Static);
        ((Dictionary<string, GameObject>)cache.GetValue(null)).Clear();
        Directory.CreateDirectory(Folder);
        Application.persistentDataPath = Folder;
        Application.logMessageReceived += Keep;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Keep;
        Directory.Delete(Folder, true);
    }

    private void Keep(string condition, string stackTrace, LogType type) { Logs.Add(type + ": " + condition); }

    protected Configurateur Start(short requestSceneId = 0, bool showDebugMessage = false)
    {
        Configurateur = Host.Start(requestSceneId);
        Configurateur.showDebugMessage = showDebugMessage;
        Run("wait 1");
        return Configurateur;
    }

    /// <summary>
    /// Plays host commands, then checks that nothing threw.
    /// </summary>
    protected void Run(params string[] lines)
    {
        foreach (string line in lines) Host.Apply(line);
        NoException();
    }

    protected void NoException() { Assert.DoesNotContain(Logs, log => log.StartsWith("Exception")); }

    protected void Tap(Vector3 world) { Vector2 p = Pixel(world); Run($"touch 0 {p.x} {p.y}", "release 0"); }

    /// <summary>
    /// The screen point of a world point, for the active camera (vertical field of view 60°).
    /// </summary>
    protected static Vector2 Pixel(Vector3 world)
    {
        Vector3 local = GUIManager.Instance.ActiveCamera.transform.InverseTransformPoint(world);
        float scale = Screen.height * 0.5f / (local.z * (float)Math.Tan(Math.PI / 6));
        return new Vector2(Screen.width * 0.5f + local.x * scale, Screen.height * 0.5f + local.y * scale);
    }

    protected static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, $"Expected {expected}, got {actual}."); }

    protected static List<Entity> Entities { get { return EntityManager.Instance.GetEntities(null); } }

    protected static Entity Find(string name) { return Entities.Find(entity => entity.PrefabName == name); }

    protected static int Count(string prefix) { return Entities.FindAll(entity => entity.PrefabName.StartsWith(prefix)).Count; }
}
