using System.IO;
using UnityEngine;

/// <summary>
/// Dispatches Unity's input to overridable handlers once a frame, and reads and writes text files.
/// </summary>
public class InputManager : MonoBehaviour
{
    #region Parameters

    [System.Flags]
    public enum ActiveInput { None = 0, Touch = 1, UnityAxes = 2 }

    /// <summary>
    /// Which input groups UpdateInput dispatches; keys are dispatched whatever this holds.
    /// </summary>
    public ActiveInput Active { get; set; } = ActiveInput.Touch | ActiveInput.UnityAxes;

    #endregion

    #region Object

    private static readonly KeyCode[] mKeyCodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));

    #endregion

    #region Input

    /// <summary>
    /// Touches go to OnTouch (began), OnUntouch (ended or cancelled) and, when any moved, once to
    /// OnTouchMove; axes go to OnAxis and, with the right mouse button held, to OnMouseMove.
    /// </summary>
    public void UpdateInput()
    {
        if ((Active & ActiveInput.Touch) != 0)
        {
            bool moved = false;
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began) OnTouch(touch);
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) OnUntouch(touch);
                else if (touch.phase == TouchPhase.Moved) moved = true;
            }
            if (moved) OnTouchMove(Input.touches);
        }

        if ((Active & ActiveInput.UnityAxes) != 0)
        {
            Vector2 axis = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            if (axis != Vector2.zero) OnAxis(axis);

            if (Input.GetMouseButton(1))
            {
                float deltaX = Input.GetAxis("Mouse X"), deltaY = Input.GetAxis("Mouse Y");
                if (deltaX != 0 || deltaY != 0) OnMouseMove(deltaX, deltaY);
            }
        }

        // Keys stay on, so the key that opened a panel can close it again.
        foreach (KeyCode keyCode in mKeyCodes)
        {
            if (Input.GetKeyDown(keyCode)) OnKeyDown(keyCode);
            if (Input.GetKeyUp(keyCode)) OnKeyUp(keyCode);
        }
    }

    public virtual void OnTouch(Touch touch) { }
    public virtual void OnUntouch(Touch touch) { }
    public virtual void OnTouchMove(Touch[] touches) { }
    public virtual void OnAxis(Vector2 axis) { }
    public virtual void OnMouseMove(float deltaX, float deltaY) { }
    public virtual void OnKeyDown(KeyCode keyCode) { }
    public virtual void OnKeyUp(KeyCode keyCode) { }

    #endregion

    #region Files

    /// <summary>
    /// Gives the file's text, or null with an error logged when there is no such file.
    /// </summary>
    public string Load(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("No file at " + path + ".");
            return null;
        }
        return File.ReadAllText(path);
    }

    /// <summary>
    /// Writes the text to the file and tells whether it could.
    /// </summary>
    public bool Save(string path, string text)
    {
        try
        {
            File.WriteAllText(path, text);
            return true;
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning(exception.Message);
            return false;
        }
    }

    #endregion
}
