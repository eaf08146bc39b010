using UnityEngine;
using Xunit;

/// <summary>
/// Create, select, move, rotate, draw a wall, walk and look; and the placement rules they rest on.
/// </summary>
public class PlacementTests : HostTest
{
    /// <summary>
    /// Picks a toolbox item and taps twice: the first tap shows the reticle, the second creates.
    /// </summary>
    private Entity Create(string item, Vector3 world)
    {
        Run("click ToggleToolbox", "click Item " + item);
        Tap(world);
        int count = Entities.Count;
        Tap(world);
        return Entities.Count > count ? Entities[Entities.Count - 1] : null;
    }

    [Fact]
    public void SecondTapCreatesThePickedItemOnTheFloor()
    {
        Start(1);
        Run("click ToggleToolbox", "click Item Table");
        Tap(new Vector3(1, 0, -2));
        Assert.Single(Entities);
        Assert.True(GUIManager.Instance.Reticle.Visible);
        Tap(new Vector3(1, 0, -2));
        Entity table = Find("Table");
        Near(new Vector3(1, 0, -2), table.Position);
        Assert.Equal(EntityCategory.Category.Surface, table.Constraints.categories[0]);
        Assert.False(Configurateur.toolbox.HasItemSelected);
    }

    [Fact]
    public void StackingCategoriesDecideWhatStandsOnATable()
    {
        Start(1);
        Entity table = Create("Table", new Vector3(0, 0, -2));
        Run("key Escape");
        Assert.Null(Create("Chair", new Vector3(0, 0.5f, -2.2f)));
        Run("key Escape");
        Entity lamp = Create("Lamp", new Vector3(0, 0.5f, -2.2f));
        Assert.Same(table, lamp.Parent);
        Near(new Vector3(0, 0.5f, -2.2f), lamp.Position);
    }

    [Fact]
    public void PlugSnapsToTheMiddleOfItsWallBand()
    {
        // A table's front face is tried as a wall: its band lies below the floor.
        Start(0);
        Run("click ToggleToolbox", "click Item Plug");
        Tap(new Vector3(0, 0.25f, -0.5f));
        Assert.False(GUIManager.Instance.Reticle.Valid);
        Run("key Escape", "press New", "click ToggleToolbox", "click Item Plug");
        // One visible magnet on each surface that can hold a wall item: the floor and four walls.
        Assert.Equal(5, GameObject.Find("Visible constraints").transform.childCount);
        Run("key Escape");
        Assert.Null(Create("Plug", new Vector3(5.4f, 1.5f, 2)));
        Run("key Escape");
        Entity plug = Create("Plug", new Vector3(5.4f, 0.1f, 2));
        Near(new Vector3(5.4f, 0.3f, 2), plug.Position);
    }

    [Fact]
    public void TapSelectsAnEntityAndTapOnNothingUnselects()
    {
        Start(0);
        Tap(new Vector3(0, 0.25f, -0.5f));
        Entity table = Find("Table 0");
        Assert.Same(table, EntityManager.Instance.SelectedEntity);
        Assert.Equal(8, GameObject.Find("Table 0").transform.Find("Mesh").gameObject.layer);
        Run("wait 1");
        Assert.Contains("Delete", StandIn.Drawn);
        // An entity that is not selectable leaves the selection as it is.
        Entity chair = Find("Siege 0");
        chair.Selectable = false;
        EntityManager.Instance.SelectedEntity = chair;
        Assert.Same(table, EntityManager.Instance.SelectedEntity);
        Assert.True(table.Select);
        Tap(new Vector3(0, 0, -5));
        Assert.Null(EntityManager.Instance.SelectedEntity);
        Run("wait 1");
        Assert.DoesNotContain("Delete", StandIn.Drawn);
    }

    [Fact]
    public void DragMovesTheSelectedEntityAtItsGrabOffset()
    {
        Start(0);
        Entity table = Find("Table 0");
        Vector2 from = Pixel(new Vector3(0, 0.25f, -0.5f)), to = Pixel(new Vector3(2, 0.25f, -0.5f));
        Run($"touch 0 {from.x} {from.y}", $"move 0 {to.x} {to.y}");
        // The grab point is where the ray meets the floor behind the table.
        Near(FloorUnder(to) - FloorUnder(from), table.Position);
        Run("release 0");
        Assert.Null(table.Parent);
        // A lamp on the table rides with it, and the table stays on the floor under the finger.
        Vector3 start = table.Position;
        from = Pixel(start + new Vector3(0, 0.25f, -0.5f));
        to = Pixel(start + new Vector3(0, 0.25f, -2));
        // The table is still selected, so these rays reach the floor.
        Vector3 moved = FloorUnder(to) - FloorUnder(from);
        Entity lamp = Create("Lamp", start + new Vector3(0, 0.5f, 0.3f));
        Vector3 onTop = lamp.Position - start;
        Tap(new Vector3(0, 0, -5));
        Run($"touch 0 {from.x} {from.y}");
        for (float z = -1; z >= -2; z -= 0.5f)
        {
            Vector2 step = Pixel(start + new Vector3(0, 0.25f, z));
            Run($"move 0 {step.x} {step.y}");
        }
        Run("release 0");
        Near(start + moved, table.Position);
        Near(table.Position + onTop, lamp.Position);
    }

