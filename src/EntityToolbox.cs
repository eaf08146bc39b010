using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using static EntityManager;

/// <summary>
/// A manager class for displaying models inside <uses><Resources/Models></uses> directory.
/// </summary>
[CreateAssetMenu(fileName = "EntityToolbox", menuName = "UEM/Toolbox", order = 1)]
public class EntityToolbox : ScriptableObject
{
    public GUISkin uiSkin;

    /// <summary>
    /// Event invoked when the toolbox is visible.
    /// </summary>
    public event EntityToolboxEvent OnDisplay;
    public delegate void EntityToolboxEvent();

    /// <summary>
    /// Event invoked when the toolbox is hidden.
    /// </summary>
    public event EntityToolboxEvent OnHide;

    //This variable saves an entry of models in Resources/Models
    [Tooltip("3D models must be inside Resources/Models directory.")]
    public Entity.EntityInfo[] entities;

    //This tracks the visibility of the toolbox UI
    private bool mVisible = false;

    //This tracks whether the toolbox UI have selected an element
    private Entity.EntityInfo? mInventorySelection = null;
    public bool HasItemSelected
    {
        get { return mInventorySelection != null; }
    }

    public string SelectedItemName
    {
        get { return mInventorySelection?.name; }
    }
    public string SelectedItemPath
    {
        get { return mInventorySelection?.filepath; }
    }
    
    private GameObject mInventoryDeck;
    private GameObject mToolboxToggler;
    private GameObject mInventoryDeckFlexSpace;

    private List<Button> mGameObjectButtons;

    private bool mAndroidValidateButton = false;

    /// <summary>
    /// Toggles the visibility of the toolbox.
    /// </summary>
    public bool Visible
    {
        get
        {
            return mVisible;
        }
        set
        {
            //Guard if visibility is changing
            if(mVisible != value)
            {
                //Update the visibility setting
                mVisible = value;

                //If set to true, proceed setting the UI
                if(mVisible == true)
                {
                    // Opening the deck calls Perform on the currently selected entity first, which
                    // finalizes it before the toolbox takes over the reticle.
                    if (!mInventoryDeck.activeSelf)
                    {
                        if (EntityManager.Instance.SelectedEntity != null)
                        {
                            EntityManager.Instance.SelectedEntity.Perform();
                        }

                        mInventoryDeck.SetActive(true);

                        mInventoryDeckFlexSpace.SetActive(false);
                        // The arrow image is rotated 180 degrees while the deck is open and reset
                        // to 0 when it closes, so it always points the way the toggle will move
                        // the deck.
                        mToolboxToggler.
                            GetComponentInChildren<Image>().
                            rectTransform.
                            localRotation = Quaternion.Euler(0, 0, 180);
                        (mToolboxToggler.transform.Find("ImageArrow")).gameObject.SetActive(true);
                        (mToolboxToggler.transform.Find("TextOK")).gameObject.SetActive(false);
                    }     
                }
                else
                {
                    if (mInventoryDeck.activeSelf)
                    {
                        mInventoryDeck.SetActive(false);

                        mInventoryDeckFlexSpace.SetActive(true);
                        mToolboxToggler.
                            GetComponentInChildren<Image>().
                            rectTransform.
                            localRotation = Quaternion.Euler(0, 0, 0);
                        // show OK button if PT when holding PT
                        if (mInventorySelection != null && mInventorySelection?.type == Entity.Type.ProceduralEntity)
                        {
                            (mToolboxToggler.transform.Find("ImageArrow")).gameObject.SetActive(false);
                            (mToolboxToggler.transform.Find("TextOK")).gameObject.SetActive(true);
                        }
                    }
                    
                }


                //Invoke if callback has been set
                if (mVisible == true && OnDisplay != null)
                {
                    OnDisplay();
                }
                else if(mVisible == false && OnHide != null)
                {
                    OnHide();
                }
                
                //Also change the visibility of the TCK
                GUIManager.Instance.ShowTCK(!mVisible);
            }
        }
    }

