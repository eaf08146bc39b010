using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Base for every object placed in the scene; owns one root GameObject, keeps a parent/child entity
/// tree beside the transform tree, and holds permission bits in mConstraints.crud.
/// </summary>
public abstract class Entity
{
    protected GameObject                       mRoot;
    protected Entity                           mParent;
    protected List<Entity>                     mChildren = new List<Entity>();
    protected EntityConstraint.ConstraintData  mConstraints = EntityConstraint.DefaultConstraint();
    protected bool                             mSelected;
    /// <summary>
    /// Layer the root had at construction; restored when the entity is deselected.
    /// </summary>
    private   int                              mLocalLayer; // Saved layer
    protected Material                         mCustomColor;
    protected Material                         mLocalSelectionMaterial;
    protected Dictionary<GameObject, List<Material>> mLocalMaterial;

    public Entity Parent { get { return mParent; } }
    public string PrefabName { get { return mRoot.name; } set { mRoot.name = value; } }
    public Vector3 Position { get { return mRoot.transform.position; } }
    public Color CustomColor { get { return mCustomColor?.GetColor("_Color") ?? Color.white; } }
    public bool Select
    {
        get { return mSelected; }
        set
        {
            // Perform runs only on a true-to-false transition, so deselecting an already
            // unselected entity does nothing.
            if (mSelected && !value) Perform();
            // A non-selectable entity can never end up selected, whatever value is passed.
            mSelected = Selectable & value;
            Update();
        }
    }
    public bool Visible { get { return mRoot.activeSelf; } set { mRoot.SetActive(value); } }
    /// <summary>
    /// Bit 1 of crud; -2 clears only that bit (…11111110).
    /// </summary>
    public bool Deletable { get { return (mConstraints.crud & 1) > 0; } set { if (value) mConstraints.crud |= 1; else mConstraints.crud &= -2; } }
    /// <summary>
    /// Bit 4 of crud; clearing it also forces deselection so a locked entity cannot stay
    /// highlighted.
    /// </summary>
    public bool Selectable { get { return (mConstraints.crud & 4) > 0; } set { if (value) mConstraints.crud |= 4; else { mConstraints.crud &= -5; Select = false; } Update(); } }
    /// <summary>
    /// Bit 2 of crud; -3 clears only that bit (…11111101).
    /// </summary>
    public bool Movable { get { return (mConstraints.crud & 2) > 0; } set { if (value) mConstraints.crud |= 2; else mConstraints.crud &= -3; } }
    public bool IsWorkableArea { get; protected set; }
    public bool FixLocalMatrix { get { return mConstraints.fixLocalMatrix; } }
    public EntityConstraint.ConstraintData Constraints { get { return mConstraints; } }

    public Entity(GameObject go = null)
    {
        // A null GameObject gets a fresh empty one, so mRoot is never null after this constructor.
        mRoot = go ?? new GameObject("Unamed entity");
        // Each entity gets its own selection material copy so its emission colour can differ from
        // others.
        mLocalSelectionMaterial = Object.Instantiate(EntityManager.SelectionMaterial);
        mLocalMaterial = new Dictionary<GameObject, List<Material>>();
        mLocalLayer = mRoot.layer;
        Visible     = true;
        Deletable   = true;
        Selectable  = true;
        Movable     = true;
        IsWorkableArea = false;
    }
    public Entity(SaveData saveData)
    {
        mRoot = new GameObject(saveData.prefabName);
        mLocalSelectionMaterial = Object.Instantiate(EntityManager.SelectionMaterial);
        mLocalMaterial = new Dictionary<GameObject, List<Material>>();
        mLocalLayer = mRoot.layer;
        Visible = saveData.visible;
        Deletable = saveData.deletable;
        Selectable = saveData.selectable;
        IsWorkableArea = false;
        // Alpha 0 is the save marker for "no custom colour", matching the value written by
        // SaveData.
        if(saveData.customColor.a > 0f)
        {
            // We do not want to enable color if the custom color is not even set!
            SetCustomColor(saveData.customColor);
        }
        // Rotation is applied relative to the new object's identity rotation; the movable flag is
        // set afterwards, so an entity that is not movable still takes its saved place.
        Set(saveData.transform.position, Quaternion.Euler(saveData.transform.rotation));
        Movable = saveData.movable;
    }

