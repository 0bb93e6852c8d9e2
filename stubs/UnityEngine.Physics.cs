// Stand-in for the Unity engine's physics: axis-aligned boxes for every collider, raycasts, a character
// controller that moves and stops at solid boxes, and rigidbodies that hold their settings (no simulation).
// Also the Camera, Animator and ParticleSystem components, which draw nothing here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract void Box(out Vector3 center, out Vector3 extents);

        internal static IEnumerable<Collider> Live(bool triggers) => Engine.Live<Collider>().Where(c => c.enabled && c.isTrigger == triggers);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void Box(out Vector3 center, out Vector3 extents)
        {
            // The box stays axis-aligned and keeps its size, whatever the transform's rotation and
            // scale, unlike Unity, where a BoxCollider turns and scales with its transform.
            center = transform.position + this.center;
            extents = size * 0.5f;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
    }

    public struct Ray
    {
        public Vector3 origin;
        private Vector3 _direction;
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

        // The nearest solid collider that the ray enters; one that it starts inside is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // Only non-trigger colliders are tested, whereas Unity's raycasts by default also hit
            // triggers.
            foreach (var c in Collider.Live(false))
            {
                c.Box(out var center, out var extents);
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    float o = ray.origin[i] - center[i], d = ray.direction[i];
                    if (d == 0)
                    {
                        if (MathF.Abs(o) > extents[i]) exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (-extents[i] - o) / d, t2 = (extents[i] - o) / d;
                    if (MathF.Min(t1, t2) > enter) (enter, axis) = (MathF.Min(t1, t2), i);
                    exit = MathF.Min(exit, MathF.Max(t1, t2));
                }
                if (axis < 0 || enter < 0 || enter > exit || enter > maxDistance)
                    continue;
                maxDistance = enter;
                var normal = Vector3.zero;
                normal[axis] = -MathF.Sign(ray.direction[axis]);
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * enter, normal = normal, collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 moveDirection;
    }

    /// <summary>
    /// A box of center ± (0.5, height / 2, 0.5). Move goes sideways, then up or down, each axis stopping at the
    /// face of a solid collider in the way, as the controller's side pass and vertical pass do: a hit's moveDirection
    /// is the direction of the pass that was stopped (the horizontal motion, or straight up or down).
    /// </summary>
    public class CharacterController : Collider
    {
        private const float Epsilon = 1e-4f;
        public Vector3 center;
        public float height = 2f;
        /// <summary>
        /// skinWidth is never read here, whereas Unity keeps the controller that far from the
        /// surfaces it touches.
        /// </summary>
        public float skinWidth;
        public bool detectCollisions = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override void Box(out Vector3 center, out Vector3 extents)
        {
            center = transform.position + this.center;
            extents = new Vector3(0.5f, height / 2, 0.5f);
        }

        public void Move(Vector3 motion)
        {
            var start = transform.position;
            var triggers = Collider.Live(true).Where(Overlaps).ToList();
            var side = new Vector3(motion.x, 0, motion.z).normalized;
            Pass(0, motion.x, side);
            Pass(2, motion.z, side);
            isGrounded = Pass(1, motion.y, new Vector3(0, MathF.Sign(motion.y), 0)) && motion.y < 0;
            velocity = (transform.position - start) / Time.deltaTime;
            // OnTriggerEnter goes only to the trigger's object, while Unity also sends it to the
            // controller's object, and no OnTriggerExit is ever sent.
            foreach (var trigger in Collider.Live(true).Where(Overlaps).Except(triggers).ToList())
                Engine.Send(trigger.gameObject, "OnTriggerEnter", this);
        }

        private bool Pass(int axis, float delta, Vector3 direction)
        {
            if (delta == 0)
                return false;
            Box(out var c, out var e);
            float sign = MathF.Sign(delta), allowed = MathF.Abs(delta);
            var hits = new List<Collider>();
            foreach (var other in Collider.Live(false))
            {
                if (other is CharacterController { detectCollisions: false } || Own(other))
                    continue;
                other.Box(out var oc, out var oe);
                if (!Overlaps(c, e, oc, oe, axis))
                    continue;
                float gap = sign > 0 ? (oc[axis] - oe[axis]) - (c[axis] + e[axis]) : (c[axis] - e[axis]) - (oc[axis] + oe[axis]);
                if (gap < -Epsilon || gap > allowed + Epsilon)
                    continue;
                if (gap < allowed - Epsilon)
                    hits.Clear();
                allowed = MathF.Max(MathF.Min(gap, allowed), 0);
                hits.Add(other);
            }
            var position = transform.position;
            position[axis] += sign * allowed;
            transform.position = position;
            foreach (var hit in hits)
                Engine.Send(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = hit, moveDirection = direction });
            return hits.Count > 0;
        }

        private bool Own(Collider other)
        {
            for (var t = other.transform; t != null; t = t.parent)
                if (t == transform)
                    return true;
            return false;
        }

        private bool Overlaps(Collider other)
        {
            Box(out var c, out var e);
            other.Box(out var oc, out var oe);
            return Overlaps(c, e, oc, oe, -1);
        }

        // Strict overlap on every axis but the one skipped.
        private static bool Overlaps(Vector3 c, Vector3 e, Vector3 oc, Vector3 oe, int skip) =>
            Enumerable.Range(0, 3).All(i => i == skip || MathF.Abs(c[i] - oc[i]) < e[i] + oe[i] - Epsilon);
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _values = new();

        /// <summary>The state that Play asked for last.</summary>
        public string playedState { get; private set; }

        public static int StringToHash(string name) => name.Aggregate(17, (hash, ch) => unchecked(hash * 31 + ch));
        public void SetBool(int id, bool value) => _values[id] = value ? 1 : 0;
        public bool GetBool(int id) => GetFloat(id) != 0;
        public void SetFloat(int id, float value) => _values[id] = value;
        public float GetFloat(int id) => _values.GetValueOrDefault(id);
        public void Play(string stateName) => playedState = stateName;
    }

    public class ParticleSystem : Component
    {
        /// <summary>Stands in for drawing: the particles emitted so far.</summary>
        public int particleCount { get; private set; }
        /// <summary>
        /// Particles here only add up and never expire, unlike Unity, where each one dies at the
        /// end of its lifetime.
        /// </summary>
        public void Emit(int count) => particleCount += count;
    }
}
