using UnityEngine;
using Xunit;

/// <summary>
/// Help, toolbox, delete, escape, colour, debug text, font size, targeting; and the GUI rules they
/// rest on.
/// </summary>
public class GuiTests : HostTest
{
    /// <summary>
    /// Touch and UnityAxes combined as flags. These tests expect this value whenever no panel or
    /// screen holds the input.
    /// </summary>
    private const InputManager.ActiveInput AllInput = InputManager.ActiveInput.Touch | InputManager.ActiveInput.UnityAxes;

    [Fact]
    public void HelpHidesTheDeckAndShowsTheTutorialUntilClosed()
    {
        // Only Start runs with the platform set to Android. The test still expects the Android
        // splash after switching back, so the tutorial screen must be chosen while Start runs.
        Application.platform = RuntimePlatform.Android;
        Start(0);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Run("press Help", "wait 1");
        Assert.False(Configurateur.toolbox.Visible);
        Assert.Same(Configurateur.splashscreenAndroid, GUIManager.Instance.TutoScreen);
        // While the tutorial shows, the only drawn label is Close, and all input is off until
        // Close is pressed.
        Assert.Equal(new[] { "Close" }, StandIn.Drawn);
        Assert.Equal(InputManager.ActiveInput.None, Configurateur.Active);
        Run("press Close");
        Assert.Equal(AllInput, Configurateur.Active);
    }

    [Fact]
    public void ToolboxOpensAndClosesWithTheKeyAndTheToggler()
    {
        Start(0);
        // Other tests tap this point before acting on Table 0, so it selects Table 0. Tab must
        // then clear that selection as it opens the toolbox.
        Tap(new Vector3(0, 0.25f, -0.5f));
        Run("key Tab");
        // Assert.True on a GameObject goes through its conversion to bool, which is true while the
        // object exists.
        Assert.True(GameObject.Find("Scroll View"));
        Assert.Null(EntityManager.Instance.SelectedEntity);
        Assert.DoesNotContain("New", StandIn.Drawn);
        Assert.Equal(InputManager.ActiveInput.None, Configurateur.Active);
        Run("click ToggleToolbox");
        Assert.False(GameObject.Find("Scroll View"));
        Assert.Equal(AllInput, Configurateur.Active);
        // Reopening the toolbox and picking an item closes it again. Input comes back, and the
        // reticle is shown while the item is held.
        Run("click ToggleToolbox", "click Item Table");
        Assert.Equal("Table", Configurateur.toolbox.SelectedItemName);
        Assert.Equal(AllInput, Configurateur.Active);
        Assert.True(GUIManager.Instance.Reticle.Active);
    }

    [Fact]
    public void ItemThatMayNotBeCreatedIsRefused()
    {
        Start(0);
        // The toolbox refuses this item. It logs a warning with the item's name and leaves nothing
        // selected.
        Configurateur.toolbox.PickItem(new Entity.EntityInfo(Entity.Type.MeshEntity, "Table/Table", "Forbidden"));
        Assert.Contains("Warning: Forbidden can not be created.", Logs);
        Assert.False(Configurateur.toolbox.HasItemSelected);
    }

    [Fact]
    public void DeleteKeyAndButtonRemoveTheSelectedEntity()
    {
        Start(0);
        // The chair is first made a child of the table, so deleting the table must also take the
        // chair.
        Find("Siege 0").SetParent(Find("Table 0"));
        Tap(new Vector3(0, 0.25f, -0.5f));
        Run("key Delete");
        Assert.Null(Find("Table 0"));
        Assert.Null(Find("Siege 0"));
        // The table's GameObject must be gone as well, not just its entity.
        Assert.False(GameObject.Find("Table 0"));
        // A tap further along z selects Table 1, which the on-screen Delete button then removes.
        Tap(new Vector3(0, 0.25f, 1.5f));
        Run("press Delete");
        Assert.Null(Find("Table 1"));
    }

    [Fact]
    public void EscapeUnselectsUnpicksAndHidesThePanels()
    {
        Start(0);
        Run("click ToggleToolbox", "click Item Chair");
        Tap(new Vector3(0, 0.25f, -0.5f));
        // This builds four states at once: a picked chair, a selected table, an open colour panel
        // and a shown toolbox. A single Escape must undo all four.
        Run("press Color", "key Tab", "key Escape");
        Assert.Null(EntityManager.Instance.SelectedEntity);
        Assert.False(Configurateur.toolbox.HasItemSelected);
        Assert.False(Configurateur.toolbox.Visible);
        Assert.False(GUIManager.Instance.Reticle.Active);
        // One frame later the colour panel's buttons, such as Red, are no longer drawn.
        Run("wait 1");
        Assert.DoesNotContain("Red", StandIn.Drawn);
    }

    [Fact]
    public void ColourIsSetSavedAndReset()
    {
        Start(0);
        Tap(new Vector3(0, 0.25f, -0.5f));
        Run("press Color");
        Assert.Equal(InputManager.ActiveInput.None, Configurateur.Active);
        Run("press Red");
        Assert.Equal(Color.red, Find("Table 0").CustomColor);
        Assert.Equal(AllInput, Configurateur.Active);
        // The custom colour must survive a save followed by a load.
        Run("press Save", "press Load");
        Assert.Equal(Color.red, Find("Table 0").CustomColor);
        Tap(new Vector3(0, 0.25f, -0.5f));
        // Reset brings the colour back to white, which also survives the round trip.
        Run("press Color", "press Reset", "press Save", "press Load");
        Assert.Equal(Color.white, Find("Table 0").CustomColor);
    }

    [Fact]
    public void DebugTextShowsTheLastLoggedLine()
    {
        Start(0, showDebugMessage: true);
        Debug.Log("Last line");
        Run("wait 1");
        Assert.Contains("Last line", StandIn.Drawn);
    }

    [Fact]
    public void ButtonFontFollowsTheScreenHeight()
    {
        Start(0);
        // The expected 108 comes from the screen height these tests run with.
        Assert.Equal(108, GUI.skin.button.fontSize);
    }

    [Fact]
    public void TargetingLocksTheCursorAndPicksTheRay()
    {
        Start(0);
        var camera = new EntityCamera(EntityCamera.Type.Perspective, GUIManager.Instance.ActiveCamera);
        // The camera is turned first, so the ray checks compare against a rotated forward rather
        // than the default one.
        camera.Rotate(0, 20);
        EntityManager.Instance.Targeting = EntityManager.TargetingMode.Camera;
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Near(camera.Rotation * Vector3.forward, camera.GetRay().direction);
        // With targeting off, the cursor shows again, but the ray still starts at the camera and
        // points along its forward.
        EntityManager.Instance.Targeting = EntityManager.TargetingMode.Disable;
        Assert.True(Cursor.visible);
        Near(camera.Position, camera.GetRay().origin);
        Near(camera.Rotation * Vector3.forward, camera.GetRay().direction);
        // A touch at screen corner (0, 0) is fed in before switching to Mouse targeting. The ray
        // then goes through that corner, so it leans strongly toward -x.
        StandIn.Touch(0, 0, 0, TouchPhase.Began);
        Run("wait 1");
        EntityManager.Instance.Targeting = EntityManager.TargetingMode.Mouse;
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(camera.GetRay().direction.x < -0.5f);
    }
}
