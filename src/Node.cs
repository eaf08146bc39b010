using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class represents a node in a mesh. It has a position and distance variables as well as function for adding and getting parent <uses><Segment></uses>.
/// </summary>
[System.Serializable]
public class Node
{
    [SerializeField]
    private Vector3 mPosition;

    [SerializeField]
    private float mThickness;

    [SerializeField]
    private float mHeight;

    private List<Segment> mParents;
    private Segment mChild;

    public Vector3 Position
    {
        get
        {
            return mPosition;
        }
        set
        {
            mPosition = value;

            // iterate over segments for vertices updating
            foreach(Segment seg in mParents)
            {
                seg.Update();
            }
        }
    }

    public float Thickness
    {
        get
        {
            return mThickness;
        }
    }

    public float Height
    {
        get
        {
            return mHeight;
        }
    }

    /// <summary>
    /// The node constructor, it requires an actual point, a thickness and a height.
    /// </summary>
    /// <param name="point"></param>
    /// <param name="parent"></param>
    public Node(Vector3 point, float thickness, float height, Node parent = null)
    {
        mParents = new List<Segment>();
        mPosition = point;
        mThickness = thickness;
        mHeight = height;
    }
    //==========
    public void AddChild(Segment child)
    {
        mChild = child;
    }

    //==========
    public void AddParent(Segment parent)
    {
        mParents.Add(parent);
    }
    
    /// <summary>
    /// Get the i-th parent <uses><Segment></uses>
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public Segment GetParent(int index)
    {
        // An empty list returns null, but an index past the end of a non-empty list still throws.
        if (mParents.Count == 0)
            return null;

        return mParents[index];
    }
    //==========
    public Segment GetChild()
    {
        return mChild;
    }
    //==========
    public void GetVertices(Quaternion rotation, out Vector3 left, out Vector3 right)
    {
        left = Position + rotation * Vector3.left * mThickness * 0.5f;
        right = Position + rotation * Vector3.right * mThickness * 0.5f;
    }
    //==========
    public Vector3 GetExtrudeVector()
    {
        // Requires at least one parent segment; on a node with none, GetParent returns null and
        // this throws.
        return GetParent(0).Rotation * Vector3.up * mHeight;
    }
}