    public enum Type { MeshEntity, ProceduralEntity, StaticEntity }
    [System.Serializable]
    public struct EntityInfo
    {
        public string       name;
        public Texture2D    thumbnail;
        public Type         type;
        public string       filepath;
        public EntityCRUD   cRUD;
        public EntityConstraint.ConstraintData constraints;
        /// <summary>
        /// Without a mesh name, the name is the file name minus extension, e.g. "models/chair.glb"
        /// gives "chair".
        /// </summary>
        public EntityInfo(Type type, string fullpath = "", string meshName = null)
        {
            this.type       = type;
            thumbnail       = null;
            filepath        = fullpath;
            name            = meshName ?? Path.GetFileNameWithoutExtension(fullpath);
            cRUD            = new EntityCRUD();
            constraints     = new EntityConstraint.ConstraintData();
        }
    }
    [System.Serializable]
    public class SaveData
    {
        public string                   className;
        public string                   prefabName;
        public string                   filepath;
        public bool                     visible;
        public bool                     selected;
        public bool                     deletable;
        public bool                     selectable;
        public bool                     movable;
        public TransformSaveData        transform;
        public Color                    customColor;
        public List<SaveData>           children;
        public List<Node>               nodes;
        public SaveData(Entity entity)
        {
            className   = entity.GetType().ToString();
            prefabName  = entity.PrefabName;
            visible     = entity.Visible;
            selected    = entity.mSelected;
            deletable   = entity.Deletable;
            selectable  = entity.Selectable;
            movable     = entity.Movable;
            transform   = new TransformSaveData(entity.mRoot.transform);
            // Alpha 0 encodes "no custom colour" so loading can tell it apart from a real white.
            customColor = entity.mCustomColor?.GetColor("_Color") ?? new Color(1f, 1f, 1f, 0f); // Determines whether the entity has a custom color or not
            children    = new List<SaveData>();
            foreach (Entity child in entity.mChildren)
            {
                children.Add(new SaveData(child));
            }
            if(entity is MeshEntity)
            {
                MeshEntity meshEntity = entity as MeshEntity;
                filepath = meshEntity.Filepath;
            }
            else if(entity is ProceduralEntity)
            {
                nodes = new List<Node>();
                // Walks from the last node back through each node's first parent, so nodes are
                // stored newest first.
                for(Node startNode = ((ProceduralEntity)entity).LastNode; startNode != null; startNode = startNode.GetParent(0)?.StartNode)
                {
                    nodes.Add(startNode);
                }
            }
        }
    }

    public abstract void Perform();
    /// <summary>
    /// Moves this entity and keeps each child entity at its current offset; children always get a
    /// relative rotation even when this call is absolute.
    /// </summary>
    public virtual void Set(Vector3 position, Quaternion? rotation = null, bool relative = true)
    {
        // We store that child are at a specific offset from the parent and thus, we update all child recursively
        if (!Movable) { Debug.LogWarning("This entity (" + PrefabName + ") is flagged as not movable."); return; }
        if (mRoot.transform.childCount > 0)
        {
            foreach (Entity entity in mChildren)
            {
                // Offset is read before this root moves; computing it after would collapse
                // children onto the new position.
                Vector3 diff = entity.Position - this.Position;
                entity.Set(position + diff, rotation, true); // Moving the Entity.
            }
        }
        mRoot.transform.position = position;
        if (relative)
        {
            // Relative mode multiplies onto the current rotation; a null rotation leaves it
            // unchanged.
            mRoot.transform.rotation *= rotation ?? Quaternion.identity;
        }
        else
        {
            mRoot.transform.rotation = rotation ?? Quaternion.identity;
        }
    }
    public virtual void SetConstraintData(EntityConstraint.ConstraintData data)
    {
        mConstraints = data;
    }
    public void SetCustomColor(Color value)
    {
        // The colour material is created lazily once and reused by later calls.
        if(mCustomColor == null) mCustomColor = Object.Instantiate(EntityManager.DefaultMaterial);
        mCustomColor.SetColor("_Color", value);
        Update();
    }
    public void SetGameObjectParent(GameObject parent)
    {
        mRoot.transform.SetParent(parent.transform);
    }
    /// <summary>
    /// Makes this entity a child of parent; null detaches it. Setting the current parent again does
    /// nothing.
    /// </summary>
    public void SetParent(Entity parent)
    {
        // Given object becomes a child. Here, we are setting the current object to a parent's child
        if(parent == null) // If we input a null parent, we are trying to detach any parenting link between this entity and the potential old parent
        {
            mParent?.RemoveChild(this);
            mParent = null;
        }
        else
        {
            if(parent != mParent) // Not the same parent => going with the assignation
            {
                // If the new parent is currently our child, that link is cut first so the two
                // never parent each other.
                if(mChildren.Contains(parent)) { RemoveChild(parent); } // Removing parent on the current object if has a child relation on the parent oject who is about to become a child
                mParent?.RemoveChild(this);      // Remove this child from his previous parent
                parent.AddChild(this);           // Adding this child from his new parent
            }
        }
    }
    /// <summary>
    /// Deletes children first, then detaches, unregisters and destroys the GameObject.
    /// Non-deletable entities are left untouched, including their children.
    /// </summary>
    public virtual void Remove()
    {
        if (!Deletable) { Debug.LogWarning("This entity (" + PrefabName + ") is flagged as not deletable."); return; }
        EntityManager manager = EntityManager.Instance;
        if (manager.SelectedEntity == this) manager.SelectedEntity = null;
        // Each child is removed once; a child that stays (non-deletable or static) is detached.
        foreach (Entity child in mChildren.ToArray()) { child.Remove(); child.SetParent(null); }
        mParent?.RemoveChild(this);
        manager.Unregister(mRoot);
        Object.Destroy(mRoot);
        Object.Destroy(mLocalSelectionMaterial);
        if (mCustomColor != null) Object.Destroy(mCustomColor);
    }
    public void ResetCustomColor()
    {
        if(mCustomColor != null)
        {
            Object.Destroy(mCustomColor);
            mCustomColor = null;
        }
        Update();
    }
    /// <summary>
    /// Rotates around point (default: own position) and carries child entities around the same
    /// point.
    /// </summary>
    public void RotateOnAxis(Vector3 axis, float degree, Vector3? point = null, bool ignoreRotationLock = false)
    {
        // Local rotation vector + WorldRotation * -Position
        if (!mConstraints.disableRotation | ignoreRotationLock)
        {
            if (point == null) point = mRoot.transform.position;
            if (mRoot.transform.childCount > 0)
            {
                foreach (Entity entity in mChildren)
                {
                    entity.RotateOnAxis(axis, degree, point);
                }
            }
            mRoot.transform.RotateAround(point ?? mRoot.transform.position, axis, degree);
        }
    }
    private void AddChild(Entity child) { child.mParent = this; mChildren.Add(child); }
    private void RemoveChild(Entity child) { child.mParent = null; mChildren.Remove(child); }

