/*
 * Keeps a single lazily created manager that maps GameObjects to the entities that own them,
 * tracks the current selection and targeting mode, builds entities by type name through
 * reflection, and loads glTF models from URLs. Register walks a GameObject and all its descendants
 * so that a raycast hit on any child mesh resolves, through FindEntity, to its owning entity;
 * Entity.Remove undoes this through Unregister. Selection goes from Select or callers into the
 * SelectedEntity setter, which toggles Entity.Select on the old and new entity. URL loading runs
 * on a temporary EntityWebLoader GameObject that caches each imported model and hands out clones.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityGLTF.Loader;
using UnityGLTF;
using System;
using System.Runtime.ExceptionServices;
using System.Reflection;

public class EntityManager
{
    private static EntityManager instance;
    /// <summary>
    /// LinkCategories fills the static permission table that EntityCategory.CanStackWith reads, so
    /// it runs when the manager is first built.
    /// </summary>
    private EntityManager()
    {
        mEntities           = new List<Entity>();
        mLookupTable        = new Dictionary<GameObject, Entity>();
        EntityCategory.LinkCategories();
    }

    public static Material DefaultMaterial { get; private set; }
    public static Material SelectionMaterial { get; private set; }
    public static EntityManager Instance
    {
        get
        {
            // The static materials are loaded before the instance exists; Entity constructors copy
            // SelectionMaterial, which stays null until this getter has run once.
            if(instance == null)
            {
                savepath = Application.persistentDataPath + "/save.json";
                DefaultMaterial = Resources.Load<Material>("Materials/DefaultEntityMaterial");
                SelectionMaterial = Resources.Load<Material>("Materials/DefaultSelectionMaterial");
                instance = new EntityManager();
            }
            return instance;
        }
    }
    public enum TargetingMode { Mouse, Camera, Disable }
    public Entity SelectedEntity
    {
        get { return mSelectedEntity; }
        set
        {
            // The old selection is cleared only when it changes to null or to a selectable entity;
            // value?.Selectable is null for a null value, and null != false holds.
            if (value != mSelectedEntity && mSelectedEntity != null && value?.Selectable != false) mSelectedEntity.Select = false;
            if (value == null) { mSelectedEntity = null; return; }
            // A non-selectable value leaves the current selection unchanged.
            if (value.Selectable)
            {
                value.Select = true;
                // Entity.Select stores Selectable & value, so it reads back true here because the
                // branch already checked Selectable.
                mSelectedEntity = value.Select ? value : null;
            }
        }
    }
    public TargetingMode Targeting
    {
        get { return mTargetingMode; }
        set
        {
            mTargetingMode = value;
            // Camera mode locks the mouse; Mouse and Disable both unlock it.
            if(mTargetingMode == TargetingMode.Camera)
            {
                GUIManager.Instance.LockMouse();
            }
            else
            {
                GUIManager.Instance.UnlockMouse();
            }
        }
    }
    private List<Entity>            mEntities;
    private Dictionary<GameObject, Entity> mLookupTable;
    private Entity                  mSelectedEntity;
    private TargetingMode           mTargetingMode;
    [System.Serializable]
    public struct SaveProject
    {
        public string version;
        public SceneLoader.SaveData scene;
    }
    private const string mVersion = "1.3";
    private static string savepath;

    public class EntityWebLoader : MonoBehaviour
    {
        /// <summary>
        /// Holds the inactive, hidden imported original per URL; callers only ever receive clones
        /// of it.
        /// </summary>
        private static Dictionary<string, GameObject> mCache = new Dictionary<string, GameObject>();
        // Dictionary to track whether a URL is currently being downloaded has been previously downloaded. If so, we do not retrigger the call.
        private static Dictionary<string, EntityWebLoader> mLoadingObjects = new Dictionary<string, EntityWebLoader>(); 
        public delegate void entityLoadedEvent(GameObject loadedObject);
        public event entityLoadedEvent OnEntityLoaded;
        /// <summary>
        /// Three cases: a cached URL is cloned at once, a URL already downloading is waited on, and
        /// any other URL starts a new download.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (mCache.ContainsKey(url)) // If the object's URL has already been downloaded, just relay it
            {
                Relay(mCache[url]);
            }
            else // If the object's URL is currently being downloaded, just subscribe to the event of the current downloader to wait for download result
            {
                if (mLoadingObjects.ContainsKey(url))
                {
                    // This loader's Relay runs when the active loader relays, so this loader
                    // clones the result and destroys itself too.
                    mLoadingObjects[url].OnEntityLoaded += Relay;
                }
                else // Object's URL is not previously downloaded and not currently being downloaded, start the download
                    StartCoroutine(ProcessLoading(url));
            }
        }
        private IEnumerator ProcessLoading(string url)
        {
            // Registered before the first yield so that LoadUrl calls for the same URL made during
            // the download subscribe instead of downloading again.
            mLoadingObjects[url] = this;
            using UnityWebRequest webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.isDone && !webRequest.isNetworkError && !webRequest.isHttpError)
            {
                // The download is written to a file named after the last part of the URL, and the
                // glTF importer reads it back from that path.
                string localpath = Path.Combine(Application.persistentDataPath, Path.GetFileName(url));
                using (var fileStream = new FileStream(localpath, FileMode.Create))
                {
                    fileStream.Write(webRequest.downloadHandler.data, 0, webRequest.downloadHandler.data.Length);
                    fileStream.Flush();
                }

                var importOptions = new ImportOptions
                {
                    DataLoader = new FileLoader(".")
                };
                GLTFSceneImporter importer = new GLTFSceneImporter(localpath, importOptions);

                Action<GameObject, ExceptionDispatchInfo> callback = (obj, ex) =>
                {
                    if (obj == null)
                    {
                        Debug.LogException(ex.SourceException);
                        Debug.LogError("Unable to load " + url + ".");
                        // Removing the URL lets a later LoadUrl start a fresh download.
                        mLoadingObjects.Remove(url);
                        Destroy(gameObject);
                        return;
                    }
                    Debug.Log("Android mesh loading...");
                    Debug.Log("Load from " + url);
                    // The cached original is kept inactive; Relay activates each clone it hands
                    // out.
                    obj.SetActive(false);
                    obj.hideFlags = HideFlags.HideInHierarchy; // hides the cached object (other clone hide flag will still persists, see Relay)
                    mCache[url] = obj;
                    mLoadingObjects.Remove(url);
                    Relay(obj);
                };
                // The loader is destroyed by the callback, through Relay on success, once the
                // import has finished.
                importer.LoadSceneAsync(callback: callback);
            }
            else
            {

                Debug.LogError("An error has occured while loading " + url);
                Debug.LogError(webRequest.error);
                mLoadingObjects.Remove(url);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Nothing is cloned or destroyed while no handler is subscribed, so the loader GameObject
        /// then stays in the scene.
        /// </summary>
        private void Relay(GameObject go)
        {
            if(OnEntityLoaded != null)
            {
                GameObject cloned = Instantiate(go);
                cloned.SetActive(true);
                OnEntityLoaded(cloned);
                Destroy(this.gameObject);
            }
        }
    }

    public Entity CreateEntity(Entity.Type type, Entity parent = null, string filepath = null, string prefabName = null, Entity.SaveData saveData = null)
    {
        // The concrete class is found by matching its simple name to the enum name, e.g.
        // Type.MeshEntity finds the class named MeshEntity; Array.Find takes the first match.
        Type entityType = Array.Find(Assembly.GetExecutingAssembly().GetTypes(), t => t.Name == type.ToString());
        // Without save data, MeshEntity gets the file path as its constructor argument and the
        // other types use their parameterless constructor.
        Entity entity = saveData == null ?
            (type == Entity.Type.MeshEntity ? Activator.CreateInstance(entityType, filepath) as Entity : Activator.CreateInstance(entityType) as Entity) :
            Activator.CreateInstance(entityType, saveData) as Entity;
        // The name comes from prefabName first, then the saved name, then the enum name, so
        // CreateEntity(Type.StaticEntity) is named "StaticEntity".
        entity.PrefabName = prefabName ?? saveData?.prefabName ?? type.ToString(); // Only used by Mesh Entity
        // A null parent leaves the new entity unparented, since it has no earlier parent to detach
        // from.
        entity.SetParent(parent);
        return entity;
    }
    public StaticEntity AttachGameObjectToEntity(GameObject gameObject)
    {
        return new StaticEntity(gameObject);
    }
    public void AttachModelFromUrl(EntityWebLoader.entityLoadedEvent entityHandler, string meshUrl)
    {
        GameObject gameObject = new GameObject("EntityLoader");
        EntityWebLoader loader = gameObject.AddComponent<EntityWebLoader>();
        loader.OnEntityLoaded += entityHandler;
        loader.LoadUrl(meshUrl);
    }
    /// <summary>
    /// Every entity is made deletable so that Remove does not return early. The loop keeps taking
    /// index 0 because each Remove reaches Unregister, which takes the entity out of mEntities.
    /// </summary>
    public void RemoveAllEntities()
    {
        SelectedEntity = null;
        foreach(Entity entity in mEntities)
        {
            entity.Deletable = true;
        }
        while (mEntities.Count > 0) mEntities[0].Remove();
    }
    /// <summary>
    /// The first entity registered for a GameObject keeps it, and every descendant maps to the same
    /// entity, so any child mesh resolves to its owner.
    /// </summary>
    public void Register(GameObject go, Entity entity)
    {
        if(!mEntities.Contains(entity))
            mEntities.Add(entity);
        if(!mLookupTable.ContainsKey(go))
            mLookupTable[go] = entity;
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            Register(go.transform.GetChild(i).gameObject, entity);
        }
    }
    /// <summary>
    /// Each descendant is unregistered as well; a descendant mapped to another entity also removes
    /// that entity from mEntities.
    /// </summary>
    public void Unregister(GameObject go)
    {
        if(!mLookupTable.ContainsKey(go)) // Safe check to see whether this gameobject is indeed registered in this manager and its child
        {
            Debug.LogWarning(go.name + " is not associated with an Entity. Unregistering canceled.");
            return;
        }
        mEntities.Remove(mLookupTable[go]);
        mLookupTable.Remove(go);
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            Unregister(go.transform.GetChild(i).gameObject);
        }
    }
    public bool Select(EntityCamera camera, out Entity entity)
    {
        // The ray is always built from the mouse position, whatever the current targeting mode.
        if(Physics.Raycast(camera.GetRay(TargetingMode.Mouse), out RaycastHit hit, Mathf.Infinity))
        {
            // Any registered hit on a selectable entity counts, including child meshes of an entity.
            if(FindEntity(hit.collider.gameObject, false) is Entity target && target.Selectable)
            {
                // The result is read back from SelectedEntity, so it reflects what the setter
                // actually kept.
                entity = SelectedEntity = target;
                return SelectedEntity != null;
            }
        }
        entity = null;
        return false;
    }
    
    public bool Unselect()
    {
        if (SelectedEntity != null) { SelectedEntity = null; return true; }
        return false;
    }
    public void EnableColliders<T>(bool value)
    {
        foreach(Entity entity in mEntities)
        {
            // The filter uses the runtime type, so T can be a base class or an interface.
            if (entity is T) entity.EnableCollider(value);
        }
    }
    public Entity FindEntity(GameObject target, bool excludeNotWorkableArea = false)
    {
        if (target == null) return null;

        if (mLookupTable.ContainsKey(target))
        {
            Entity entity = mLookupTable[target];
            // When excludeNotWorkableArea is true, only entities flagged as workable areas are
            // returned.
            if (!excludeNotWorkableArea || entity.IsWorkableArea)
                return entity;
        }
        return null;
    }
    /// <summary>
    /// Returns the manager's own list, so callers see later registrations and removals.
    /// </summary>
    public List<Entity> GetEntities(Scene scene) { return mEntities; }
}
