/*
 * Turns touch, mouse, axis and key input into scene editing and camera control. Start builds the
 * Scene, sets mouse targeting, links GUI show and hide to input on and off, readies the toolbox
 * and wraps or creates a first-person camera. Inherited input callbacks feed ClickOnScene and
 * DragOnScene. A click or drag creates the toolbox's picked item at the reticle, grows a
 * procedural entity, or selects and unselects. A two-finger move rotates the EntityManager's
 * selected entity by the change in angle between the fingers, which is kept in
 * mLast2FingersOrientation.
 */
using UnityEngine;
using System;

public class DefaultGameManager : InputManager
{
    #region Parameters

    [Header("Player")]

    [Tooltip("Unit/sec")]
    public float playerSpeed = 1f;

    [Range(1f, 200f)]
    public float mouseSensivity = 100f;

    [Range(1f, 90f)]
    public float rotationAngle = 45;

    /// <summary>
    /// Wall settings given to each procedural entity that InitiateMesh creates.
    /// </summary>
    public float wallThickness = 0.1f;
    public float wallHeight = 3f;

    [Header("Toolbox")]

    public EntityToolbox toolbox;
    public KeyCode toggleToolbox;

    [Header("Debug")]

    public bool showDebugMessage = false;

    #endregion

    #region Object

    /// <summary>
    /// Created in Initialize; every input handler reads or changes its selection.
    /// </summary>
    protected Scene mScene;

    #endregion


    #region Initialization

    private void Start() {
        Initialize ();
    }

    #endregion

    #region Protected interface

    protected void Initialize () {

        // Initialize scene
        mScene = new Scene ();

        // Entity toutch initialization
        EntityManager.Instance.Targeting = EntityManager.TargetingMode.Mouse;

        // Set GUI event
        var gui = GUIManager.Instance;
        // Showing the GUI turns all input off. Hiding it turns touch and axes back on, and the
        // second OnHide handler also clears the selection.
        gui.OnDisplay += DisableControl;
        gui.OnHide += EnableControl;
        gui.OnHide += delegate { mScene.Unselect (); };

        // Set up toolbox
        if (toolbox != null) {
            toolbox.Initialize ();
        } else {
            Debug.LogWarning ("No toolbox provided.");
        }

		// Zero means there is no earlier two-finger angle yet, so the first rotation move only
		// records one.
		mLast2FingersOrientation = Vector2.zero;

        // Initialize camera if doesn't exit
        var cam = FindObjectOfType<Camera>();
        // An existing camera is wrapped in a first-person controller; with none in the scene a
        // perspective one is created.
        if (cam == null) {
            mScene.CreateCamera (EntityCamera.Type.Perspective, EntityCamera.Controller.FirstPerson);
        } else {
            mScene.AddCamera (cam, EntityCamera.Controller.FirstPerson);
        }

		GUIManager.Instance.ShowDebugText(showDebugMessage);

    }
    
    #endregion

    #region Useful functions
    
    /// <summary>
    /// Puts a new entity under the reticle's parent. A mesh entity is placed by the reticle. A
    /// procedural entity gets the wall settings and two nodes at the same reticle point. The last
    /// node is the one DragOnScene moves through SetLastNode while this entity is the scene's
    /// selection.
    /// </summary>
    private void InitiateMesh(Entity entity) {

        // Passes reticle to the entity
        var reticle = GUIManager.Instance.Reticle;
        var reticlePosition = reticle.Position;
        Entity reticleParent = reticle.Parent;


        entity.SetParent(reticleParent);

        if (entity is MeshEntity) {
            reticle.PlaceMeshEntity(entity as MeshEntity, false, true);
        }

        else if (entity is ProceduralEntity) {
            var procEntity = entity as ProceduralEntity;
            procEntity.SetWallSettings(wallThickness, wallHeight);
            procEntity.Set(reticlePosition);
            procEntity.AddNode(reticlePosition, true);
            procEntity.AddNode(reticlePosition, true);
            toolbox.UnpickItem();
        }

        Print ("Entity created at reticle: " + toolbox.SelectedItemName);
    }

