using System.Collections.Generic;

/// <summary>
/// The scene file format: the save data of every root entity (children nest in their parent) and
/// of every camera.
/// </summary>
public class SceneLoader
{
    /// <summary>
    /// Receives the JSON that Scene.Serialize produced.
    /// </summary>
    public delegate void SaveDelegate(string json);

    [System.Serializable]
    public class SaveData
    {
        public List<Entity.SaveData> entities = new List<Entity.SaveData>();
        public List<EntityCamera.SaveData> cameras = new List<EntityCamera.SaveData>();
    }
}
