using UnityEngine;

/// <summary>
/// World position and rotation (Euler angles) of a Transform, as saved in a scene file.
/// </summary>
[System.Serializable]
public class TransformSaveData
{
    public Vector3 position;
    public Vector3 rotation;

    public TransformSaveData(Transform transform)
    {
        position = transform.position;
        rotation = transform.eulerAngles;
    }
}
