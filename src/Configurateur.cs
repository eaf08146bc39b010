/*
 * Scene manager that wires GUI menu events to scene building, saving and loading, and picks a
 * start scene from requestSceneId. Each scene builder clears the scene, fills it, then calls
 * BuildThatWall to add the wall objects listed in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class Configurateur : DefaultGameManager
{
	[Header("UI")]

	public bool showMenu;
	public short requestSceneId;
	[Range(1, 100)]
	public float androidFontFactor = 10;
	public Texture2D splashscreenStandalone;
	public Texture2D splashscreenAndroid;

	[Header("Scene")]
	public List<GameObject> wallParts;
	int mAndroidFixedFontSize;

	private void Start()
	{
		Initialize();
		mScene.OnSelect += GUIManager.Instance.ShowDeleteButton;
		mScene.OnUnselect += GUIManager.Instance.HideDeleteButton;

		// Button font size as a percentage of screen height: with 1080 pixels and factor 10, the
		// size is 108.
		mAndroidFixedFontSize = (int)(Screen.height * androidFontFactor / 100);

		var gui = GUIManager.Instance;
		gui.TutoScreen = Application.platform == RuntimePlatform.Android ? splashscreenAndroid : splashscreenStandalone;
		gui.OnNew += DoEmptyScene;
		gui.OnDefault += DoDefaultScene;
		gui.OnSave += Save;
		gui.OnLoad += Load;
		// Opening help hides the toolbox.
		gui.OnHelp += () => toolbox.Visible = false;
		SwitchScene();
	}

	private void OnGUI()
	{
		// Reapplied on each GUI pass, before input handling.
		GUI.skin.button.fontSize = mAndroidFixedFontSize;
		UpdateInput();
	}

	private void DoDefaultScene()
	{
		mScene.Clear();
		LoadDefaultScene();
		BuildThatWall();
	}
	private void DoEmptyScene()
	{
		mScene.Clear();
		BuildThatWall();
	}
	private void DoAPIScene()
	{
		mScene.Clear();
		// Four constraint presets, each shared by every entity of one kind; the two wall presets
		// differ by boundsArray and rotation offset.
		var tableconstraint = new EntityConstraint.ConstraintData()
		{
			types = new List<EntityConstraint.Type>() { EntityConstraint.Type.Floor },
			crud = 15,
			categories = new List<EntityCategory.Category>() { EntityCategory.Category.Surface },
			boundsArray = new float[6],
			positionoffset = Vector3.zero,
			rotationOffset = new Vector3(90, 0, 0),
			disableRotation = true,
			fixLocalMatrix = false
		};
		var chairconstraint = new EntityConstraint.ConstraintData()
		{
			types = new List<EntityConstraint.Type>() { EntityConstraint.Type.Floor },
			crud = 15,
			categories = new List<EntityCategory.Category>() { EntityCategory.Category.Chair },
			boundsArray = new float[6],
			positionoffset = Vector3.zero,
			rotationOffset = Vector3.zero,
			disableRotation = true,
			fixLocalMatrix = false
		};
		var wallconstraint = new EntityConstraint.ConstraintData()
		{
			types = new List<EntityConstraint.Type>() { EntityConstraint.Type.Wall },
			crud = 15,
			categories = new List<EntityCategory.Category>() { EntityCategory.Category.NoStack },
			boundsArray = new float[] { 0, 1, 0, 0.2f, 0, 1 }, // 20 cm de bandeau
			positionoffset = Vector3.zero,
			rotationOffset = new Vector3(90, 180, 0),
			disableRotation = true,
			fixLocalMatrix = false
		};
		var walldownconstraint = new EntityConstraint.ConstraintData()
		{
			types = new List<EntityConstraint.Type>() { EntityConstraint.Type.Wall },
			crud = 15,
			categories = new List<EntityCategory.Category>() { EntityCategory.Category.NoStack },
			boundsArray = new float[] { 0, 1, 0.7f, 1, 0, 1 },
			positionoffset = Vector3.zero,
			rotationOffset = new Vector3(-90, 0, 0),
			disableRotation = true,
			fixLocalMatrix = false
		};
		for (int i = 0; i < 3; ++i)
		{
			var table = mScene.CreateMeshEntity("Table/Table", string.Format("Table {0}", i));
			table.SetConstraintData(tableconstraint);
			table.SetOffset(null, new Vector3(-90, 0, 0));
			// Tables line up along z at 0.2, 1.8 and 3.4.
			table.Set(new Vector3(0, 0, 0.2f + i * 1.6f), null, true);
		}
		for (int i = 0; i < 12; ++i)
		{
			var chair = mScene.CreateMeshEntity("Siege/Siege", string.Format("Siege {0}", i));
			chair.SetConstraintData(chairconstraint);
			// Chairs alternate between x -1.1 with yaw 45 and x 1.1 with yaw -45; integer division
			// puts each pair in one row, so z runs 0, 0, 0.75, 0.75 up to 3.75.
			chair.Set(new Vector3(i % 2 * 2.2f - 1.1f, 0, i / 2 * 0.75f), Quaternion.Euler(0, 45 - i % 2 * 90, 0), true);
		}
		for (int i = 0; i < 8; ++i)
		{
			var plug = mScene.CreateMeshEntity("prise230v.gltf", string.Format("Prise {0}", i));
			plug.SetConstraintData(wallconstraint);
			plug.SetOffset(null, new Vector3(90, 180, 0));
			// Eight plugs at x 5.3, every 3 units from z -12 to 9.
			plug.Set(new Vector3(5.3f, 0.268f, -12 + i * 3), Quaternion.Euler(90, -90, 0), true);
		}
		var clim = mScene.CreateMeshEntity("climatiseur.gltf", "La clim");
		clim.SetConstraintData(walldownconstraint);
		clim.SetOffset(null, new Vector3(-90, 0, 0));
		clim.Set(new Vector3(-5.5f, 2.46f, 2.35f), Quaternion.Euler(90, 90, 0), true);

		// Leaves nothing selected before the walls are added.
		mScene.Unselect();
		BuildThatWall();
		Debug.Log("Scene created.");
	}
	void SwitchScene()
	{
		// Post-increment: the current value picks the scene, then the stored value wraps modulo 2.
		// Starting at 2 builds the API scene and leaves 1; starting at 1 builds the empty scene
		// and leaves 0.
		switch (requestSceneId++)
		{
			case 0:
				DoDefaultScene();
				break;
			case 1:
				DoEmptyScene();
				break;
			case 2:
				DoAPIScene();
				break;
			default:
				break;
		}
		requestSceneId %= 2;
	}
	private void LoadDefaultScene()
	{
		// Reads the default scene JSON from the TextAsset named default in Resources.
		mScene.Deserialize(Resources.Load<TextAsset>("default").text);
	}

	private void Load()
	{
		// Clears the current scene before deserializing the file saved in the persistent data
		// path.
		mScene.Clear();
		mScene.Deserialize(GetComponent<InputManager>().Load(Application.persistentDataPath + "/configurateur.json"));
	}

	private void Save()
	{
		// Serialize hands the JSON to this callback, which writes it to the same file Load reads
		// and logs the outcome.
		SceneLoader.SaveDelegate saveDelegate = (string json) =>
		{
			if (Save(Application.persistentDataPath + "/configurateur.json", json))
				Debug.Log("Scene saved.");
			else
				Debug.LogError("Error while saving scene.");
		};
		mScene.Serialize(saveDelegate, true);
	}

	void BuildThatWall()
	{
		// Creates one entity per listed wall GameObject; called after every scene build, since
		// each build clears the scene.
		foreach(var wallPart in wallParts)
		{
			mScene.CreateMeshEntityFromGameObject(wallPart);
		}
	}
}
