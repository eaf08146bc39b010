/*
 * Describes a box-shaped sub-region of a target object's oriented bounding box, tests points
 * against it and turns it into a mesh. mBounds holds per-axis multipliers that UpdateOBB applies
 * to the OBB edges of the target's mesh bounds, giving a corner origin and three edge vectors u,
 * v, w. Contains and GetOBBMesh both call UpdateBufferGameObject first, which rebuilds that box
 * only when the target differs from the cached one, so the box state is shared and refreshed
 * lazily per target.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoundingSubVolume
{
	#region Data
	
	/// <summary>
	/// Serializable snapshot that keeps only the multiplier bounds; the origin and edges are
	/// rebuilt from the target when next used.
	/// </summary>
	[System.Serializable] public struct SaveData
	{
		public Vector3 min;
		public Vector3 max;
		
		public SaveData(BoundingSubVolume subvolume) {
			min = subvolume.mBounds.min;
			max = subvolume.mBounds.max;
		}
	}
	
	Bounds					mBounds;
	/// <summary>
	/// Compared against raw dot products, so the distance slack it allows shrinks as an edge grows:
	/// for an edge of length 2 it is 0.00005.
	/// </summary>
	const float				_DotproductTolerance = 0.0001f; // Added small tolérance for stability

	#region Buffer data

	GameObject				mBufferGameObject;
	Entity					mBufferEntity;

	#endregion
	#region OBB data

	Vector3					mSubVolumeOrigin;
	Vector3					u, v, w;

	#endregion
	#endregion
	#region Properties

	/// <summary>
	/// Corner origin plus half of the full diagonal u+v+w; it only has meaning after a Contains or
	/// GetOBBMesh call has built the box.
	/// </summary>
	public Vector3 Center { get { return mSubVolumeOrigin + (u + v + w) * 0.5f; } }

	#endregion
	#region Constructor

	public BoundingSubVolume(Bounds bounds)
	{
		mBounds = bounds;
	}

	#endregion
	#region Methods

	/// <summary>
	/// Returns a unit edge direction; Horizontal and any unlisted value map to v, VerticalX to u,
	/// VerticalZ to w.
	/// </summary>
	public Vector3 GetAxis(Utils.Orientation axis)
	{
		switch (axis)
		{
			case Utils.Orientation.Horizontal:
				return v.normalized;
			case Utils.Orientation.VerticalX:
				return u.normalized;
			case Utils.Orientation.VerticalZ:
				return w.normalized;
			default:
				return v.normalized;
		}
	}

	public bool Contains(GameObject target, Vector3 hitpoint)
	{
		UpdateBufferGameObject(target);
		// Projects the hit point's offset onto each edge; the point is inside when each projection
		// lies between 0 and that edge's squared length. Example: u=(2,0,0) and offset (1,0,0)
		// give 2, within 0 to 4.
		Vector3 d = hitpoint - mSubVolumeOrigin;
		float dotUU = Vector3.Dot(u, u);
		float dotVV = Vector3.Dot(v, v), dotWW = Vector3.Dot(w, w);
		float dotDU = Vector3.Dot(d, u), dotDV = Vector3.Dot(d, v), dotDW = Vector3.Dot(d, w);
		bool isInside =
			dotDU >= -_DotproductTolerance && dotDU <= dotUU + _DotproductTolerance &&
			dotDV >= -_DotproductTolerance && dotDV <= dotVV + _DotproductTolerance &&
			dotDW >= -_DotproductTolerance && dotDW <= dotWW + _DotproductTolerance;
		// Draws the box green when the point is inside, red otherwise.
		DrawSubBounds(mSubVolumeOrigin, u, v, w, isInside ? Color.green : Color.red);
		return isInside;
	}

	public Mesh GetOBBMesh(GameObject target, float expand = 0, bool fixLocalMatrix = false)
	{
		UpdateBufferGameObject(target);
		Mesh OBBMesh = new Mesh();
		// Each edge grows by expand along the normal of the other two edges, and the origin moves
		// back by half of each growth.
		Vector3 eu = u + Vector3.Cross(v, w).normalized * expand;
		Vector3 ev = v + Vector3.Cross(w, u).normalized * expand;
		Vector3 ew = w + Vector3.Cross(u, v).normalized * expand;
		Vector3 expandedOrigin = mSubVolumeOrigin - (eu - u + ev - v + ew - w) * 0.5f;
		var vertexData = new Vector3[] // On défini tous les points qui composeront les faces du cube (4 points par face * 6 faces = 24)
		{
			expandedOrigin, expandedOrigin + eu, expandedOrigin + ev,
			expandedOrigin + eu + ev,
			expandedOrigin + eu + ew, expandedOrigin + ew, expandedOrigin + ev + eu + ew,
			expandedOrigin + ev + ew,
			expandedOrigin + eu, expandedOrigin + eu + ew, expandedOrigin + eu + ev,
			expandedOrigin + eu + ev + ew,
			expandedOrigin + ew, expandedOrigin, expandedOrigin + ev + ew, expandedOrigin + ev,
			expandedOrigin + ev, expandedOrigin + eu + ev, expandedOrigin + ev + ew,
			expandedOrigin + ev + eu + ew,
			expandedOrigin + ew, expandedOrigin + eu + ew, expandedOrigin, expandedOrigin + eu
		};
		OBBMesh.SetVertices(new List<Vector3>(vertexData));
		// World axis vectors, one per face, not derived from u, v or w; each is repeated four
		// times below so a face's four vertices share one normal.
		var vertexNormal = new Vector3[]
		{
			Vector3.back, Vector3.forward, Vector3.right,
			Vector3.left, Vector3.up, Vector3.down
		};
		// On défini comment les normales s'affichent par face (ici il faut que les indices pour les normales soit répétés quatre fois systématiquement dans l'ordre de la face générée)
		var normalData = new List<Vector3>();
		for (int f = 0; f < vertexNormal.Length; ++f)
		{
			for (int n = 0; n < 4; ++n)
			{
				normalData.Add(vertexNormal[f]);
			}
		}
		OBBMesh.SetNormals(normalData);
		// On défini la matrice des polygones (les points à relier pour rendre les faces)
		var polyData = new List<int>();
		// Each group of four vertices becomes two triangles, (i,i+2,i+3) and (i,i+3,i+1), so the
		// vertex order within a face sets its winding.
		for (int i = 0; i < vertexData.Length; i += 4)
		{
			polyData.AddRange(new int[]
			{
				i, i + 2, i + 3,
				i, i + 3, i + 1
			});
		}
		OBBMesh.SetTriangles(polyData, 0);
		return OBBMesh;
	}

	/// <summary>
	/// Looks up the entity for a new target and rebuilds the box; when no entity is found,
	/// FixLocalMatrix defaults to true.
	/// </summary>
	void UpdateBufferGameObject(GameObject target)
	{
		if (target != mBufferGameObject)
		{
			mBufferGameObject = target;
			mBufferEntity = EntityManager.Instance.FindEntity(mBufferGameObject, true);
			UpdateOBB(mBufferEntity?.FixLocalMatrix ?? true);
		}
	}

	void UpdateOBB(bool fixLocalMatrix)
	{
		Bounds localBounds = mBufferGameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
		Transform transform = mBufferGameObject.transform;
		OBB obb = new OBB(GenerateConvexHull(localBounds, fixLocalMatrix ? transform.localToWorldMatrix : Matrix4x4.identity));
		// mBounds components scale the OBB edges: with min.y 0.7 and max.y 1, the origin moves 0.7
		// along Edges[1] and v spans 0.3 of it.
		mSubVolumeOrigin = obb.Origin + obb.Edges[0] * mBounds.min.x + obb.Edges[1] * mBounds.min.y + obb.Edges[2] * mBounds.min.z; // OBB's corner which in contact with the concave corner
		u = obb.Edges[0] * (mBounds.max.x - mBounds.min.x); // depth
		v = obb.Edges[1] * (mBounds.max.y - mBounds.min.y); // height
		w = obb.Edges[2] * (mBounds.max.z - mBounds.min.z); // width
	}

	Vector3[] GenerateConvexHull(Bounds subBounds, Matrix4x4 mat)
	{
		// Lists the eight corners of the mesh's local bounds, then moves them to world space when
		// mat is the local-to-world matrix, or leaves them local with the identity.
		var hullVertices = new Vector3[8];
		hullVertices[0] = new Vector3(subBounds.min.x, subBounds.max.y, subBounds.min.z);
		hullVertices[1] = new Vector3(subBounds.max.x, subBounds.max.y, subBounds.min.z);
		hullVertices[2] = new Vector3(subBounds.max.x, subBounds.min.y, subBounds.min.z);
		hullVertices[3] = new Vector3(subBounds.min.x, subBounds.min.y, subBounds.min.z);
		hullVertices[4] = new Vector3(subBounds.min.x, subBounds.max.y, subBounds.max.z);
		hullVertices[5] = new Vector3(subBounds.max.x, subBounds.max.y, subBounds.max.z);
		hullVertices[6] = new Vector3(subBounds.min.x, subBounds.min.y, subBounds.max.z);
		hullVertices[7] = new Vector3(subBounds.max.x, subBounds.min.y, subBounds.max.z);
		for (int i = 0; i < hullVertices.Length; i++)
		{
			hullVertices[i] = mat.MultiplyPoint3x4(hullVertices[i]);
		}
		return hullVertices;
	}

	/// <summary>
	/// Draws the twelve edges of the box spanned from origin by u, v and w.
	/// </summary>
	void DrawSubBounds(Vector3 origin, Vector3 u, Vector3 v, Vector3 w, Color c)
	{
		Debug.DrawLine(origin, origin + u, c);
		Debug.DrawLine(origin, origin + v, c);
		Debug.DrawLine(origin, origin + w, c);
		Debug.DrawLine(origin + u, origin + u + v, c);
		Debug.DrawLine(origin + u, origin + u + w, c);
		Debug.DrawLine(origin + v, origin + u + v, c);
		Debug.DrawLine(origin + v, origin + v + w, c);
		Debug.DrawLine(origin + u + v, origin + u + v + w, c);
		Debug.DrawLine(origin + w, origin + u + w, c);
		Debug.DrawLine(origin + w, origin + v + w, c);
		Debug.DrawLine(origin + u + w, origin + u + v + w, c);
		Debug.DrawLine(origin + v + w, origin + u + v + w, c);
	}

	#endregion
}
