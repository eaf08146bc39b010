using System.Collections.Generic;
using UnityEngine;
using Utils;
using System;

/// <summary>
/// Decides where an entity may be placed: by surface type (wall, floor, ceiling), by category
/// stacking rules and by optional magnet sub-volumes that snap the hit point.
/// </summary>
public class EntityConstraint {

    /// <summary> Cache of all constraints of all walkable objects </summary>

    private static Dictionary<GameObject, Dictionary<Type, bool>> sConstraintCache = null;
    /// <summary>
    /// Computes surface types once per object and recurses into every child, so one call on a root
    /// fills the cache for the whole hierarchy. Objects on layer 2 or without a Collider get no
    /// entry, though their children are still visited.
    /// </summary>
    public static void UpdateCache(GameObject target) {
        
        if (sConstraintCache == null) {
            sConstraintCache = new Dictionary<GameObject, Dictionary<Type, bool>>();
        }

        // An object already cached is never recomputed, so geometry changed after the first call
        // keeps its old flags.
        if (!sConstraintCache.ContainsKey(target)
            && target.layer != 2
            && target.GetComponent<Collider>() != null) {

            sConstraintCache[target] = new Dictionary<Type, bool>();

            var constraints = sConstraintCache[target];
            // All three types are always written, so CanBeValid can index any Type without a
            // missing-key lookup.
            constraints[Type.Wall] = Geometry.HasTrianglePerpendicular (target, Vector3.up, mToleranceAngle);
            constraints[Type.Floor] = Geometry.HasTriangleInPlane (target, Vector3.up, mToleranceAngle);
            constraints[Type.Ceiling] = Geometry.HasTriangleInPlane (target, Vector3.down, mToleranceAngle);

        }
        
        for (int i = 0; i < target.transform.childCount; ++i) {
            UpdateCache(target.transform.GetChild(i).gameObject);
        }
    }

    /// <summary> Defines the default constraint data. </summary>
    public static ConstraintData DefaultConstraint () {
        // Null-free defaults: empty lists and a zero-length bounds array let Set run its loops
        // without guards.
        return new ConstraintData {
            types = new List<Type> (),
            crud = 0b001111,
            categories = new List<EntityCategory.Category> (),
            boundsArray = new float[0],
            positionoffset = Vector3.zero,
            rotationOffset = Vector3.zero,
            disableRotation = true,
            fixLocalMatrix = false
        };
    }

    #region Constraint definition

    /// <summary> Defines the way an entity can be constrained </summary>
    public enum Type { Wall, Floor, Ceiling };

    /// <summary> Defines the informations needed to initialize an Entity </summary>
    [Serializable]
    public struct SaveData {
        public string PrefabTarget;
        public ConstraintData Constraints;   

        public SaveData(string prefabName, ConstraintData constraints) {
            this.PrefabTarget = prefabName;
            this.Constraints = constraints;
        }            
    };

    /// <summary> Fully describes the constraint of an entity. </summary>
    [Serializable]
    public struct ConstraintData {
        
        public List<Type> types;

        /// <summary>
        /// Bit flags; the default 0b001111 sets the four low bits and leaves the fifth clear.
        /// </summary>
        [HideInInspector]
        public short crud;  // create, read, update, delete, boost

        public List<EntityCategory.Category> categories;

        /// <summary>
        /// Flat groups of six floats per magnet: minX, maxX, minY, maxY, minZ, maxZ. The length
        /// must be a multiple of 6, or Set reads past the end.
        /// </summary>
        public float[] boundsArray;
        public Vector3 positionoffset;
        public Vector3 rotationOffset;
        public bool disableRotation;
        public bool fixLocalMatrix;

    }

    #endregion

    #region Constraint definition


    /// <summary> Enumerates the different ways an entity can be magnified onto an other. </summary>
    private List<Type> mTypes;

    private EntityCategory mCategory;
    /// <summary> List of Magnet; each magnet describes a subvolume of the entity to be magnified </summary>
    private List<Magnet> mMagnets;

    private GameObject mVisibleConstraints = null;

    /// <summary> Maximal angle between the hit perpendicular and the target perpendicular required order to be valid </summary>
    private const float mToleranceAngle = 40.0f;

    public EntityConstraint() {
        mTypes = new List<Type>();
        mCategory = new EntityCategory();
        mMagnets = new List<Magnet>();
    }

    /// <summary>
    /// Returns without clearing only when both types and categories are null. If just one of them
    /// is null, Clear runs and the later foreach or cast meets the null.
    /// </summary>
    public void Set (ConstraintData cstrData) {

        // Empty constraints
        if (cstrData.types == null && cstrData.categories == null) {
            return;
        }

        // Clear also destroys any shown workable-area objects, because they were built from the
        // old magnets.
        Clear ();

        foreach (var type in cstrData.types) {
            mTypes.Add (type);
        }

        mCategory = cstrData.categories;

        // Turns each min/max group into a centred Bounds; e.g. x 1..3 gives centre 2 and size 2.
        for (int i = 0; i < cstrData.boundsArray.Length; i += 6) {
            var center = new Vector3 (
                 0.5f * (cstrData.boundsArray [i + 1] + cstrData.boundsArray [i + 0]),
                 0.5f * (cstrData.boundsArray [i + 3] + cstrData.boundsArray [i + 2]),
                 0.5f * (cstrData.boundsArray [i + 5] + cstrData.boundsArray [i + 4]));
            var size = new Vector3 (
                 cstrData.boundsArray[i + 1] - cstrData.boundsArray[i + 0],
                 cstrData.boundsArray[i + 3] - cstrData.boundsArray[i + 2],
                 cstrData.boundsArray[i + 5] - cstrData.boundsArray[i + 4]);
            var bounds = new Bounds (center, size);
            mMagnets.Add (new MagnetAxis (new BoundingSubVolume (bounds)));
        }
    }

