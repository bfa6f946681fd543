// Stand-in for Unity's physics and terrain: plain rigid bodies, sphere colliders and flat terrain tiles.
// Not Unity (no PhysX): forces move bodies; spheres that begin to overlap get OnCollisionEnter; no bounce or push-back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        internal Vector3 force, torque;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) velocity += f / mass;
            else force += f;
        }

        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);
        public void AddTorque(Vector3 t) => torque += t;
        public void AddRelativeTorque(Vector3 t) => torque += transform.TransformDirection(t);

        public void AddForceAtPosition(Vector3 f, Vector3 position)
        {
            force += f;
            torque += Vector3.Cross(position - transform.position, f);
        }
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Terrain : Behaviour
    {
        public float detailObjectDistance, detailObjectDensity, treeBillboardDistance, treeDistance;

        public static Terrain[] activeTerrains => PlayerLoop.ActiveObjects().Select(g => g.GetComponent<Terrain>()).Where(t => t != null).ToArray();
        public static Terrain activeTerrain => activeTerrains.FirstOrDefault();

        // Each tile is flat ground at its own height over 1000 x 1000 from its position.
        public float SampleHeight(Vector3 position) => transform.position.y;

        // The tile whose ground a sphere of this radius at p reaches, or null.
        internal static Terrain GroundAt(Vector3 p, float radius, Terrain[] terrains) => terrains.FirstOrDefault(t =>
            p.x >= t.transform.position.x && p.x < t.transform.position.x + 1000 && p.z >= t.transform.position.z && p.z < t.transform.position.z + 1000
            && p.y - radius <= t.transform.position.y);

    }

    public static class Physics
    {
        static HashSet<(SphereCollider, Component)> touching = new HashSet<(SphereCollider, Component)>();

        static SphereCollider[] Spheres() => PlayerLoop.ActiveObjects().Select(g => g.GetComponent<SphereCollider>()).Where(s => s != null).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 d = direction.normalized;
            Terrain[] terrains = Terrain.activeTerrains;
            for (float s = 0; s <= maxDistance; s += 1)
                if (Terrain.GroundAt(origin + d * s, 0, terrains) != null) return true;
            return Spheres().Any(c =>
            {
                float along = Mathf.Clamp(Vector3.Dot(c.transform.position - origin, d), 0, maxDistance);
                return (origin + d * along - c.transform.position).magnitude <= c.radius;
            });
        }

        // One fixed step: forces and gravity into velocity, drag, motion; then the collisions that begin.
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            List<(Rigidbody, Vector3, Quaternion)> poses = new List<(Rigidbody, Vector3, Quaternion)>();
            foreach (Rigidbody rb in PlayerLoop.ActiveObjects().Select(g => g.GetComponent<Rigidbody>()).Where(r => r != null))
            {
                if (!rb.isKinematic)
                {
                    rb.velocity += rb.force / rb.mass * dt + (rb.useGravity ? new Vector3(0, -9.81f * dt, 0) : Vector3.zero);
                    rb.velocity *= Math.Max(0, 1 - rb.drag * dt);
                    // Angular acceleration is torque divided by mass here. Unity divides by the
                    // body's inertia tensor, so the same torque turns bodies at different rates
                    // there.
                    rb.angularVelocity += rb.torque / rb.mass * dt;
                    rb.angularVelocity *= Math.Max(0, 1 - rb.angularDrag * dt);
                    Quaternion turn = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity);
                    poses.Add((rb, rb.transform.position + rb.velocity * dt, turn * rb.transform.rotation));
                }
                rb.force = rb.torque = Vector3.zero;
            }
            foreach ((Rigidbody rb, Vector3 position, Quaternion rotation) in poses)
            {
                rb.transform.position = position;
                rb.transform.rotation = rotation;
            }

            SphereCollider[] spheres = Spheres();
            Rigidbody[] bodies = spheres.Select(s => s.GetComponentInParent<Rigidbody>()).ToArray();
            Vector3[] centres = spheres.Select(s => s.transform.position).ToArray();
            Terrain[] terrains = Terrain.activeTerrains;
            HashSet<(SphereCollider, Component)> now = new HashSet<(SphereCollider, Component)>();
            for (int i = 0; i < spheres.Length; i++)
            {
                SphereCollider a = spheres[i];
                Rigidbody ra = bodies[i];
                Terrain ground = Terrain.GroundAt(centres[i], a.radius, terrains);
                // Each sphere that reaches a tile gets OnCollisionEnter whether or not it has a
                // rigidbody, and the terrain's object is told nothing. In Unity, a collider with
                // no non-kinematic body gets no event against static terrain, and both sides are
                // told.
                if (ground != null) Touch(now, a, ground);
                for (int j = i + 1; j < spheres.Length; j++)
                {
                    SphereCollider b = spheres[j];
                    Rigidbody rbB = bodies[j];
                    if (ra == rbB || !((ra != null && !ra.isKinematic) || (rbB != null && !rbB.isKinematic))) continue;
                    if ((centres[i] - centres[j]).magnitude < a.radius + b.radius) Touch(now, a, b);
                }
            }
            touching = now;
        }

        static void Touch(HashSet<(SphereCollider, Component)> now, SphereCollider a, Component b)
        {
            now.Add((a, b));
            if (touching.Contains((a, b))) return;
            Notify(a, b.gameObject);
            if (b is SphereCollider) Notify(b, a.gameObject);
        }

        static void Notify(Component target, GameObject other)
        {
            if (target.dead || !target.gameObject.activeInHierarchy) return;
            Collision collision = new Collision { gameObject = other };
            // Disabled scripts are skipped here, whereas Unity sends collision events to disabled
            // MonoBehaviours as well.
            foreach (MonoBehaviour b in target.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToArray())
                PlayerLoop.Send(b, "OnCollisionEnter", collision);
        }
    }
}
