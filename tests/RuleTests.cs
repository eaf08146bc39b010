/*
 * Checks rules in isolation. Switching input off blocks touch and axis handling but not keys. The
 * other tests cover which categories may stack, the bit layout of CRUD rights, and where a magnet
 * sub-volume sits on its target.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the jobs: input gating, stacking categories, CRUD bits, magnet volumes.
/// </summary>
public class RuleTests : HostTest
{
    [Fact]
    public void NoTouchOrAxisDispatchWhileInputIsOff()
    {
        Start(0);
        Configurateur.Active = InputManager.ActiveInput.None;
        Vector3 body = GameObject.Find("FirstPersonCamera").transform.position;
        Tap(new Vector3(0, 0.25f, -0.5f));
        // Neither the axis move nor the look may change the camera's position or yaw.
        Run("axis 0 60", "look 30 0");
        Assert.Null(EntityManager.Instance.SelectedEntity);
        Near(body, GameObject.Find("FirstPersonCamera").transform.position);
        Assert.Equal(0, GameObject.Find("FirstPersonCamera").transform.eulerAngles.y);
        // Keys still work while input is off, so Tab opens the toolbox.
        Run("key Tab");
        Assert.True(Configurateur.toolbox.Visible);
    }

    [Fact]
    public void OnlyWhitelistedCategoriesStack()
    {
        EntityCategory.LinkCategories();
        var lamp = new EntityCategory(EntityCategory.Category.Desktop);
        Assert.True(lamp.CanStackWith(EntityCategory.Category.Surface));
        // Stacking on nothing is allowed, while the set of NoStack and Chair is refused.
        Assert.True(lamp.CanStackWith());
        Assert.False(lamp.CanStackWith(EntityCategory.Category.NoStack, EntityCategory.Category.Chair));
        Assert.False(new EntityCategory(EntityCategory.Category.Chair).CanStackWith(EntityCategory.Category.Surface));
    }

    [Fact]
    public void CrudBitsRoundTrip()
    {
        // 5 is binary 0101. The test expects Read and Delete set and Create and Update clear,
        // while 15 sets all four bits.
        var crud = new EntityCRUD(5);
        Assert.False(crud.Create || crud.Update);
        Assert.True(crud.Read && crud.Delete);
        Assert.Equal(5, crud.ToBitmask());
        Assert.Equal(15, new EntityCRUD(15).ToBitmask());
    }

    [Fact]
    public void SubVolumeContainsOnlyItsBandOfTheTarget()
    {
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.localScale = new Vector3(2, 2, 2);
        // The bounds are read as fractions of the cube's extent, which runs from -1 to 1 on each
        // axis at scale 2. The band therefore spans y from -1 to -0.6 across the full x and z
        // width, with its centre at (0, -0.8, 0).
        var band = new BoundingSubVolume(new Bounds(new Vector3(0.5f, 0.1f, 0.5f), new Vector3(1, 0.2f, 1)));
        Assert.True(band.Contains(cube, new Vector3(0.5f, -0.8f, 1)));
        Assert.False(band.Contains(cube, new Vector3(0.5f, 0, 1)));
        Assert.False(band.Contains(cube, new Vector3(1.5f, -0.8f, 0)));
        Near(new Vector3(0, -0.8f, 0), band.Center);
        // The horizontal axis of this band is expected to point straight up.
        Near(Vector3.up, band.GetAxis(Utils.Orientation.Horizontal));
    }
}
