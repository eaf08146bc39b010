// Stand-in for UnityEngine written for this project: colliders, raycasts and the camera's rays.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual bool Hit(Ray r, out float d, out Vector3 n) { d = 0; n = default; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void Init()
        {
            var m = GetComponent<MeshFilter>()?.sharedMesh;
            if (m != null) { center = m.bounds.center; size = m.bounds.size; }
        }

        // Slab test in the collider's local space (scale included); a ray starting inside does not hit.
        internal override bool Hit(Ray r, out float d, out Vector3 n)
        {
            var w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(r.origin) - center, v = w2l.MultiplyVector(r.direction);
            float[] os = { o.x, o.y, o.z }, vs = { v.x, v.y, v.z }, es = { Mathf.Abs(size.x) / 2, Mathf.Abs(size.y) / 2, Mathf.Abs(size.z) / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity, sign = 0; int axis = -1;
            d = 0; n = default;
            for (int i = 0; i < 3; i++)
            {
                if (vs[i] == 0) { if (os[i] < -es[i] || os[i] > es[i]) return false; continue; }
                float t1 = (-es[i] - os[i]) / vs[i], t2 = (es[i] - os[i]) / vs[i], s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > near) { near = t1; axis = i; sign = s; }
                if (t2 < far) far = t2;
            }
            if (axis < 0 || near > far || near < 0) return false;
            d = near;
            // The local face normal, carried to world space by the inverse transpose (row of worldToLocal).
            n = (axis == 0 ? new Vector3(w2l.m00, w2l.m01, w2l.m02) : axis == 1 ? new Vector3(w2l.m10, w2l.m11, w2l.m12)
                : new Vector3(w2l.m20, w2l.m21, w2l.m22)).normalized * sign;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override void Init() => sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;

        // Triangles in world space; back faces are not hit (Unity's queriesHitBackfaces = false).
        internal override bool Hit(Ray r, out float d, out Vector3 n)
        {
            d = float.PositiveInfinity; n = default;
            if (sharedMesh == null) return false;
            var m = transform.localToWorldMatrix;
            var v = sharedMesh.v.Select(m.MultiplyPoint3x4).ToArray(); var t = sharedMesh.t;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a, p = Vector3.Cross(r.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (det <= 1e-12f) continue;
                Vector3 s = r.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(r.direction, q) / det, k = Vector3.Dot(e2, q) / det;
                if (u < 0 || w < 0 || u + w > 1 || k < 0 || k >= d) continue;
                d = k; n = Vector3.Cross(e1, e2).normalized;
            }
            return d < float.PositiveInfinity;
        }
    }

    // Raycasts ignore it; SimpleMove moves by the horizontal part of the speed, without collisions.
    public class CharacterController : Collider
    {
        public float skinWidth { get; set; } = 0.08f;
        public float stepOffset { get; set; } = 0.3f;
        public float height { get; set; } = 2;
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// It always returns true, unlike Unity, where the result tells whether the controller is
        /// grounded after the move.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { transform.position += new Vector3(speed.x, 0, speed.z) * Time.deltaTime; return true; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // Nearest hit on the enabled box and mesh colliders of the active scene objects.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            foreach (var g in GameObject.Scene())
                if ((layerMask & 1 << g.layer) != 0)
                    foreach (var c in g.comps.OfType<Collider>())
                        if (c.enabled && c.Hit(ray, out var d, out var n) && d <= maxDistance && (hitInfo.collider == null || d < hitInfo.distance))
                            hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c };
            return hitInfo.collider != null;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        /// <summary>
        /// This is always the screen's width over its height and cannot be set, unlike Unity, where
        /// a camera's aspect can be assigned.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane, h = orthographic ? 1 / orthographicSize : 1 / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                return orthographic
                    ? new Matrix4x4 { m00 = h / aspect, m11 = h, m22 = -2 / (f - n), m23 = -(f + n) / (f - n), m33 = 1 }
                    : new Matrix4x4 { m00 = h / aspect, m11 = h, m22 = -(f + n) / (f - n), m23 = -2 * f * n / (f - n), m32 = -1 };
            }
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / Screen.width, pos.y / Screen.height, 0));

        // Rays start on the near plane.
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float n = nearClipPlane, h = orthographic ? orthographicSize : n * (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var p = new Vector3((pos.x * 2 - 1) * h * aspect, (pos.y * 2 - 1) * h, n);
            var t = transform;
            return new Ray(t.position + t.rotation * p, orthographic ? t.forward : t.rotation * p);
        }
    }
}
