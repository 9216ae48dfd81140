// Stand-in for Unity's physics: colliders as vertical capsules, a character controller on the plane
// y = 0, rigidbodies that take forces, overlap queries and the trigger/collision messages.
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Only Force and Impulse exist here; Unity's ForceMode also has Acceleration and VelocityChange.
/// </summary>
public enum ForceMode
{
    Force,
    Impulse,
}

public struct ContactPoint
{
    public Vector3 point { get; internal set; }
}

public class Collision
{
    public Collider collider { get; internal set; }
    public GameObject gameObject => collider.gameObject;
    public ContactPoint[] contacts { get; internal set; }
}

public class Collider : Component
{
    [field: SerializeField] public bool enabled { get; set; } = true;
    [field: SerializeField] public bool isTrigger { get; set; }

    // The world centre c, half the vertical segment h, the radius r.
    internal virtual void _Shape(out Vector3 c, out float h, out float r)
    {
        c = transform.position;
        h = 0;
        r = 0.5f * _Scale(true);
    }

    internal float _Scale(bool horizontal)
    {
        Vector3 s = transform.lossyScale;
        return horizontal ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Abs(s.y);
    }

    internal bool _Touches(Vector3 c, float h, float r)
    {
        _Shape(out Vector3 c2, out float h2, out float r2);
        float gap = Mathf.Max(0, Mathf.Abs(c.y - c2.y) - h - h2);
        return (c.x - c2.x) * (c.x - c2.x) + (c.z - c2.z) * (c.z - c2.z) + gap * gap <= (r + r2) * (r + r2);
    }

    // A rigidbody or character controller on the object or above it.
    internal bool _HasBody()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null)
            {
                return true;
            }
        }
        return false;
    }
}

public class SphereCollider : Collider
{
    [field: SerializeField] public float radius { get; set; } = 0.5f;
    [field: SerializeField] public Vector3 center { get; set; }

    internal override void _Shape(out Vector3 c, out float h, out float r)
    {
        c = transform.TransformPoint(center);
        h = 0;
        r = radius * Mathf.Max(_Scale(true), _Scale(false));
    }
}

public class BoxCollider : Collider
{
    [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    [field: SerializeField] public Vector3 center { get; set; }

    internal override void _Shape(out Vector3 c, out float h, out float r)
    {
        c = transform.TransformPoint(center);
        // A box counts as a vertical capsule whose radius is half its larger horizontal side. For
        // example, size (1, 3, 1) at unit scale gives r = 0.5 and h = 1.5 - 0.5 = 1, so a box's
        // corners never touch anything.
        r = Mathf.Max(size.x, size.z) * _Scale(true) / 2;
        h = Mathf.Max(0, size.y * _Scale(false) / 2 - r);
    }
}

public class CharacterController : Collider
{
    [field: SerializeField] public float height { get; set; } = 2;
    [field: SerializeField] public float radius { get; set; } = 0.5f;
    [field: SerializeField] public Vector3 center { get; set; }
    public bool isGrounded { get; private set; }

    internal override void _Shape(out Vector3 c, out float h, out float r)
    {
        c = transform.TransformPoint(center);
        r = radius * _Scale(true);
        h = Mathf.Max(0, height * _Scale(false) / 2 - r);
    }

    // The ground is the plane y = 0 under the transform position: a move from y >= 0 stops there
    // (isGrounded); an object already below 0 has fallen off the map and falls freely.
    public void Move(Vector3 motion)
    {
        // Unity's Move returns CollisionFlags and is blocked by other colliders. Here it returns
        // nothing, and only the y = 0 plane stops the motion.
        if (enabled)
        {
            Vector3 p = transform.position + motion;
            isGrounded = transform.position.y >= 0 && p.y <= 0;
            p.y = isGrounded ? 0 : p.y;
            transform.position = p;
        }
    }
}

// Forces change the velocity; nothing moves the body by it.
public class Rigidbody : Component
{
    [field: SerializeField] public bool isKinematic { get; set; }
    [field: SerializeField] public bool useGravity { get; set; } = true;
    [field: SerializeField] public float mass { get; set; } = 1;
    public Vector3 velocity { get; set; }
    public float maxAngularVelocity { get; set; } = 7;

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        if (!isKinematic)
        {
            // The velocity changes at once, inside the call. Unity applies a Force-mode force
            // during the next physics step.
            velocity += force * (mode == ForceMode.Force ? Time.fixedDeltaTime : 1) / mass;
        }
    }

