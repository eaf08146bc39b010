/*
 * Wraps one model as the child named "Mesh" under the entity root and loads it lazily in Perform,
 * choosing the source from Filepath: a cube when it is empty, a load through EntityManager for
 * "http" paths and ".gltf" files, otherwise a Resources prefab. Every successful source ends in
 * AttachModel, which parents the model, applies the constraint offsets, adds colliders and
 * registers the root. SetConstraintData and SetOffset keep the model's local pose in step with the
 * offsets held in mConstraints.
 */
using System.IO;

using UnityEngine;

using static EntityManager;

/// <summary>
/// An entity that makes its root object with a mesh inside.
/// </summary>
public class MeshEntity : Entity
{
    private GameObject mObject;

    public string Filepath { get; set; }

    public MeshEntity(string filepath) : base((GameObject)null)
    {
        Filepath = filepath;
    }

    public MeshEntity(SaveData saveData) : base(saveData)
    {
        Filepath = saveData.filepath;
        PrefabName = saveData.prefabName;
    }

    /// <summary>
    /// Filepath stays empty and the given object is attached at once, so a later Perform finds
    /// mObject set and returns early.
    /// </summary>
    public MeshEntity(GameObject gameObject) : base ((GameObject)null)
    {
        Filepath = "";
        PrefabName = gameObject.name;
        AttachModel(gameObject);
    }

    public override void Perform()
    {
        //we already have a model we dont have to do anything
        if (mObject != null)
        {
            return;
        }

        //we have no model, we assume we want a cube.
        if (Filepath == "")
        {
            AttachModel(GameObject.CreatePrimitive(PrimitiveType.Cube));
            return;
        }

        // load glb model from url
        if (Filepath.StartsWith("http"))
        {
            LoadUrl(Filepath);
            return;
        }

        // if filepath, check for extension
        if (Path.GetExtension(Filepath) == ".gltf")
        {
            // A relative path such as "models/chair.gltf" is resolved under the streaming assets
            // folder; the match is exact, so other extensions, ".glb" included, fall through to
            // Resources.Load.
            LoadUrl(Application.streamingAssetsPath + "/" + Filepath);
            return;
        }

        // else try to load as prefab from /resources
        GameObject prefab = Resources.Load<GameObject>(Filepath);
        if (prefab != null)
        {
            GameObject go = Object.Instantiate(prefab);

            if (go != null)
            {
                AttachModel(go);
            }
            else
            {
                Debug.LogError("Failed to load model " + Filepath + " in Resources/Models. Check whether the model exists in this directory.");
            }
        }
        else
        {
            Debug.LogError("File not found @ (" + Filepath + ")");
        }
    }

    private void AttachModel(GameObject child)
    {
        mObject = child;
        mObject.name = "Mesh";
        mObject.transform.SetParent(mRoot.transform, false);

        // Offsets are applied as soon as the model has a parent, since SetOffset leaves the
        // transform alone while mObject is null.
        SetOffset(mConstraints.positionoffset, mConstraints.rotationOffset);

        // ensure correct collider
        Component[] filters = mObject.GetComponentsInChildren<MeshFilter>();
        foreach (Component filter in filters)
        {
            if (filter.gameObject.GetComponent<Collider>() == null)
            {
                // Each object that has a MeshFilter but no collider gets a BoxCollider, so every
                // mesh part of the model carries a collider.
                filter.gameObject.AddComponent<BoxCollider>();
            }
        }

        // Registration and cache refresh live here rather than in Perform because, for URL loads,
        // this runs later as the loader's callback.
        EntityManager.Instance.Register(mRoot, this);
        EntityConstraint.UpdateCache(mRoot);
        UpdateLocalMaterialCache();
        Update();
    }
    private void LoadUrl(string meshUrl)
    {
        // AttachModel is handed over as the callback, so nothing is attached or registered until
        // the loader calls it.
        EntityManager.Instance.AttachModelFromUrl(new EntityWebLoader.entityLoadedEvent(this.AttachModel), meshUrl);
    }

    public override void SetConstraintData(EntityConstraint.ConstraintData data)
    {
        base.SetConstraintData(data);

        if (mObject != null)
        {
            SetOffset(mConstraints.positionoffset, mConstraints.rotationOffset);
        }
    }

    public void SetOffset(Vector3? poffset = null, Vector3? roffset = null)
    {
        // A null argument resets that offset to zero, so SetOffset() with no arguments clears
        // both.
        mConstraints.positionoffset = poffset ?? Vector3.zero;
        mConstraints.rotationOffset = roffset ?? Vector3.zero;

        if (mObject != null)
        {
            mObject.transform.localPosition = mConstraints.positionoffset;
            mObject.transform.localRotation = Quaternion.Euler(mConstraints.rotationOffset);
        }
    }

    public override string ToString()
    {
        return PrefabName;
    }
}
