using System.Collections.Generic;

using UnityEngine;
/// <summary>
/// A link between two nodes for the procedural model generation.
/// </summary>
public class Segment
{
    private Node mStart;
    private Node mEnd;

    private GameObject mObject;
    private GameObject mParent;

    public Node StartNode
    {
        get
        {
            return mStart;
        }
    }

    public Node Endnode
    {
        get
        {
            return mEnd;
        }
    }

    public GameObject gameObject
    {
        get
        {
            return mObject;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            // LookAt from start to end with world up. If both nodes are at the same position, the
            // direction is zero and the rotation is degenerate.
            return Matrix4x4.LookAt(mStart.Position, mEnd.Position, Vector3.up).rotation;
        }
    }

    public Segment(Node startPoint, Node endPoint, GameObject parent = null)
    {
        mStart = startPoint;
        mEnd = endPoint;

        mStart.AddChild(this);
        mEnd.AddParent(this);

        mParent = parent;

        // The constructor links both nodes before Update, because Update reads the parent and
        // child links.
        Update();
    }
    //==========
    public void Update()
    {
        if (mObject == null)
        {
            mObject = new GameObject("Segment section");
            
            mObject.AddComponent<MeshFilter>();
            mObject.AddComponent<MeshRenderer>();
        }

        Quaternion rotation = Rotation;

        // Caps are added only at open ends: the start cap when no segment precedes this one, the
        // end cap when none follows.
        var fp = (GetFirstParent() == null);
        var c = (GetChild() == null);

        mObject.transform.SetParent(mParent?.transform, false);

        //4 sided Prism mesh
        Mesh mesh = new Mesh();

        // Indices 0–3 are the right face and 4–7 the left face: even indices at the bottom, start
        // and end alternating, and indices 2, 3, 6 and 7 raised.
        Vector3[] pentagon = new Vector3[8];

        mStart.GetVertices(rotation, out pentagon[4], out pentagon[0]);
        // Every corner uses the end node's extrude vector, so the whole segment has the end node's
        // height.
        pentagon[6] = pentagon[4] + mEnd.GetExtrudeVector();
        pentagon[2] = pentagon[0] + mEnd.GetExtrudeVector();

        mEnd.GetVertices(rotation, out pentagon[5], out pentagon[1]);
        pentagon[7] = pentagon[5] + mEnd.GetExtrudeVector();
        pentagon[3] = pentagon[1] + mEnd.GetExtrudeVector();

        List<Vector3> vertices = new List<Vector3>(pentagon);

        if (fp)
        {
            vertices.AddRange(new Vector3[] { pentagon[4], pentagon[0], pentagon[6], pentagon[2] });
        }
        
        if (c)
        {
            vertices.AddRange(new Vector3[] { pentagon[1], pentagon[5], pentagon[3], pentagon[7] });
        }

        mesh.SetVertices(vertices);

        List<int> triangles = new List<int>(new int[] { 0, 2, 1, 1, 2, 3, 5, 7, 6, 5, 6, 4 });

        // Cap indices begin at 8, after the two side faces. If a start cap is present, the end cap
        // begins at 12.
        int ofsidx = 8;
        if (fp)
        {
            triangles.AddRange(new int[] { ofsidx + 0, ofsidx + 3, ofsidx + 1, ofsidx + 0, ofsidx + 2, ofsidx + 3});
            ofsidx += 4;
        }
        if(c)
        {
            triangles.AddRange(new int[] { ofsidx + 0, ofsidx + 3, ofsidx + 1, ofsidx + 0, ofsidx + 2, ofsidx + 3 });
        }

        mesh.SetTriangles(triangles, 0);

        var v1 = Vector3.Cross(pentagon[2] - pentagon[0], pentagon[1]- pentagon[0]).normalized;
        var v2 = Vector3.Cross(pentagon[7] - pentagon[5], pentagon[4] - pentagon[5]).normalized;

        List<Vector3> normals = new List<Vector3>(new Vector3[] { v1, v1, v1, v1, v2, v2, v2, v2 });

        if (fp)
        {
            var v3 = Vector3.Cross(pentagon[6] - pentagon[4], pentagon[0] - pentagon[4]).normalized;
            normals.AddRange(new Vector3[] { v3, v3, v3, v3 });
        }

        if(c)
        {
            var v3 = Vector3.Cross(pentagon[3] - pentagon[1], pentagon[5] - pentagon[1]).normalized;
            normals.AddRange(new Vector3[] { v3, v3, v3, v3 });
        }

        mesh.SetNormals(normals);

        // The mesh of the previous call is replaced, so it is destroyed.
        MeshFilter filter = mObject.GetComponent<MeshFilter>();
        if (filter.sharedMesh != null) Object.Destroy(filter.sharedMesh);
        filter.mesh = mesh;
        // Loads the shared default material; the per-segment copies are held in the entity's
        // material cache.
        mObject.GetComponent<MeshRenderer>().material = Resources.Load("Materials/DefaultEntityMaterial") as Material;
    }
    //==========
    public void FinalizeMesh()
    {
        if (mObject != null)
        {
            var mesh = mObject.GetComponent<MeshFilter>().sharedMesh;

            //no mesh = no collider
            if (mesh != null)
            {
                // A collider is added only on finalize, so wall pieces are not raycast targets
                // while they are still being drawn.
                mObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
        }
    }

    public Segment GetFirstParent()
    {
        return mStart.GetParent(0);
    }

    //==========
    public Segment GetChild()
    {
        return mEnd.GetChild();
    }

    /// <summary>
    /// Draw a debug raycast line between the two nodes.
    /// </summary>
    public void DrawDebug()
    {
        Debug.DrawRay(mStart.Position, mEnd.Position - mStart.Position, Color.blue);
    }
    //==========
}
