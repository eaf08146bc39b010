using UnityEngine;

/// <summary>
/// Oriented bounding box of the eight hull corners that BoundingSubVolume.GenerateConvexHull lists:
/// Origin is the minimum corner (vertex 3) and Edges are the full x, y and z edges from it.
/// </summary>
public class OBB
{
    public Vector3 Origin { get; private set; }
    public Vector3[] Edges { get; private set; }

    public OBB(Vector3[] hullVertices)
    {
        Origin = hullVertices[3];
        Edges = new Vector3[]
        {
            hullVertices[2] - hullVertices[3], // depth
            hullVertices[0] - hullVertices[3], // height
            hullVertices[6] - hullVertices[3]  // width
        };
    }
}
