using UnityEngine;

/// <summary>
/// The placement cursor: while active, it casts from the active camera through the pointer and
/// keeps the position that the active constraints allow there.
/// </summary>
public class Reticle
{
    #region Object

    /// <summary>
    /// Every layer but 2 (non-selectable entities) and 8 (the selected entity and the player body),
    /// so the entity being placed is not hit.
    /// </summary>
    private const int mLayerMask = ~((1 << 2) | (1 << 8));

    private GameObject mMarker;
    private Vector3 mOffset;
    private bool mActive;
    private bool mVisible;

    #endregion

    #region Properties

    public Vector3 Position { get; private set; }
    public Entity Parent { get; private set; }
    public bool Valid { get; private set; }

    /// <summary>
    /// Shows the marker while the reticle is active.
    /// </summary>
    public bool Visible { get { return mVisible; } set { mVisible = value; UpdateMarker(); } }

    public bool Active { get { return mActive; } set { mActive = value; if (!value) Valid = false; UpdateMarker(); } }

    #endregion

    #region Methods

    /// <summary>
    /// Casts at the pointer, or at the screen point when one is given.
    /// </summary>
    public void Update(Vector2? screenPoint = null)
    {
        Valid = false;
        Camera camera = GUIManager.Instance.ActiveCamera;
        if (!mActive || camera == null) return;

        Ray ray;
        if (screenPoint != null) ray = camera.ScreenPointToRay(screenPoint.Value);
        else if (EntityManager.Instance.Targeting == EntityManager.TargetingMode.Mouse) ray = camera.ScreenPointToRay(Input.mousePosition);
        else if (EntityManager.Instance.Targeting == EntityManager.TargetingMode.Camera) ray = camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        else ray = new Ray(camera.transform.position, camera.transform.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, mLayerMask))
        {
            Valid = GUIManager.Instance.ActiveConstraints.Test(hit, out Vector3 position);
            Position = position;
            Parent = EntityManager.Instance.FindEntity(hit.collider.gameObject);
        }
        UpdateMarker();
    }

    /// <summary>
    /// Activates the reticle with the entity's constraints and keeps the entity's offset from the
    /// point under the pointer, or under the given screen point.
    /// </summary>
    public void SetOffset(Entity entity, Vector2? screenPoint = null)
    {
        Active = true;
        GUIManager.Instance.ActiveConstraints.Set(entity.Constraints);
        Update(screenPoint);
        mOffset = entity.Position - Position;
    }

    public void ResetOffset()
    {
        mOffset = Vector3.zero;
    }

    /// <summary>
    /// Moves the entity to the reticle, plus the offset unless ignoreOffset; with setParent it
    /// takes the entity beneath as its parent. Nothing happens for no entity or an invalid reticle.
    /// </summary>
    public void PlaceMeshEntity(MeshEntity entity, bool setParent, bool ignoreOffset)
    {
        if (entity == null || !Valid) return;
        if (setParent) entity.SetParent(Parent);
        entity.Set(Position + (ignoreOffset ? Vector3.zero : mOffset));
    }

    private void UpdateMarker()
    {
        if (mMarker == null) mMarker = new GameObject("Reticle");
        mMarker.transform.position = Position;
        mMarker.SetActive(mActive && mVisible);
    }

    #endregion
}