    [Fact]
    public void ReleaseOverATableParentsTheDraggedEntity()
    {
        Start(1);
        Entity table = Create("Table", new Vector3(0, 0, -2));
        Entity lamp = Create("Lamp", new Vector3(2, 0, -2));
        Assert.Null(lamp.Parent);
        Vector2 from = Pixel(new Vector3(2, 0, -2)), to = Pixel(new Vector3(0, 0.5f, -2.2f));
        Run($"touch 0 {from.x} {from.y}", $"move 0 {to.x} {to.y}", "release 0");
        Assert.Same(table, lamp.Parent);
        table.Set(new Vector3(1, 0, -2));
        Near(new Vector3(1, 0.5f, -2.2f), lamp.Position);
        // A chair may not stand on a table: it stays where its constraints last allowed.
        Entity chair = Create("Chair", new Vector3(-2, 0, -2));
        from = Pixel(new Vector3(-2, 0, -2));
        to = Pixel(new Vector3(1, 0.5f, -1.8f));
        Run($"touch 0 {from.x} {from.y}", $"move 0 {to.x} {to.y}", "release 0");
        Assert.Null(chair.Parent);
        Near(new Vector3(-2, 0, -2), chair.Position);
    }

    [Fact]
    public void TwoFingersTurnTheSelectedEntity()
    {
        Start(1);
        Entity table = Create("Table", new Vector3(0, 0, -2));
        Vector2 grab = Pixel(new Vector3(0, 0.25f, -2.5f));
        Run($"touch 0 {grab.x} {grab.y}", "touch 1 1500 300", "move 1 1500 400", "move 1 1400 500", "release 1", "release 0");
        float turned = GameObject.Find("Table").transform.eulerAngles.y;
        Assert.True(turned > 1 && turned < 359, "turned " + turned);
        Near(new Vector3(0, 0, -2), table.Position);
    }

    [Fact]
    public void RotationIsRefusedWhenTheConstraintDisablesIt()
    {
        Start(1);
        Entity plug = Create("Plug", new Vector3(5.4f, 0.1f, 2));
        Quaternion before = GameObject.Find("Plug").transform.rotation;
        plug.RotateOnAxis(Vector3.up, 30);
        Assert.True(before == GameObject.Find("Plug").transform.rotation);
    }

    [Fact]
    public void DrawnWallHasASegmentBetweenCorners()
    {
        Start(1);
        Run("click ToggleToolbox", "click Item Wall");
        Tap(new Vector3(-2, 0, -2));
        Vector2 a = Pixel(new Vector3(-2, 0, -2)), b = Pixel(new Vector3(2, 0, -2)), c = Pixel(new Vector3(2, 0, 2));
        // The creating touch drags the wall's second corner; a later touch adds a corner.
        Run($"touch 0 {a.x} {a.y}", $"move 0 {b.x} {b.y}", "release 0", $"touch 0 {c.x} {c.y}", "release 0");
        var wall = Assert.IsType<ProceduralEntity>(EntityManager.Instance.SelectedEntity);
        Assert.True(wall.Editable);
        Run("click ToggleToolbox", "key Tab");
        Assert.False(wall.Editable);
        Near(new Vector3(2, 0, 2), wall.LastNode.Position + new Vector3(-2, 0, -2));
        Segment last = wall.LastNode.GetParent(0);
        Near(new Vector3(4, 0, 0), last.StartNode.Position);
        Assert.Null(last.GetFirstParent().GetFirstParent());
        Assert.NotNull(last.gameObject.GetComponent<MeshCollider>());
    }

    [Fact]
    public void AxesWalkAndMouseLooksWithClampedPitch()
    {
        Start(0);
        Transform body = GameObject.Find("FirstPersonCamera").transform;
        Vector3 start = body.position;
        Run("look 54 0", "axis 0 60");
        Assert.Equal(90, body.eulerAngles.y, 1);
        Near(start + new Vector3(1, 0, 0), body.position);
        Run("look 0 30", "look 0 30");
        Transform camera = GUIManager.Instance.ActiveCamera.transform;
        Assert.Equal(Mathf.Sin(60 * Mathf.Deg2Rad), (camera.localRotation * Vector3.forward).y, 3);
        // A pitched camera gives the body its yaw alone and starts level.
        var tilted = new GameObject("Tilted").AddComponent<Camera>();
        tilted.transform.rotation = Quaternion.Euler(30, 90, 0);
        new FirstPersonCamera(tilted).Rotate(0, 10);
        Near(new Vector3(Mathf.Cos(10 * Mathf.Deg2Rad), Mathf.Sin(10 * Mathf.Deg2Rad), 0), tilted.transform.forward);
    }

    private static Vector3 FloorUnder(Vector2 pixel)
    {
        Physics.Raycast(GUIManager.Instance.ActiveCamera.ScreenPointToRay(pixel), out RaycastHit hit, Mathf.Infinity, ~((1 << 2) | (1 << 8)));
        return hit.point;
    }
}