    #endregion

    #region Event

    // Activate the touch action, when the GUI is hidden
    private void EnableControl () {
        // Flags are combined, so both touch and Unity axes are active together.
        Active = InputManager.ActiveInput.Touch | InputManager.ActiveInput.UnityAxes;
    }

    private void DisableControl () {
        Active = InputManager.ActiveInput.None;
    }

    /// <summary>
    /// Tries the cases in order, and only the first that matches runs. With an item picked and the
    /// reticle hidden, the first click only shows the reticle. Otherwise, with a valid reticle, the
    /// picked item is created. A selected procedural entity gets a node or loses selection. With no
    /// item picked, a raycast selection is tried. Last, any selection is cleared.
    /// </summary>
    private void ClickOnScene () { 

		Reticle reticle = GUIManager.Instance.Reticle;

        if (toolbox != null && toolbox.HasItemSelected && !reticle.Visible) {
            reticle.Visible = true;
            return;
        }


        Entity entity;
        
        if (toolbox != null && reticle.Valid && toolbox.CreateSelectedItem(out entity, mScene)) {

			InitiateMesh (entity);
            toolbox.UnpickItem();
		} 

        else if (reticle.Valid && mScene.SelectedEntity is ProceduralEntity) {
                
            var pEntity = mScene.SelectedEntity as ProceduralEntity;
            // An editable procedural entity takes a node at the reticle; a non-editable one is
            // unselected instead.
            if (pEntity.Editable) {
                pEntity.AddNode(GUIManager.Instance.Reticle.Position, true);
                Print("Node added.");
            }

            else if (mScene.Unselect()) // True if an entity was unselected
            {
                Print("Entity unselected.");
            }
        }
        
        else if ((toolbox == null || !toolbox.HasItemSelected) && mScene.Select(out entity)){ // User try to select an item, ray hit an object
            // Stores the reticle offset relative to the newly selected entity.
            reticle.SetOffset (entity);
            Print ("Entity selected : " + entity);
        }

        else if (mScene.Unselect()) // True if an entity was unselected
        {
            if (toolbox != null) toolbox.UnpickItem();
            Print("Entity unselected.");
        }
    }

    /// <summary>
    /// Acts only while the reticle is valid. With no selection, the picked item is created. A
    /// selected procedural entity has its last node follow the reticle. Otherwise the selection is
    /// treated as a mesh entity and moved.
    /// </summary>
    private void DragOnScene () {

        var reticle = GUIManager.Instance.Reticle;

		if (reticle == null) {
			return;
		}

        if (reticle.Valid) {
			
			Entity entity;

            if (mScene.SelectedEntity == null && toolbox != null && toolbox.CreateSelectedItem(out entity, mScene)) {
                InitiateMesh(entity);
                toolbox.UnpickItem();               
            }

            else if (mScene.SelectedEntity is ProceduralEntity) {
            	(mScene.SelectedEntity as ProceduralEntity).SetLastNode(GUIManager.Instance.Reticle.Position, true);
            }

            else {
                reticle.PlaceMeshEntity(mScene.SelectedEntity as MeshEntity, false, false);
            }
		}
    }

    #endregion

    #region Event

    #region mobile
    public override void OnTouch(Touch touch) {
        Debug.Log (string.Format("Touch {0}: {1}", touch.fingerId, touch.phase));
        // Only a lone finger counts as a click; a finger added to a touch already down does not.
        if (Input.touchCount == 1) {
            ClickOnScene();
        }
    }

