// Stand-in for the Unity engine: a plain physics step, colliders and ray casts against meshes.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange = 2
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static void Step()
        {
            var live = Engine.Live();
            var surfaces = live.OfType<MeshCollider>().Where(c => c.enabled).ToArray();
            foreach (var body in live.OfType<Rigidbody>())
                body.Step(surfaces);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 centerOfMass;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        [NonSerialized] Collider touching;

        /// <summary>
        /// The mode is ignored and the force is added straight to velocity, which Unity does only
        /// for VelocityChange; its other modes scale by mass, time step or both.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { velocity += force; }

        // Moves by velocity, sweeping each collider's centre against the surfaces; the first hit stops
        // the body there and sends OnCollisionEnter, once while it keeps touching.
        internal void Step(MeshCollider[] surfaces)
        {
            if (!this)
                return;
            // angularVelocity never turns the body here, unlike Unity, which integrates it each
            // physics step; a body that hits a surface just stops.
            Vector3 move = velocity * Time.deltaTime;
            if (useGravity)
            {
                move += Physics.gravity * (Time.deltaTime * Time.deltaTime / 2);
                velocity += Physics.gravity * Time.deltaTime;
            }
            RaycastHit hit = new RaycastHit { distance = move.magnitude };
            Collider lead = null;
            MeshCollider surface = null;
            foreach (var c in GetComponentsInChildren<Collider>().Where(c => c.enabled))
            {
                foreach (var s in surfaces)
                {
                    RaycastHit h;
                    if (s.Raycast(new Ray(c.transform.position, move), out h, hit.distance))
                    {
                        hit = h;
                        lead = c;
                        surface = s;
                    }
                }
            }
            transform.position += move.normalized * hit.distance;
            Collider before = touching;
            touching = surface;
            if (!surface)
                return;
            var collision = new Collision { gameObject = surface.gameObject, relativeVelocity = velocity };
            collision.contacts = new[] { new ContactPoint { thisCollider = lead, otherCollider = surface, normal = hit.normal } };
            velocity = angularVelocity = Vector3.zero;
            if (surface == before)
                return;
            foreach (var c in gameObject.components.ToArray())
                Engine.Send(c, "OnCollisionEnter", collision);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // The nearest triangle of the mesh in world space that the ray meets within maxDistance.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            bool found = false;
            int[] t = sharedMesh.triangles;
            Vector2[] uv = sharedMesh.uv;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(sharedMesh.vertices[t[i]]);
                Vector3 e1 = transform.TransformPoint(sharedMesh.vertices[t[i + 1]]) - a;
                Vector3 e2 = transform.TransformPoint(sharedMesh.vertices[t[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (det == 0)
                    continue;
                Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(ray.direction, q) / det;
                float distance = Vector3.Dot(e2, q) / det;
                if (u < 0 || v < 0 || u + v > 1 || distance < 0 || distance > hitInfo.distance)
                    continue;
                Vector3 normal = Vector3.Cross(e1, e2).normalized;
                hitInfo.distance = distance;
                // Faces are hit from either side and the normal is flipped to face the ray, unlike
                // Unity's mesh ray casts, which skip back faces by default.
                hitInfo.normal = Vector3.Dot(normal, ray.direction) > 0 ? -normal : normal;
                hitInfo.textureCoord = uv[t[i]] * (1 - u - v) + uv[t[i + 1]] * u + uv[t[i + 2]] * v;
                found = true;
            }
            return found;
        }
    }

    public class FixedJoint : Component
    {
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 normal;
        public Vector2 textureCoord;
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;
    }

    public struct ContactPoint
    {
        public Collider thisCollider, otherCollider;
        public Vector3 normal;
    }
}