    public void EnableCollider(bool value)
    {
        Collider primary = mRoot.GetComponent<Collider>();
        if(primary != null) { primary.enabled    = value; }
        List<Collider> colliders = new List<Collider>();
        mRoot.GetComponentsInChildren(colliders);
        foreach(Collider collider in colliders) { collider.enabled = value; }
    }
    public void Update()
    {
        // Skips work once the root has been destroyed.
        if(mRoot != null) UpdateRecursive(this);
    }
    public bool CompareGameObject(GameObject target)
    {
        return mRoot == target;
    }
    public override string ToString()
    {
        return $"Entity {PrefabName}, Selected: {Select}, Selectable: {Selectable}";
    }

    private void UpdateRecursive(Entity entity)
    {
        UpdateHierarchy(entity.mRoot, entity);
        foreach(Entity child in entity.mChildren) { UpdateRecursive(child); }
    }
    /// <summary>
    /// Rebuilds materials and layers for go and every descendant GameObject; go is styled as
    /// selected while this entity or root is, and root supplies the colour and cached materials.
    /// </summary>
    private void UpdateHierarchy(GameObject go, Entity root)
    {
        Renderer meshrenderer = go.GetComponent<Renderer>();
        if (meshrenderer)
        {
            // We update the directly attached go child and its own children, childrens are NOT individual entity.
            Material[] materials = new Material[meshrenderer.materials.Length];
            if (root.Selectable) // If entity is selectable
            {
                if (mSelected || root.mSelected) // If this entity or the one that owns go is selected
                {
                    // Layer 8 marks selected objects.
                    go.layer = 8; // SELECTION layer
                    Color color = root.mCustomColor != null ? root.mCustomColor.GetColor("_Color") : Color.white;
                    root.mLocalSelectionMaterial.SetColor("_EmissionColor", color);
                    if (root is MeshEntity)
                    {
                        // Add Object Outline Surface
                        for (int i = 0; i < materials.Length; ++i) materials[i] = root.mLocalSelectionMaterial;
                    }
                    else // Procedural entity
                    {
                        // Assign the custom color, or keep the current material
                        for (int i = 0; i < materials.Length; ++i) materials[i] = root.mCustomColor ?? meshrenderer.materials[i];
                    }
                }
                else // Entity is not/no longer selected
                {
                    // Restores the layer saved at construction.
                    go.layer = root.mLocalLayer;
                    if (root.mCustomColor != null) // If the custom color is not null, assign
                    {
                        for (int i = 0; i < materials.Length; ++i) materials[i] = root.mCustomColor;
                    }
                    else // Else, assign the local material
                    {
                        if (root.mLocalMaterial.TryGetValue(go, out List<Material> mat))
                        {
                            // Assumes the cache holds at least as many materials as the renderer
                            // currently has.
                            for (int i = 0; i < materials.Length; ++i)
                                materials[i] = mat[i];
                        }
                    }
                }
            }
            else // Entity is not selectable
            {
                // Add Transparent Surface
                go.layer = 2; // MESH layer
                if (root.mCustomColor != null)
                {
                    for (int i = 0; i < materials.Length; ++i) materials[i] = root.mCustomColor;
                }
                else // If custom color is null, assign the local material (without selection)
                {
                    if (root.mLocalMaterial.TryGetValue(go, out List<Material> mat))
                    {
                        for (int i = 0; i < materials.Length; ++i)
                        {
                            materials[i] = mat[i];
                        }
                    }
                }
            }
            meshrenderer.materials = materials;

        }
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            UpdateHierarchy(go.transform.GetChild(i).gameObject, root);
        }
    }
    /// <summary>
    /// Snapshots the original materials of the root and every MeshFilter child so they can be
    /// restored after deselection or colour reset.
    /// </summary>
    protected void UpdateLocalMaterialCache()
    {
        // Entity's root material (null if no mesh renderer)
        if (mRoot.GetComponent<MeshFilter>() != null)
        {
            mLocalMaterial[mRoot] = new List<Material>();
            MeshRenderer meshrenderer = mRoot.GetComponent<MeshRenderer>();
            foreach (Material mat in meshrenderer.materials) mLocalMaterial[mRoot].Add(mat);
        }
        // Entity's child material
        foreach (Component comp in mRoot.GetComponentsInChildren<MeshFilter>())
        {
            mLocalMaterial[comp.gameObject] = new List<Material>();
            MeshRenderer meshrenderer = comp.gameObject.GetComponent<MeshRenderer>();
            foreach (Material mat in meshrenderer.materials) mLocalMaterial[comp.gameObject].Add(mat);
        }
    }
}

