/*
 * Each scene test script is put on a bare GameObject, StandIn frames are run, and the effect is
 * checked. The scripts face a target, turn by a bounded step each frame, and log a click that hits
 * their own collider.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The scene test scripts on scene objects.
/// </summary>
public class SceneScriptTests : HostTest
{
    [Fact]
    public void MatrixLookAtTestFacesItsTargetAtStart()
    {
        var target = new GameObject("Target");
        target.transform.position = new Vector3(3, 0, 3);
        var script = new GameObject("Looker").AddComponent<MatrixLookAtTest>();
        script.target = target;
        StandIn.Frame();
        // The target at (3, 0, 3) seen from the origin lies along (1, 0, 1).
        Assert.True(Vector3.Angle(script.transform.forward, new Vector3(1, 0, 1)) < 0.01f);
    }

    [Fact]
    public void RotateTowardsTestTurnsAStepPerFrame()
    {
        // Away from the origin, the target lies toward -x, though its position points to +x.
        var target = new GameObject("Target");
        target.transform.position = new Vector3(10, 0, 0);
        var script = new GameObject("Turner").AddComponent<RotateTowardsTest>();
        script.transform.position = new Vector3(20, 0, 0);
        script.target = target;
        // The expected angles show a 10° step per frame. Starting from forward +z, the angle to -x
        // goes from 90 to 80 to 70.
        script.speed = 60 * 10 * Mathf.Deg2Rad;
        StandIn.Frame();
        Assert.Equal(80, Vector3.Angle(script.transform.forward, Vector3.left), 2);
        StandIn.Frame();
        Assert.Equal(70, Vector3.Angle(script.transform.forward, Vector3.left), 2);
    }

    [Fact]
    public void TestMouseEventLogsAClickOnItsCollider()
    {
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.position = new Vector3(0, 0, 5);
        cube.AddComponent<TestMouseEvent>();
        // The camera at the origin looks along +z at the cube 5 units away. A touch at (100, 100)
        // misses the cube, while the screen centre hits it.
        StandIn.Touch(0, 100, 100, TouchPhase.Began);
        StandIn.Frame();
        Assert.DoesNotContain("Log: Mouse event detected.", Logs);
        StandIn.Touch(0, Screen.width / 2, Screen.height / 2, TouchPhase.Began);
        StandIn.Frame();
        Assert.Contains("Log: Mouse event detected.", Logs);
    }
}
