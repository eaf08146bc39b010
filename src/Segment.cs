/*
 * Builds a wall piece as a mesh between two nodes: each node yields a left and a right point
 * across the segment direction, and both are raised by the end node's extrusion vector to form a
 * box-like prism. The constructor links the segment as the start node's child and the end node's
 * parent, which is how neighbours are found later and how a node's Position setter reaches the
 * segments ending at it and calls Update to rebuild their mesh. End caps are added only where the
 * chain stops. FinalizeMesh adds a MeshCollider from the current mesh.
 */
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

    public Node EndNode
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
            // The forward axis points from start to end, so rotating Vector3.left, right and up
            // gives the directions across and above the wall.
            return Matrix4x4.LookAt(mStart.Position, mEnd.Position, Vector3.up).rotation;
        }
    }

    public Segment(Node startPoint, Node endPoint, GameObject parent = null)
    {
        mStart = startPoint;
        mEnd = endPoint;

        mStart.AddChild(this);
        // This must run before Update, because the end node's GetExtrudeVector reads its first
        // parent segment, which would otherwise be missing.
        mEnd.AddParent(this);

        mParent = parent;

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

        // A segment is first when its start node has no segment ending at it, and last when its
        // end node starts no further segment.
        var isFirst = (GetFirstParent() == null);
        var isLast = (GetChild() == null);

        mObject.transform.SetParent(mParent?.transform, false);

        //4 sided Prism mesh
        Mesh mesh = new Mesh();

        Vector3[] corners = new Vector3[8];

        // Corners 0 to 3 form the right side and 4 to 7 the left; with thickness 0.2 and height 2,
        // each bottom point lies 0.1 from its node and its top point 2 units above along the
        // rotated up axis.
        mStart.GetVertices(rotation, out corners[4], out corners[0]);
        corners[6] = corners[4] + mEnd.GetExtrudeVector();
        corners[2] = corners[0] + mEnd.GetExtrudeVector();

        mEnd.GetVertices(rotation, out corners[5], out corners[1]);
        corners[7] = corners[5] + mEnd.GetExtrudeVector();
        corners[3] = corners[1] + mEnd.GetExtrudeVector();

        List<Vector3> vertices = new List<Vector3>(corners);

        if (isFirst)
        {
            // Cap corners are added again as separate vertices so each cap can carry its own
            // normal instead of sharing the side normals.
            vertices.AddRange(new Vector3[] { corners[4], corners[0], corners[6], corners[2] });
        }
        
        if (isLast)
        {
            vertices.AddRange(new Vector3[] { corners[1], corners[5], corners[3], corners[7] });
        }

        mesh.SetVertices(vertices);

        List<int> triangles = new List<int>(new int[] { 0, 2, 1, 1, 2, 3, 5, 7, 6, 5, 6, 4 });

        // Cap indices start after the eight side vertices; with both caps the start cap uses 8 to
        // 11 and the end cap 12 to 15, matching the order the vertices were appended.
        int ofsidx = 8;
        if (isFirst)
        {
            triangles.AddRange(new int[] { ofsidx + 0, ofsidx + 3, ofsidx + 1, ofsidx + 0, ofsidx + 2, ofsidx + 3});
            ofsidx += 4;
        }
        if(isLast)
        {
            triangles.AddRange(new int[] { ofsidx + 0, ofsidx + 3, ofsidx + 1, ofsidx + 0, ofsidx + 2, ofsidx + 3 });
        }

        mesh.SetTriangles(triangles, 0);

        // Each side gets one flat normal from the cross product of its upward and lengthwise
        // edges, repeated for its four vertices.
        var v1 = Vector3.Cross(corners[2] - corners[0], corners[1]- corners[0]).normalized;
        var v2 = Vector3.Cross(corners[7] - corners[5], corners[4] - corners[5]).normalized;

        List<Vector3> normals = new List<Vector3>(new Vector3[] { v1, v1, v1, v1, v2, v2, v2, v2 });

        if (isFirst)
        {
            var v3 = Vector3.Cross(corners[6] - corners[4], corners[0] - corners[4]).normalized;
            normals.AddRange(new Vector3[] { v3, v3, v3, v3 });
        }

        if(isLast)
        {
            var v3 = Vector3.Cross(corners[3] - corners[1], corners[5] - corners[1]).normalized;
            normals.AddRange(new Vector3[] { v3, v3, v3, v3 });
        }

        mesh.SetNormals(normals);

        // The mesh of the previous call is replaced, so it is destroyed.
        MeshFilter filter = mObject.GetComponent<MeshFilter>();
        // Each rebuild creates a new Mesh, so the previous one is destroyed to stop meshes piling
        // up while a node is dragged.
        if (filter.sharedMesh != null) Object.Destroy(filter.sharedMesh);
        filter.mesh = mesh;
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
                // The collider shares the mesh that exists now; a later Update replaces the
                // filter's mesh but not this collider's.
                mObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
        }
    }

    public Segment GetFirstParent()
    {
        // The previous segment in the chain is the first one ending at this segment's start node;
        // null when this is the first.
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