/// <summary>
/// Category set for an entity plus the shared rule table of which categories may stack on which.
/// </summary>
public class EntityCategory
{
    public enum Category { NoStack, Surface, Plant, Chair, Desktop }
    /// <summary>
    /// Must run before CanStackWith; the EntityManager constructor calls it.
    /// </summary>
    public static void LinkCategories()
    {
        CategoryPermissions = new Dictionary<Category, List<Category>>() // which categories can stack on me
        {
            { Category.Surface, new List<Category>(){ Category.Desktop} }
        };
    }

    private static Dictionary<Category, List<Category>> CategoryPermissions;

    private List<Category> mCategories;
    public EntityCategory(params Category[] categories)
    {
        mCategories = new List<Category>(categories);
    }

    // implicit cast caters the null initialization of an entity category.
    public static implicit operator EntityCategory(Category cat)
    {
        return new EntityCategory(cat);
    }
    public static implicit operator EntityCategory(List<Category> cats)
    {
        // The list is used as is, so later changes to it are visible here.
        return new EntityCategory() { mCategories = cats };
    }

    public bool CanStackWith(params Category[] targetCategories)
    {
        // Checking this objet against target categories that it wants to stack on
        if (targetCategories.Length == 0) return true;
        foreach (Category targetCategory in targetCategories) // For each targetted category
        {
            // Categories absent from the table, such as NoStack, accept nothing on top of them.
            if(CategoryPermissions.ContainsKey(targetCategory)) // Check whether is the specific category implements the category permission parameter
            {
                foreach (Category userCategory in mCategories) // Check for each item that I myself am
                {
                    if (CategoryPermissions[targetCategory].Contains(userCategory))
                        return true; // The target category contains a whitelisted category
                }
            }
        }
        return false; // All categories were not whitelisted
    }
}

[System.Serializable]
public struct EntityCRUD
{
    public bool Create;
    public bool Read;
    public bool Update;
    public bool Delete;
    public EntityCRUD(short value = 0)
    {
        Create  = (value & 8) > 0;
        Read    = (value & 4) > 0;
        Update  = (value & 2) > 0;
        Delete  = (value & 1) > 0;
    }
    /// <summary>
    /// Inverse of the constructor, e.g. Read and Delete give 4 + 1 = 5.
    /// </summary>
    public short ToBitmask()
    {
        short value = 0;
        if (Create) value += 8;
        if (Read)   value += 4;
        if (Update) value += 2;
        if (Delete) value += 1;
        return value;
    }
}