    public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

    // As Unity: linear fall-off to the radius; the upwards modifier lowers the centre.
    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
    {
        Vector3 d = transform.position - explosionPosition + Vector3.up * upwardsModifier;
        float dist = d.magnitude;
        if (explosionRadius <= 0 || dist <= explosionRadius)
        {
            AddForce((dist > 0 ? d / dist : Vector3.up) * explosionForce * (explosionRadius > 0 ? 1 - dist / explosionRadius : 1), mode);
        }
    }

    /// <summary>
    /// The transform jumps at once. Unity moves the body during the next physics update.
    /// </summary>
    public void MovePosition(Vector3 position) => transform.position = position;
}

public static class Physics
{
    static HashSet<(int, int)> _Triggers = new();
    static HashSet<(int, int)> _Contacts = new();

    internal static void _Reset()
    {
        _Triggers.Clear();
        _Contacts.Clear();
    }

    static List<Collider> _Colliders(int layerMask)
    {
        var list = new List<Collider>();
        foreach (GameObject g in Host._Objects)
        {
            if (g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            {
                list.AddRange(g._Components.FindAll(c => c is Collider col && col.enabled).ConvertAll(c => (Collider)c));
            }
        }
        return list;
    }

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
    {
        return _Colliders(layerMask).FindAll(c => c._Touches(position, 0, radius)).ToArray();
    }

    // Each overlapping pair: OnTriggerEnter on the first step, OnTriggerStay on the later ones (a trigger
    // and a body on either side), OnCollisionEnter once (no trigger, a non-kinematic rigidbody); both
    // objects get the message.
    internal static void _Step()
    {
        List<Collider> cols = _Colliders(-1);
        HashSet<(int, int)> triggers = new(), contacts = new();
        var sends = new List<(Collider, Collider, string)>();
        for (int i = 0; i < cols.Count; i++)
        {
            cols[i]._Shape(out Vector3 c, out float h, out float r);
            for (int j = i + 1; j < cols.Count; j++)
            {
                Collider a = cols[i], b = cols[j];
                var key = (a.GetInstanceID(), b.GetInstanceID());
                if (a.gameObject == b.gameObject || !b._Touches(c, h, r))
                {
                    continue;
                }
                if ((a.isTrigger || b.isTrigger) && (a._HasBody() || b._HasBody()))
                {
                    triggers.Add(key);
                    sends.Add((a, b, _Triggers.Contains(key) ? "OnTriggerStay" : "OnTriggerEnter"));
                }
                else if (!a.isTrigger && !b.isTrigger && (_Dynamic(a) || _Dynamic(b)) && contacts.Add(key) && !_Contacts.Contains(key))
                {
                    sends.Add((a, b, "OnCollisionEnter"));
                }
            }
        }
        (_Triggers, _Contacts) = (triggers, contacts);
        foreach ((Collider a, Collider b, string msg) in sends)
        {
            _Send(a, b, msg);
            _Send(b, a, msg);
        }
    }

    static bool _Dynamic(Collider c) => c.GetComponent<Rigidbody>() is Rigidbody rb && !rb.isKinematic;

    static void _Send(Collider to, Collider other, string msg)
    {
        if (to != null && other != null)
        {
            // The contact point is always halfway between the two transform positions, not a point
            // on the touching surfaces as in Unity.
            var contact = new ContactPoint { point = (to.transform.position + other.transform.position) / 2 };
            to.gameObject.SendMessage(msg, msg == "OnCollisionEnter" ? new Collision { collider = other, contacts = new[] { contact } } : other);
        }
    }
}
