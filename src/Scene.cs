using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The room: its cameras, the entity selection, entity creation and the scene's JSON form.
/// </summary>
public class Scene
{
    #region Events

    public delegate void SceneEvent();

    /// <summary>
    /// Raised when an entity was selected.
    /// </summary>
    public event SceneEvent OnSelect;

    /// <summary>
    /// Raised when an entity was unselected.
    /// </summary>
    public event SceneEvent OnUnselect;

    #endregion

    #region Object

    private List<EntityCamera> mCameras = new List<EntityCamera>();
    private EntityCamera mActiveCamera;

    #endregion

    #region Properties

    public EntityCamera ActiveCamera { get { return mActiveCamera; } }
    public Entity SelectedEntity { get { return EntityManager.Instance.SelectedEntity; } }

    #endregion

    #region Cameras

    /// <summary>
    /// Creates a camera of the given type with its controller and makes it the active one.
    /// </summary>
    public EntityCamera CreateCamera(EntityCamera.Type type, EntityCamera.Controller controller)
    {
        return SetActiveCamera(controller == EntityCamera.Controller.FirstPerson ? new FirstPersonCamera() : new EntityCamera(type));
    }

    /// <summary>
    /// Wraps an existing camera in the given controller and makes it the active one.
    /// </summary>
    public EntityCamera AddCamera(Camera camera, EntityCamera.Controller controller)
    {
        return SetActiveCamera(controller == EntityCamera.Controller.FirstPerson ? new FirstPersonCamera(camera) : new EntityCamera(EntityCamera.Type.Perspective, camera));
    }

    private EntityCamera SetActiveCamera(EntityCamera camera)
    {
        mCameras.Add(camera);
        camera.Active = true;
        mActiveCamera = camera;
        return camera;
    }

    #endregion

    #region Selection

    /// <summary>
    /// Selects the entity under the pointer of the active camera.
    /// </summary>
    public bool Select(out Entity entity)
    {
        if (EntityManager.Instance.Select(mActiveCamera, out entity))
        {
            OnSelect?.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// True if an entity was unselected.
    /// </summary>
    public bool Unselect()
    {
        if (EntityManager.Instance.Unselect())
        {
            OnUnselect?.Invoke();
            return true;
        }
        return false;
    }

    public void RemoveSelectedEntity()
    {
        SelectedEntity?.Remove();
    }

    private void Select(Entity entity)
    {
        EntityManager.Instance.SelectedEntity = entity;
        if (SelectedEntity != null) OnSelect?.Invoke();
    }

    #endregion

    #region Creation

    /// <summary>
    /// Creates a MeshEntity from a Resources prefab, a StreamingAssets .gltf or an http(s) URL,
    /// loads its model and selects it.
    /// </summary>
    public MeshEntity CreateMeshEntity(string filepath, string name)
    {
        var entity = EntityManager.Instance.CreateEntity(Entity.Type.MeshEntity, null, filepath, name) as MeshEntity;
        entity.Perform();
        Select(entity);
        return entity;
    }

    /// <summary>
    /// Creates an entity of the given type and selects it; it is performed when it is finished.
    /// </summary>
    public Entity CreateEntity(Entity.Type type, string name)
    {
        Entity entity = EntityManager.Instance.CreateEntity(type, null, null, name);
        Select(entity);
        return entity;
    }

    /// <summary>
    /// Makes a MeshEntity of an active clone of the template, so the template outlives the entity.
    /// </summary>
    public MeshEntity CreateMeshEntityFromGameObject(GameObject template)
    {
        GameObject clone = Object.Instantiate(template);
        clone.SetActive(true);
        return new MeshEntity(clone);
    }

    /// <summary>
    /// Removes every entity.
    /// </summary>
    public void Clear()
    {
        Unselect();
        EntityManager.Instance.RemoveAllEntities();
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Hands the JSON of every root entity (children nest in their parent) and camera to the
    /// delegate.
    /// </summary>
    public void Serialize(SceneLoader.SaveDelegate saveDelegate, bool prettyPrint)
    {
        var saveData = new SceneLoader.SaveData();
        foreach (Entity entity in EntityManager.Instance.GetEntities(this))
        {
            if (entity.Parent == null) saveData.entities.Add(new Entity.SaveData(entity));
        }
        foreach (EntityCamera camera in mCameras)
        {
            saveData.cameras.Add(new EntityCamera.SaveData(camera));
        }
        saveDelegate(JsonUtility.ToJson(saveData, prettyPrint));
    }

    /// <summary>
    /// Creates the saved entities and their children, and moves the active camera to the saved
    /// active one. Null or empty JSON loads nothing.
    /// </summary>
    public void Deserialize(string json)
    {
        if (string.IsNullOrEmpty(json)) return;
        var saveData = JsonUtility.FromJson<SceneLoader.SaveData>(json);
        foreach (Entity.SaveData entityData in saveData.entities)
        {
            Deserialize(entityData, null);
        }
        foreach (EntityCamera.SaveData cameraData in saveData.cameras)
        {
            if (cameraData.active && mActiveCamera != null)
            {
                mActiveCamera.Position = cameraData.position;
                mActiveCamera.Rotation = cameraData.rotation;
            }
        }
    }

    private void Deserialize(Entity.SaveData saveData, Entity parent)
    {
        var type = (Entity.Type)System.Enum.Parse(typeof(Entity.Type), saveData.className);
        Entity entity = EntityManager.Instance.CreateEntity(type, parent, saveData.filepath, saveData.prefabName, saveData);
        entity.Perform();
        foreach (Entity.SaveData child in saveData.children)
        {
            Deserialize(child, entity);
        }
    }

    #endregion
}
