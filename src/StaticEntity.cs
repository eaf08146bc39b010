using UnityEngine;

using static EntityManager;

/// <summary>
/// An entity that is not movable or deletable and is simply placed in the scene.
/// </summary>
public class StaticEntity : Entity
{
    /// <summary>
    /// Constructor for a static entity.
    /// </summary>
    /// <param name="objectToAttach"></param>
    public StaticEntity(GameObject objectToAttach) : base(objectToAttach)
    {
        // Static entities are never movable or deletable.
        Movable = false;
        Deletable = false;
        Perform();
    }
    //==========
    public StaticEntity(SaveData saveData) : base (saveData)
    {
        // The root made by the base constructor is discarded, and an existing scene object found
        // by prefab name takes its place, or an empty one of that name when there is none.
        EntityManager.Instance.Unregister(mRoot);
        GameObject.Destroy(mRoot);

        // swap root to the one specified
        mRoot = GameObject.Find(saveData.prefabName) ?? new GameObject(saveData.prefabName);

        // A zero alpha means no custom colour was saved.
        if(saveData.customColor.a > 0)
        {
            SetCustomColor(saveData.customColor);
        }
    }
    public override void Perform()
    {
        SetConstraintData(EntityConstraint.DefaultConstraint());
        Movable = Deletable = false;

        EntityManager.Instance.Register(mRoot, this);
        EntityConstraint.UpdateCache(mRoot);
        UpdateLocalMaterialCache();
        Update();
    }

    public override void Remove()
    {
        // Only unregisters the entity; the scene object is left in place.
        EntityManager.Instance.Unregister(mRoot);
    }
}
