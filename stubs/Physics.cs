// Stand-in for the UnityEngine engine API: colliders with mesh raycasts, rigid bodies that move by their velocities, collisions the host reports (no physics solver).
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        Vector3 dir;

        public Vector3 direction
        {
            get { return dir; }
            set { dir = value.normalized; }
        }

        public Vector3 GetPoint(float d)
        {
            return origin + dir * d;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    /// <summary>
    /// Base of colliders; only a mesh collider answers raycasts.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public virtual bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    /// <summary>
    /// A collider over a mesh: it takes the object's MeshFilter mesh when added.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override void Attached()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null)
            {
                sharedMesh = mf.sharedMesh;
            }
        }

        /// <summary>The nearest hit of the ray with the mesh's triangles in world space, within the distance.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            hit = new RaycastHit();
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] v = sharedMesh.vertices;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = m.MultiplyPoint3x4(v[i]);
            }
            int[] t = sharedMesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                float d = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || d < 0f || d > distance || (found && d >= hit.distance))
                {
                    continue;
                }
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                hit.point = ray.GetPoint(d);
                hit.normal = Vector3.Dot(n, ray.direction) > 0f ? -n : n;
                hit.distance = d;
                found = true;
            }
            return found;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
    }

    public class WheelCollider : Collider
    {
        public JointSpring suspensionSpring;
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    /// <summary>
    /// A body that keeps what is set on it; in each fixed step, unless kinematic, it moves by its velocity and turns by its angular velocity.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        bool kinematic;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool useConeFriction;
        public Vector3 centerOfMass;
        public RigidbodyInterpolation interpolation;
        public RigidbodyConstraints constraints;

        /// <summary>A body made kinematic stops: its velocities become zero.</summary>
        public bool isKinematic
        {
            get { return kinematic; }
            set
            {
                kinematic = value;
                if (value)
                {
                    velocity = Vector3.zero;
                    angularVelocity = Vector3.zero;
                }
            }
        }

        internal void Step(float dt)
        {
            if (kinematic)
            {
                return;
            }
            Transform t = transform;
            t.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f)
            {
                t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * t.rotation;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>
    /// A contact that the host reports to an object's behaviours.
    /// </summary>
    public class Collision
    {
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
    }
}
