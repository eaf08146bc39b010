/*
 * Runs whole scene flows: starting scene 0, 1 or 2, the New, Default, Save and Load buttons,
 * static and drawn entities, and the parenting and deletion rules. Scene 0 is the default room of
 * two tables, four chairs and the walls. Scene 1 starts with a single entity, and scene 2 is the
 * API scene with its own furniture. Save writes configurateur.json into the test folder and Load
 * reads it back, so most tests compare state across that round trip.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Start, the three scenes, save and load, static entities; and the scene rules they rest on.
/// </summary>
public class SceneTests : HostTest
{
    [Fact]
    public void StartSetsUpTheDefaultScene()
    {
        Start(0);
        Assert.Equal(7, Entities.Count); // two tables, four chairs and the walls
        Near(new Vector3(0, 0, 2), Find("Table 1").Position);
        Assert.NotNull(Find("Walls(Clone)"));
        // The toolbox content holds five item entries in scene 0.
        Assert.Equal(5, GameObject.Find("Toolbox").transform.Find("Scroll View/Viewport/Content").childCount);
        Assert.NotNull(GameObject.Find("FirstPersonCamera"));
        Run("wait 1");
        // With nothing selected, only the main menu's five labels are drawn.
        Assert.Equal(new[] { "New", "Default", "Save", "Load", "Help" }, StandIn.Drawn);
    }

    [Fact]
    public void NewRemovesEveryEntityAndRebuildsTheWalls()
    {
        Start(0);
        Run("press New");
        Assert.Single(Entities);
        Assert.NotNull(Find("Walls(Clone)"));
    }

    [Fact]
    public void DefaultLoadsTheDefaultScene()
    {
        Start(1);
        Assert.Single(Entities);
        Run("press Default");
        Assert.Equal(7, Entities.Count);
        Assert.NotNull(Find("Siege 3"));
    }

    [Fact]
    public void ApiSceneHasItsFurnitureAtItsPlaces()
    {
        Start(2);
        // Expected counts: three tables, twelve chairs, eight plugs and one air-conditioner
        // entity.
        Assert.Equal(new[] { 3, 12, 8, 1 }, new[] { Count("Table "), Count("Siege "), Count("Prise "), Count("La clim") });
        Assert.Contains("Log: Scene created.", Logs);
        Entity plug = Find("Prise 7");
        // This plug sits on a wall at its given place, and its first constraint type is Wall.
        Near(new Vector3(5.3f, 0.268f, 9), plug.Position);
        Assert.Equal(EntityConstraint.Type.Wall, plug.Constraints.types[0]);
        Transform model = GameObject.Find("Prise 7").transform.Find("Mesh");
        // Only the rotated up vector is compared, so any spin of the model around that vector is
        // not checked.
        Assert.True(Quaternion.Euler(90, 180, 0) * Vector3.up == model.localRotation * Vector3.up);
        Assert.NotNull(model.GetComponentInChildren<MeshFilter>().sharedMesh);
        Near(new Vector3(0, 0, 3.4f), Find("Table 2").Position);
        Assert.Null(EntityManager.Instance.SelectedEntity);
        // The switch leaves the API scene's id at 1, so a later switch gives the empty scene.
        Assert.Equal(1, Configurateur.requestSceneId);
    }

    [Fact]
    public void SaveWritesEveryEntityAndTheCamera()
    {
        Start(0);
        Run("press Save");
        Assert.Contains("Log: Scene saved.", Logs);
        var saved = JsonUtility.FromJson<SceneLoader.SaveData>(File.ReadAllText(Path.Combine(Folder, "configurateur.json")));
        Assert.Equal(7, saved.entities.Count);
        Assert.Contains(saved.entities, entity => entity.prefabName == "Table 1" && entity.filepath == "Table/Table" && entity.transform.position == new Vector3(0, 0, 2));
        Assert.Equal("FirstPerson", Assert.Single(saved.cameras).controller);
    }

    [Fact]
    public void SaveLogsAnErrorWhenTheFileCannotBeWritten()
    {
        Start(0);
        // The folder does not exist, so writing the save file fails.
        Application.persistentDataPath = Path.Combine(Folder, "missing");
        Run("press Save");
        Assert.Contains("Error: Error while saving scene.", Logs);
    }

    [Fact]
    public void LoadReplacesTheSceneWithTheSavedOne()
    {
        Start(1);
        Run("press Default");
        Find("Table 0").SetCustomColor(Color.red);
        Find("Siege 0").SetParent(Find("Table 0"));
        Find("Siege 1").Movable = false;
        // Turned a quarter to the right and pitched 20° up; a later look goes on from that pitch.
        Run("look 54 12", "press Save", "look -54 -12", "press New", "press Load", "look 0 6");
        // The forward vector, 30° above +x, combines the saved quarter turn and 20° pitch with the
        // 10° of the last look. This shows that Load restored the saved view, not the one in place
        // before New.
        Near(new Vector3(Mathf.Cos(30 * Mathf.Deg2Rad), Mathf.Sin(30 * Mathf.Deg2Rad), 0), GUIManager.Instance.ActiveCamera.transform.forward);
        Assert.Equal(7, Entities.Count);
        // The unmovable chair comes back at its saved place.
        Near(new Vector3(0.9f, 0, 0), Find("Siege 1").Position);
        Assert.Equal(Color.red, Find("Table 0").CustomColor);
        Assert.Same(Find("Table 0"), Find("Siege 0").Parent);
        // Siege 0 keeps its position of (-0.9, 0, 0) under the reloaded table.
        Near(new Vector3(-0.9f, 0, 0), Find("Siege 0").Position);
    }

    [Fact]
    public void LoadWithoutASavedFileLoadsNothing()
    {
        Start(0);
        Run("press Load");
        // Load clears the scene before reading, so a missing file leaves no entities at all, not
        // even the walls.
        Assert.Empty(Entities);
        Assert.Contains(Logs, log => log.StartsWith("Error: No file at"));
    }

    [Fact]
    public void StaticEntityStaysInPlaceAndIsFoundAgainOnLoad()
    {
        Start(1);
        var cupboard = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cupboard.name = "Cupboard";
        // An existing object is wrapped as a static entity that can be neither moved nor deleted.
        StaticEntity entity = EntityManager.Instance.AttachGameObjectToEntity(cupboard);
        Assert.False(entity.Movable || entity.Deletable);
        Run("press Save", "press New");
        // New drops the entity but leaves its GameObject in place.
        Assert.True(cupboard);
        Assert.Null(Find("Cupboard"));
        Run("press Load");
        Entity loaded = Find("Cupboard");
        Assert.IsType<StaticEntity>(loaded);
        // On load, the static entity binds again to the existing object of the same name.
        Assert.True(loaded.CompareGameObject(cupboard));
        Assert.False(loaded.Movable || loaded.Deletable);
        // Without its object, the static entity comes back on an empty one of its name.
        Object.Destroy(cupboard);
        Run("press New", "press Load");
        Assert.IsType<StaticEntity>(Find("Cupboard"));
        Assert.NotNull(Find("Walls(Clone)"));
    }

    [Fact]
    public void DrawnWallKeepsItsNodesThroughSaveAndLoad()
    {
        Start(1);
        var wall = (ProceduralEntity)EntityManager.Instance.CreateEntity(Entity.Type.ProceduralEntity, prefabName: "Drawn");
        wall.SetWallSettings(0.1f, 2.5f);
        wall.AddNode(new Vector3(0, 0, 0));
        wall.AddNode(new Vector3(2, 0, 0));
        wall.AddNode(new Vector3(2, 0, 3));
        wall.Perform();
        Run("press Save", "press New", "press Load");
        var loaded = Assert.IsType<ProceduralEntity>(Find("Drawn"));
        Node node = loaded.LastNode;
        Near(new Vector3(2, 0, 3), node.Position);
        Assert.Equal(2.5f, node.Height);
        // GetParent(0).StartNode steps back one wall segment to the previous node: (2, 0, 3), then
        // (2, 0, 0), then (0, 0, 0).
        node = node.GetParent(0).StartNode;
        Near(new Vector3(2, 0, 0), node.Position);
        Near(new Vector3(0, 0, 0), node.GetParent(0).StartNode.Position);
        Assert.NotNull(GameObject.Find("Drawn").GetComponentInChildren<MeshCollider>());
    }

    [Fact]
    public void ChildrenFollowTheirParent()
    {
        Start(0);
        Entity table = Find("Table 0"), chair = Find("Siege 0");
        chair.SetParent(table);
        table.Set(new Vector3(1, 0, 1));
        // The table starts at the origin and the chair at (-0.9, 0, 0). Moving the table to (1, 0,
        // 1) carries the chair to (0.1, 0, 1).
        Near(new Vector3(0.1f, 0, 1), chair.Position);
    }

    [Fact]
    public void NonDeletableEntitySurvivesRemoveButNotClear()
    {
        Start(0);
        Entity table = Find("Table 0");
        Find("Siege 0").SetParent(table);
        Find("Siege 0").Deletable = false;
        table.Deletable = false;
        table.Remove();
        Assert.Contains("Warning: This entity (Table 0) is flagged as not deletable.", Logs);
        // The refused removal keeps all seven entities, the child included.
        Assert.Equal(7, Entities.Count);
        // Clearing the scene removes every entity all the same.
        Run("press New");
        // Only the rebuilt walls remain.
        Assert.Single(Entities);
    }

    [Fact]
    public void RemovingAnEntityDetachesTheChildThatStays()
    {
        Start(0);
        Entity table = Find("Table 0"), kept = Find("Siege 0");
        Find("Siege 1").SetParent(table);
        kept.SetParent(table);
        kept.Deletable = false;
        table.Remove();
        // The table and its deletable child go, while the non-deletable child stays and loses its
        // parent.
        Assert.Null(Find("Table 0"));
        Assert.Null(Find("Siege 1"));
        Assert.Same(kept, Find("Siege 0"));
        Assert.Null(kept.Parent);
    }
}
