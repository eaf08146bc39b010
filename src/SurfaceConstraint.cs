using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// Holds its own cache, type list and tolerance, which hide the base members of the same names; the
/// base methods still use the base fields.
/// </summary>
public class SurfaceConstraint : EntityConstraint {

    /// <summary> Cache of all constraints of all walkable objects </summary>

    private static Dictionary<GameObject, Dictionary<EntityConstraint.Type, bool>> sConstraintCache = null;

    /// <summary> List of valid constraint for a piece of furniture </summary>
    private Type[] mTypes;

    /// <summary> Maximal angle between the hit perpendicular and the target perpendicular required order to be valid </summary>
    private const float mToleranceAngle = 40.0f;

    #region base

    /// <summary>
    /// The params array is stored as is, not copied, so later changes by the caller are seen here.
    /// </summary>
    public SurfaceConstraint (params Type[] types) {

        mTypes = types;
    }

    #endregion

}
