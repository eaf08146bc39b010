using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Axis of a magnet: Horizontal snaps along the height edge, VerticalX and VerticalZ along the
    /// depth and width edges.
    /// </summary>
    public enum Orientation { Horizontal, VerticalX, VerticalZ }

    /// <summary>
    /// Angle tests between normals and directions, on single vectors or on a mesh's triangles.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// True when the angle between a and b is within toleranceAngle of 90°.
        /// </summary>
        public static bool IsPerpendicular(Vector3 a, Vector3 b, float toleranceAngle)
        {
            return Mathf.Abs(Vector3.Angle(a, b) - 90f) <= toleranceAngle;
        }

        /// <summary>
        /// True when the angle between normal and direction is within toleranceAngle of 0°, e.g. a
        /// floor's normal against up.
        /// </summary>
        public static bool IsInPlane(Vector3 normal, Vector3 direction, float toleranceAngle)
        {
            return Vector3.Angle(normal, direction) <= toleranceAngle;
        }

        public static bool HasTrianglePerpendicular(GameObject target, Vector3 direction, float toleranceAngle)
        {
            return HasTriangle(target, normal => IsPerpendicular(normal, direction, toleranceAngle));
        }

        public static bool HasTriangleInPlane(GameObject target, Vector3 direction, float toleranceAngle)
        {
            return HasTriangle(target, normal => IsInPlane(normal, direction, toleranceAngle));
        }

        /// <summary>
        /// Tests the world normal of each triangle of the target's mesh; no mesh gives false.
        /// </summary>
        private static bool HasTriangle(GameObject target, System.Func<Vector3, bool> test)
        {
            MeshFilter filter = target.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null) return false;
            Vector3[] vertices = filter.sharedMesh.vertices;
            int[] triangles = filter.sharedMesh.triangles;
            Transform transform = target.transform;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(vertices[triangles[i]]);
                Vector3 b = transform.TransformPoint(vertices[triangles[i + 1]]);
                Vector3 c = transform.TransformPoint(vertices[triangles[i + 2]]);
                if (test(Vector3.Cross(b - a, c - a))) return true;
            }
            return false;
        }
    }
}
