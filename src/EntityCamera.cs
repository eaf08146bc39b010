/*
 * Wraps a Unity Camera with a projection type and move and rotate behaviour that FirstPersonCamera
 * overrides. The constructor either creates a camera object and applies the requested type, or
 * wraps a given camera and reads its type from the projection matrix. Active keeps GUIManager's
 * active camera in step. SaveData stores type, controller, active flag and pose. GetRay builds a
 * picking ray from EntityManager's targeting mode.
 */
using UnityEngine;
using System;

public class EntityCamera {

    public enum Controller { Free, FirstPerson }
    public enum Type { Perspective, Orthogonal, VR }

    #region Save

    [Serializable]
    public struct SaveData {

        public string type;
        public string controller;

        public bool active;

        public Vector3 position;
        public Quaternion rotation;

        public SaveData (EntityCamera camera) {

            type = camera.mType.ToString();

            // The controller is inferred from the runtime class: FirstPersonCamera saves
            // FirstPerson, and any other camera saves Free.
            if (camera is FirstPersonCamera) {
                controller = Controller.FirstPerson.ToString();
            } else { // Free camera
                controller = Controller.Free.ToString();
            }

            active = camera.Active;

            position = camera.Position;
            rotation = camera.Rotation;
        }
    }

    #endregion

    protected Camera mCamera;  
 
    private Type mType;

    /// <summary>
    /// Setting this also makes this camera the GUI's active camera; deactivating it clears it.
    /// </summary>
    public virtual bool Active { 
        get {
            return mCamera.gameObject.activeSelf;
        }

        set {
            mCamera.gameObject.SetActive (value);
            GUIManager.Instance.ActiveCamera = value ? mCamera : null;
        }
    }

    public virtual Vector3 Position { 
        get {
            return mCamera.gameObject.transform.position;
        }

        set {
            mCamera.gameObject.transform.position = value;
        }
    }

    public virtual Quaternion Rotation { 
        get {
            return mCamera.gameObject.transform.rotation;
        }

        set {
            mCamera.gameObject.transform.rotation = value;
        }
    }

    public Type CameraType {
        get {
            return mType;
        } set {
            mType = value;

            switch (mType) {
                case Type.Perspective:
                    mCamera.orthographic = false;
                    break;
                case Type.Orthogonal:
                    mCamera.orthographic = true;
                    break;
                // VR leaves the orthographic flag as it was.
                case Type.VR:
                    break;
            }
        }
    }

    // Create a new camera
    public EntityCamera (Type type = Type.Perspective, Camera camera = null) {

        // No given camera, create one
        if (camera == null) {
            mCamera = new GameObject ("EntityCamera").AddComponent<Camera> ();
            this.CameraType = type;


        } else {
            this.mCamera = camera;
            // Element m33 of the projection matrix is 0 for a perspective projection and 1 for an
            // orthographic one.
            if (camera.projectionMatrix.m33 == 0) {
                this.CameraType = Type.Perspective;
            } else {
                this.CameraType = Type.Orthogonal;
            }
        }
    }

    public virtual void Destroy () {
        Active = false;
        UnityEngine.Object.Destroy (mCamera.gameObject);
    }

    #region Interface

    /// <summary>
    /// A VR camera returns a default Ray. Mouse casts through the cursor, Camera through the
    /// viewport centre, and any other mode straight forward from the camera.
    /// </summary>
    public Ray GetRay (EntityManager.TargetingMode mode = EntityManager.TargetingMode.Mouse) {

        if (Type.VR == mType) {
            Debug.LogWarning ("VR is currently not available.");
            return new Ray();
        }

        switch (EntityManager.Instance.Targeting){
            case EntityManager.TargetingMode.Mouse:
                return mCamera.ScreenPointToRay (Input.mousePosition);
            case EntityManager.TargetingMode.Camera:
                return mCamera.ViewportPointToRay (new Vector3 (0.5f, 0.5f, 0f));
            case EntityManager.TargetingMode.Disable:
            default:
                return new Ray(mCamera.transform.position, mCamera.transform.forward);
        }
    }


    public virtual void Move(Vector3 translation) { 
        mCamera.transform.Translate(translation);
    }

    public virtual void Rotate(float degreeX, float degreeY) {
        mCamera.transform.Rotate(Vector3.up, degreeX);
        // Both turns are in local space. Pitch is negated, so a positive degreeY tilts the view
        // upward.
        mCamera.transform.Rotate(Vector3.right, -degreeY);
    }

    #endregion
}
