/*
 * Snaps a raycast hit onto a plane through a bounded sub-volume of the entity. MagnetAxis first
 * checks that the hit point lies inside its BoundingSubVolume on the hit object. It then projects
 * the point onto a plane through the volume's centre, with a normal from GetAxis for the chosen
 * orientation. It can also build a rendered mesh of the volume on a target for display.
 */
using UnityEngine;
using Utils;

public abstract class Magnet {

    protected BoundingSubVolume mBounds;

    public abstract bool GetPosition (RaycastHit hit, out Vector3 position);
    public abstract GameObject GetVisibleMagnetOn (GameObject target);

    public Magnet (BoundingSubVolume bounds) {
        mBounds = bounds;
    }
}

public class MagnetAxis : Magnet {

    Plane mAxis;
    Orientation mAxisOrientation;

    public MagnetAxis(BoundingSubVolume bounds, Orientation axis = Orientation.Horizontal) : base(bounds)  {
        mAxis = new Plane();
        mAxisOrientation = axis;
    }

    #region base

    public override bool GetPosition(RaycastHit hit, out Vector3 position) {
        
        if (mBounds.Contains (hit.collider.gameObject, hit.point)) {

            mAxis.SetNormalAndPosition (mBounds.GetAxis (mAxisOrientation), mBounds.Center);
            position = mAxis.ClosestPointOnPlane (hit.point);
            return true;
        }

        // On a miss the position is negative infinity, so callers must check the result.
        position = Vector3.negativeInfinity;
        return false;
    }

    public override GameObject GetVisibleMagnetOn(GameObject target) {
        var visibility = new GameObject ("Visible Magnet Axis (" + target.name + ")");

        // Create surface mesh
        visibility.AddComponent<MeshFilter>().mesh = mBounds.GetOBBMesh(target, 0.02f, true);
        var renderer = visibility.AddComponent<MeshRenderer>();
        renderer.material = Resources.Load("BoundingSubvolumeMaterial") as Material;
        renderer.receiveShadows = false;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        return visibility;
    }

    #endregion

}
