using System;
using System.Collections.Generic;

using UnityEngine;

using static EntityManager;

/// <summary>
/// An entity that generates a model with hedron-based <uses><Nodes></uses> and <uses><Segments></uses>.
/// </summary>
public class ProceduralEntity : Entity
{
    private Node mLastNode = null;
    private Segment mLastSegment = null;

    private float mWallThickness;
    private float mWallHeight;

    //procedural objects need to be able to update the model on call
    //after they are spawned they can only receive re-calls if this bool is explicitly set to true
    public bool Editable { get; private set; } = false;

    public Node LastNode
    {
        get
        {
            return mLastNode;
        }
    }

    /// <summary>
    /// Constructor without any settings on a procedural entity.
    /// </summary>
    public ProceduralEntity() : base((GameObject)null) {
        Editable = true;
        IsWorkableArea = true;
    }
    
    /// <summary>
    /// Contructor with save data given.
    /// </summary>
    /// <param name="saveData"></param>
    public ProceduralEntity(SaveData saveData) : base(saveData)
    {
        IsWorkableArea = true;

        // make them reverse order into the nodes
        saveData.nodes.Reverse();

        // otherwise mess in local positions
        foreach (Node node in saveData.nodes)
        {
            // consider the offsets of procedural entity
            SetWallSettings(node.Thickness, node.Height);
            // Saved positions are already root-local, so no transform is applied.
            AddNode(node.Position, false);
        }
        Editable = false;
    }
    //==========
    public override void Perform()
    {
        Segment segment = mLastSegment;

        EntityManager.Instance.Register(mRoot, this);

        // Walks back from the last segment through the first parents, adding colliders and
        // registering each segment object.
        for (; segment != null; segment = segment.GetFirstParent())
        {
            segment.FinalizeMesh();
            EntityManager.Instance.Register(segment.gameObject, this);
        }
        //now non editable
        Editable = false;

        Update();
    }
    //==========
    public void AddNode(Vector3 position, bool localTransform = true)
    {
        // Adding a node makes the entity editable again, even after Perform.
        Editable = true;

        // adjust for root position
        Vector3 lclPosition = localTransform ? mRoot.transform.InverseTransformPoint(position) : position;

        if (mLastNode == null)
        {
            mLastNode = new Node(lclPosition, mWallThickness, mWallHeight);
        }
        else
        {
            Node node = new Node(lclPosition, mWallThickness, mWallHeight);
            mLastSegment = new Segment(mLastNode, node, mRoot);
            mLastNode = node;

            // Each segment gets its own material instance, so it can be recoloured on its own.
            List<Material> materials = new() { UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Materials/DefaultEntityMaterial")) };
            mLocalMaterial.Add(mLastSegment.gameObject, materials);
        }
    }
    //==========
    public void SetLastNode(Vector3 position, bool localTransform = true)
    {
        if (mLastNode == null)
        {
            Debug.LogWarning("Can't set node. No node has been added.");
            return;
        }

        if(!Editable)
        {
            Debug.LogWarning("Node can't be set on non-editable entity");
            return;
        }

        // adjust for root position
        mLastNode.Position = localTransform ? mRoot.transform.InverseTransformPoint(position) : position;
    }
    //==========
    public void SetWallSettings(float thickness, float height)
    {
        mWallThickness = thickness;
        mWallHeight = height;
    }
}
