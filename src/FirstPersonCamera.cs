using UnityEngine;

/// <summary>
/// Yaw is applied to a CharacterController body and pitch to the child camera, with pitch clamped
/// to ±60°.
/// </summary>
public class FirstPersonCamera : EntityCamera {

    private GameObject mPlayer;
    private float mCameraXRotation;
    private const float MaxCameraXRotation = 60;

    public override bool Active {
        get {
            return base.Active;
        }

        // Toggles the body, which also toggles the child camera, rather than the camera object
        // alone.
        set {
            mPlayer.SetActive(value);
            GUIManager.Instance.ActiveCamera = value ? mCamera : null;
        }
    }

    public override Vector3 Position {
        get {
            return base.Position;
        }

        set {
            // The body is offset down by the camera's local height, so the camera itself ends up
            // at the given point.
            mPlayer.transform.position = value - mCamera.gameObject.transform.localPosition;
        }
    }

    public override Quaternion Rotation {
        get {
            return base.Rotation;
        }

        set {
            // Yaw goes to the body and pitch to the camera, within the body, so roll is dropped.
            // The pitch is kept, as Rotate counts it, so the next Rotate goes on from it.
            mPlayer.transform.rotation = Quaternion.Euler(0f, value.eulerAngles.y, 0f);
            mCamera.transform.localRotation = Quaternion.Euler(value.eulerAngles.x, 0f, 0f) ;
            mCameraXRotation = -Mathf.DeltaAngle(0f, value.eulerAngles.x);
        }
    }

    public FirstPersonCamera (Camera camera = null) : base (Type.Perspective, camera) {

        Vector3 cameraPosition = mCamera.transform.position;
        Quaternion cameraRotation = mCamera.transform.rotation;

        mPlayer = new GameObject ("FirstPersonCamera");
        // Puts the player body on layer 8.
        mPlayer.layer = 8;

        // Define first person camera target
        mCamera.transform.SetParent(mPlayer.transform);

        var controller = mPlayer.AddComponent<CharacterController>();
        controller.skinWidth = 0.1f;
        controller.stepOffset = 0.1f;
        controller.height = 1.5f;
        controller.radius = 0.5f;

        // Eye at half the controller height, so 0.75 above the body origin.
        mCamera.transform.localPosition = new Vector3(0f, controller.height * 0.5f, 0f);
        mCamera.transform.localRotation = Quaternion.identity;

        // Keeps the camera's former world position, since the body sits 0.75 below it.
        controller.transform.position = cameraPosition - mCamera.transform.localPosition;
        controller.transform.rotation = Quaternion.Euler(0f, cameraRotation.eulerAngles.y, 0f);

        // The body takes the camera's yaw only, and the view starts at zero pitch even if the
        // camera was pitched before, since its local rotation was reset to identity.
        mCameraXRotation = 0;
    }

    public override void Destroy () {
        Active = false; // Will clear the GUI's active camera
        UnityEngine.Object.Destroy (mPlayer);
    }

    public override void Move(Vector3 translation) {
        // SimpleMove applies gravity and ignores the vertical part, and the translation is taken
        // in the body's local frame.
        mPlayer.GetComponent<CharacterController>().SimpleMove(mPlayer.transform.TransformVector(translation));
    }

    public override void Rotate(float degreeX, float degreeY) {
        mPlayer.transform.Rotate(Vector3.up, degreeX);
        // The accumulated pitch is clamped, for example 55 plus 10 gives 60, so the view cannot go
        // past ±60°.
        mCameraXRotation = Mathf.Clamp(mCameraXRotation + degreeY, -MaxCameraXRotation, MaxCameraXRotation);
        mCamera.transform.localRotation = Quaternion.AngleAxis(-mCameraXRotation, Vector3.right);
    }
}