    /// <summary> Clear constraint settings </summary>
    public void Clear () {
        ShowOff ();
        mTypes.Clear();
        mCategory = null;
        mMagnets.Clear();
    }

    #endregion

    #region Test

    #region ray test

    /// <summary> Tests wether the hit respects the constraints and return the position to expressed it in world-space 
    /// </summary> 
    /// <param name="hit"> Raycas information </param>
    /// <param name="position"> Valid construct position </param>
    public bool Test(RaycastHit hit, out Vector3 position) {
        // Magnets are tried in list order, and the first one whose volume contains the hit decides
        // the position.
        if (IsValid (hit) == true) {
            
            // Does not contains magnet; hit is valid
            if (mMagnets.Count == 0) {
                position = hit.point;
                return true;
            }

            // Find which magnet is valid
            foreach (var magnet in mMagnets) {
                if (magnet.GetPosition (hit, out position) == true) {
                    return true;
                }
            }               
        }

        // On failure the raw hit point is still returned, so callers must check the result before
        // using it.
        position = hit.point;
        return false;
    }

    #endregion

    #region initialization test

    /// <summary>
    /// Only tells whether the object has any triangle matching one of the allowed types, not where
    /// on the object. The target must be cached by UpdateCache first, or the dictionary lookup
    /// throws, and UpdateCache adds nothing for layer 2 or collider-less objects.
    /// </summary>
    private bool CanBeValid (GameObject target) {
        // Create new target
        UpdateCache(target);

        // Test
        var constraints = sConstraintCache[target];
        // With an empty mTypes this returns false, whereas IsValid treats an empty list as
        // allowing everything.
        foreach (var type in mTypes) {
            if (constraints[type] == true) {
                return true;
            }
        }

        return false;
    }

    #endregion

    /// <summary> Tests wether the hit respects the settings </summary>
    private bool IsValid(RaycastHit hit) {

        // Check category
        var entity = EntityManager.Instance.FindEntity (hit.collider.gameObject, false);
        // The category check comes first, so a forbidden stack is rejected even when the surface
        // angle fits.
        if (entity != null && mCategory.CanStackWith (entity.Constraints.categories.ToArray ()) == false) {
            return false;
        }

        // Empty list
        if (mTypes.Count == 0) {
            return true;
        }

        // Passing any one listed type is enough; the types are alternatives, not requirements that
        // must all hold.
        foreach (var type in mTypes) {
            switch (type) {
                case Type.Wall:
                    if (Geometry.IsPerpendicular(hit.normal, Vector3.up, mToleranceAngle)) {
                        return true;
                    }
                    break;
                case Type.Floor:
                    if (Geometry.IsInPlane(hit.normal, Vector3.up, mToleranceAngle)) {
                        return true;
                    }
                    break;
                case Type.Ceiling:
                    if (Geometry.IsInPlane(hit.normal, Vector3.down, mToleranceAngle)) {
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    #endregion

    #region Debug

    /// <summary> Shows where the entity can be placed in the scene </summary>
    public GameObject GetVisualWorkableAreas() {

        // The previous container is destroyed only after the new one is built, so some container
        // always exists while ShowOn runs.
        var oldObject = mVisibleConstraints;
        mVisibleConstraints = new GameObject("Visible constraints");

        List<GameObject> targets = new List<GameObject> ();
        // Only collider objects that also have a MeshFilter are kept, since the triangle tests
        // need a mesh.
        foreach (var collider in GameObject.FindObjectsOfType(typeof(Collider))) {

            GameObject target = (collider as Collider).gameObject;

            if (target.GetComponent<MeshFilter>()) {
                targets.Add (target);
            }
        }

        foreach (var target in targets) {
            if (target && target.layer != 2) {

                var entity = EntityManager.Instance.FindEntity(target, true);

                bool isWorkable = entity == null || entity.IsWorkableArea == true;

                // Entities count only when marked as workable areas; scene objects with no entity
                // always count.
                if (isWorkable && CanBeValid(target)) {
                    ShowOn (target);
                }
            }
        }

        UnityEngine.Object.Destroy (oldObject);
        return mVisibleConstraints;
    }

    /// <summary>
    /// Expects mVisibleConstraints to be non-null; it is set by GetVisualWorkableAreas and cleared
    /// by ShowOff.
    /// </summary>
    public void ShowOn(GameObject target) {
       foreach (var magnet in mMagnets) {
            magnet.GetVisibleMagnetOn (target).transform.SetParent (mVisibleConstraints.transform);
        }
    }

    public void ShowOff () {
        UnityEngine.Object.Destroy (mVisibleConstraints);
        mVisibleConstraints = null;
    }

    #endregion
}