    /// <summary>
    /// Initializes the Entity Toolbox, should only be called once at the beginning, especially during the start of the app.
    /// </summary>
    public void Initialize()
    {
        // Instantiating and setting this UI prefab.
        GameObject toolboxCanvas = Instantiate(
            Resources.Load<GameObject>("InventoryDeckTemplate"), 
            FindObjectOfType<Canvas>().transform, 
            false);
        toolboxCanvas.name = "Toolbox";

        mInventoryDeck = toolboxCanvas.transform.Find("Scroll View").gameObject;

        mToolboxToggler = toolboxCanvas.transform.Find("TogglerContainer/ToggleToolbox").gameObject;
        // Clicking the toggler flips Visible, and the setter does all UI work only when the value
        // actually changes.
        mToolboxToggler.GetComponent<Button>().onClick.AddListener(() => { Visible = !Visible; });

        mInventoryDeckFlexSpace = toolboxCanvas.transform.Find("FlexibleSpace").gameObject;

        mGameObjectButtons = new List<Button>();
        
        Transform content = mInventoryDeck.transform.Find("Viewport/Content");
        // One button per configured entry. Each entry needs a thumbnail texture, because
        // Sprite.Create reads its width and height.
        foreach(Entity.EntityInfo entityInfo in entities)
        {
            GameObject btn = Instantiate(Resources.Load<GameObject>("ButtonTemplate"), content, false);

            Button button = btn.GetComponent<Button>();

            button.name = "Item " + entityInfo.name;

            Image img = button.GetComponent<Image>();

            img.sprite = Sprite.Create(entityInfo.thumbnail,
                new Rect(0.0f, 0.0f, entityInfo.thumbnail.width, entityInfo.thumbnail.height),
                Vector2.one * 0.5f);

            // The lambda captures the loop variable. Since C# 5, foreach gives each iteration its
            // own copy, so every button picks its own entry.
            button.onClick.AddListener(() => { PickItem(entityInfo); });

            mGameObjectButtons.Add(button);
        }
        // The deck is deactivated directly before Visible is set to false. Visible already starts
        // false, so the setter's guard skips and applies none of the closed-state UI.
        mInventoryDeck.SetActive(false);

        GUIManager.Instance.Toolbox = this;

        //Force visibility to false
        Visible = false;

        mAndroidValidateButton = false;
    }

    /// <summary>
    /// Trigger the creation of the selected item with an optional type casting, outputting the entity object.
    /// </summary>
    /// <param name="entity">The output entity</param>
    /// <returns>True if the selected item was created, false otherwise.</returns>
    public bool CreateSelectedItem(out Entity entity, Scene scene)
    {
        if (HasItemSelected)
        {
            // The type is read from the stored selection. Only mesh entities need a file path;
            // every other type is created from its type and name.
            Entity.Type? type = mInventorySelection?.type;
            switch (type)
            {
                case Entity.Type.MeshEntity:
                    entity = scene.CreateMeshEntity(SelectedItemPath, SelectedItemName);
                    break;
                default:
                    entity = scene.CreateEntity((Entity.Type)type, SelectedItemName);
                    break;
            }
            // If the selection has no constraints, default ConstraintData is applied, so the
            // entity always receives some constraint data.
            entity.SetConstraintData(mInventorySelection?.constraints ?? new EntityConstraint.ConstraintData());
            return true;
        }

        entity = null;
        return false;
    }

    /// <summary>
    /// Trigger an item to be picked from the entity toolbox.
    /// </summary>
    /// <param name="entityInfo">Description of the object prefab to use.</param>
    public void PickItem(Entity.EntityInfo entityInfo)
    {
        // Entries whose CRUD flags forbid creation are rejected before any state changes, so the
        // previous selection stays intact.
        if (!entityInfo.cRUD.Create)
        {
            Debug.LogWarning($"{entityInfo.name} can not be created.");
            return;
        }

        GUIManager guiManager = GUIManager.Instance;
        // The CRUD flags are folded into the constraint bitmask before the selection is stored.
        // The struct is a copy, so this only affects the stored selection.
        entityInfo.constraints.crud = entityInfo.cRUD.ToBitmask();
        mInventorySelection = entityInfo;

        // Any entity in the scene is unselected first, so the picked item's constraints become the
        // only active ones.
        EntityManager.Instance.Unselect();
        guiManager.ActiveConstraints.Set(entityInfo.constraints);

        // Procedural entities are built point by point and need a separate confirmation step; this
        // flag records that case.
        mAndroidValidateButton = entityInfo.type == Entity.Type.ProceduralEntity;

        guiManager.Reticle.Visible = false;
        guiManager.ActiveConstraints.GetVisualWorkableAreas();
        guiManager.Reticle.Active = true;

        guiManager.HideColorPicker();
        // Hiding the toolbox runs the hide path, which shows OK in place of the arrow for
        // procedural picks.
        Visible = false;
    }

    public void UnpickItem()
    {
        mInventorySelection = null;

        // The reticle and constraints are cleared only when no scene entity is selected, because a
        // selected entity still relies on them.
        if (EntityManager.Instance.SelectedEntity == null)
        {
            GUIManager.Instance.Reticle.Active = false;
            GUIManager.Instance.ActiveConstraints.Clear();
        }
    }

    /// <summary>
    /// Describes the current toolbox state.
    /// </summary>
    public override string ToString()
    {
        return $"Toolbox: Visible: {Visible}, SelectedItem: {SelectedItemName}";
    }
}