    public override void OnUntouch(Touch touch) {
        Debug.Log (string.Format("Untouch {0}", touch.fingerId));

		// Any lifted finger ends the rotation gesture, so the next two-finger move starts a new
		// baseline.
		mLast2FingersOrientation = Vector2.zero ;
        
		var reticle = GUIManager.Instance.Reticle;

		// Rotation mode
        if (Input.touchCount == 2 && mScene.SelectedEntity != null) {
			// The index in Input.touches of the finger that stays down.
			int remainingTouchIndex = (Input.touches[0].fingerId == touch.fingerId) ? 1 : 0;
            // The lifting finger is still counted, so two touches means one stays. The reticle
            // offset is re-anchored to that remaining finger.
            reticle.SetOffset(mScene.SelectedEntity, Input.touches[remainingTouchIndex].position);

		 // Drag mode
        } else if (Input.touchCount == 1) { 
			// The last finger is up: the mesh entity is placed with the first flag set and the
			// offset is cleared.
			reticle.PlaceMeshEntity (mScene.SelectedEntity as MeshEntity, true, false);
			reticle.ResetOffset ();
		}
    }

	private Vector2 mLast2FingersOrientation;

    public override void OnTouchMove (Touch[] touches) {	
		
		// Drag mode		
		if (touches.Length == 1) {
            Debug.Log("Move");
            DragOnScene();
        }

		// Rotation mode
		else if (touches.Length == 2) {
			// Get difference between last and new orientation
			var newPosition = touches [1].position - touches [0].position;
			var newOrientation = newPosition.normalized;

			if (mLast2FingersOrientation.magnitude > 0) {
				// Angle from new to old direction. Example: old (1,0) and new (0,1), a quarter
				// turn counterclockwise, gives -90 degrees about world up.
				var angle = Vector2.SignedAngle (newOrientation, mLast2FingersOrientation ) ;
				EntityManager.Instance.SelectedEntity?.RotateOnAxis(Vector3.up, angle);
			}
			mLast2FingersOrientation = newOrientation;
		}
    }

    #endregion

    #region desktop 

    public override void OnAxis (Vector2 axis) {
        // Mesh entity colliders are off only during the move, so the camera passes through them.
        mScene.Unselect ();
        EntityManager.Instance.EnableColliders<MeshEntity> (false);
        // Axis input moves the camera along its own forward and right, scaled by playerSpeed.
        mScene?.ActiveCamera.Move((Vector3.forward * axis.y + Vector3.right * axis.x) * playerSpeed);
        EntityManager.Instance.EnableColliders<MeshEntity>(true);
    }

    public override void OnMouseMove (float deltaX, float deltaY) {

        mScene.Unselect();
        // Example: deltaTime 0.02 and sensitivity 100 give 2 degrees per unit, so deltaX 3 yaws 6
        // degrees.
        float deltaRotation = Time.deltaTime * mouseSensivity;
        mScene?.ActiveCamera?.Rotate(deltaX * deltaRotation, deltaY * deltaRotation);
    }

    public override void OnKeyDown (KeyCode keyCode) {
        
        if (toggleToolbox == keyCode) {
            // Opening the toolbox hides the color picker and clears the selection.
            toolbox.Visible = !toolbox.Visible;
            if (toolbox.Visible) {
                GUIManager.Instance.HideColorPicker();
                mScene.Unselect ();
            }
        } else if (KeyCode.Escape == keyCode) {
            // Escape clears the selection and the picked item and hides both the color picker and
            // the GUI toolbox.
            mScene.Unselect();
            toolbox.UnpickItem();
            var gui = GUIManager.Instance;
            gui.HideColorPicker();
            gui.Toolbox.Visible = false;
        }
    }

    public override void OnKeyUp (KeyCode keyCode) { 
        // Delete acts on key release. It removes the selection and hides its color picker and
        // delete button.
        if (KeyCode.Delete == keyCode) {
            mScene.RemoveSelectedEntity();
            GUIManager.Instance.HideColorPicker();
            GUIManager.Instance.HideDeleteButton();
        } 
    }

    #endregion

    #endregion

    #region Debug

    private void Print (string message) {
        Debug.Log("Print: " + message);
    }

    #endregion

   
}
