/*
 * Draws an immediate-mode overlay on each OnGUI call from a few show flags, set through the public
 * methods and by its own buttons. The menu buttons only raise New, Default, Save, Load and Help
 * events for listeners to act on, while Delete and the colour picker work directly on the entity
 * manager's selected entity. OnDisplay and OnHide stay paired as panels open and close, the
 * toolbox's own included. Through the single Instance it also holds the placement state others
 * read: camera, constraints and a reticle updated each frame while active.
 */
using UnityEngine;

/// <summary>
/// The on-screen menu, help screen, delete and colour buttons and debug text (IMGUI), and the
/// shared placement state: active camera, active constraints and reticle.
/// </summary>
public class GUIManager : MonoBehaviour
{
    #region Events

    public delegate void GUIEvent();

    /// <summary>
    /// Raised when a panel opens: the help screen, the colour picker or the toolbox deck.
    /// </summary>
    public event GUIEvent OnDisplay;

    /// <summary>
    /// Raised when a panel closes.
    /// </summary>
    public event GUIEvent OnHide;

    public event GUIEvent OnNew;
    public event GUIEvent OnDefault;
    public event GUIEvent OnSave;
    public event GUIEvent OnLoad;
    public event GUIEvent OnHelp;

    #endregion

    #region Object

    /// <summary>
    /// Cached by Instance; Unity's null check also holds once the object is destroyed, so a
    /// destroyed manager is looked up or made again.
    /// </summary>
    private static GUIManager mInstance;
    /// <summary>
    /// Parallel arrays: the picker's row i shows name i and applies colour i, so both must keep the
    /// same length and order.
    /// </summary>
    private static readonly string[] mColorNames = { "Red", "Green", "Blue", "Yellow" };
    private static readonly Color[] mColors = { Color.red, Color.green, Color.blue, Color.yellow };

    private EntityToolbox mToolbox;
    private Reticle mReticle;
    private EntityConstraint mActiveConstraints = new EntityConstraint();
    private bool mShowTCK = true;
    private bool mShowDeleteButton;
    private bool mShowColorPicker;
    private bool mShowTutoScreen;
    private bool mShowDebugText;
    private string mLastLog = "";

    #endregion

    #region Properties

    /// <summary>
    /// The scene's GUIManager, made when there is none.
    /// </summary>
    public static GUIManager Instance
    {
        get
        {
            if (mInstance == null) mInstance = FindObjectOfType<GUIManager>();
            if (mInstance == null) mInstance = new GameObject("GUIManager").AddComponent<GUIManager>();
            return mInstance;
        }
    }

    public Texture2D TutoScreen { get; set; }
    public Camera ActiveCamera { get; set; }
    public EntityConstraint ActiveConstraints { get { return mActiveConstraints; } }
    public Reticle Reticle { get { return mReticle ?? (mReticle = new Reticle()); } }

    /// <summary>
    /// The toolbox's own OnDisplay and OnHide are handed on as this GUI's.
    /// </summary>
    public EntityToolbox Toolbox
    {
        get { return mToolbox; }
        // Set it once with a non-null toolbox: every assignment adds a new pair of handlers, and
        // none is removed from a toolbox set before.
        set
        {
            mToolbox = value;
            // The lambdas read this class's events at the moment the toolbox raises, so listeners
            // added after the toolbox is set are still called.
            mToolbox.OnDisplay += () => OnDisplay?.Invoke();
            mToolbox.OnHide += () => OnHide?.Invoke();
        }
    }

    #endregion

    #region Interface

    /// <summary>
    /// Shows or hides the on-screen touch controls, that is the menu buttons.
    /// </summary>
    public void ShowTCK(bool value) { mShowTCK = value; }

    public void ShowDeleteButton() { mShowDeleteButton = true; }

    public void HideDeleteButton() { mShowDeleteButton = false; }

    public void HideColorPicker()
    {
        // Only an open picker raises OnHide, so Delete and the colour buttons may call this freely
        // without unbalancing OnDisplay and OnHide.
        if (!mShowColorPicker) return;
        mShowColorPicker = false;
        OnHide?.Invoke();
    }

    /// <summary>
    /// Shows the last logged message on screen.
    /// </summary>
    public void ShowDebugText(bool value)
    {
        mShowDebugText = value;
        // Removing before adding keeps at most one subscription however often this is called with
        // true; false leaves none.
        Application.logMessageReceived -= KeepLog;
        if (value) Application.logMessageReceived += KeepLog;
    }

    public void LockMouse()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void UnlockMouse()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    #endregion

    #region Unity

    private void Update()
    {
        if (Reticle.Active) Reticle.Update();
    }

    private void OnGUI()
    {
        // Every control is sized from the screen height: at 1080 px high, size is 108, so buttons
        // are 216 by 108 and the menu column fills 540 px.
        float size = Screen.height / 10f;
        if (mShowTutoScreen)
        {
            if (TutoScreen != null) GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), TutoScreen);
            if (GUI.Button(new Rect(Screen.width - 2 * size, 0, 2 * size, size), "Close"))
            {
                mShowTutoScreen = false;
                OnHide?.Invoke();
            }
            return;
        }

        if (mShowTCK)
        {
            if (GUI.Button(new Rect(0, 0, 2 * size, size), "New")) OnNew?.Invoke();
            if (GUI.Button(new Rect(0, size, 2 * size, size), "Default")) OnDefault?.Invoke();
            if (GUI.Button(new Rect(0, 2 * size, 2 * size, size), "Save")) OnSave?.Invoke();
            if (GUI.Button(new Rect(0, 3 * size, 2 * size, size), "Load")) OnLoad?.Invoke();
            if (GUI.Button(new Rect(0, 4 * size, 2 * size, size), "Help"))
            {
                OnHelp?.Invoke();
                mShowTutoScreen = true;
                OnDisplay?.Invoke();
            }
        }

        if (mShowDeleteButton)
        {
            if (GUI.Button(new Rect(Screen.width - 2 * size, 0, 2 * size, size), "Delete"))
            {
                // Delete works on whatever is selected at that moment; with no selection it only
                // closes the panels.
                EntityManager.Instance.SelectedEntity?.Remove();
                HideColorPicker();
                HideDeleteButton();
            }
            // The picker flag is tested after the button is drawn, so the button stays visible,
            // and a second click while the picker is open does not raise OnDisplay again.
            if (GUI.Button(new Rect(Screen.width - 2 * size, size, 2 * size, size), "Color") && !mShowColorPicker)
            {
                mShowColorPicker = true;
                OnDisplay?.Invoke();
            }
        }

        // The picker is a column just left of the delete buttons: the four colours take rows 0 to
        // 3 and Reset takes row 4.
        if (mShowColorPicker)
        {
            Entity entity = EntityManager.Instance.SelectedEntity;
            for (int i = 0; i < mColors.Length; ++i)
            {
                if (GUI.Button(new Rect(Screen.width - 4 * size, i * size, 2 * size, size), mColorNames[i]))
                {
                    entity?.SetCustomColor(mColors[i]);
                    HideColorPicker();
                }
            }
            if (GUI.Button(new Rect(Screen.width - 4 * size, mColors.Length * size, 2 * size, size), "Reset"))
            {
                entity?.ResetCustomColor();
                HideColorPicker();
            }
        }

        if (mShowDebugText) GUI.Label(new Rect(0, Screen.height - size, Screen.width, size), mLastLog);
    }

    private void KeepLog(string condition, string stackTrace, LogType type)
    {
        // Only the latest message is kept; its stack trace and log type are ignored.
        mLastLog = condition;
    }

    #endregion
}
