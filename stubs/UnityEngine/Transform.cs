// Stand-in for Unity's Transform: the parent/child hierarchy and local/world position, rotation, scale.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform _Parent;
    internal readonly List<Transform> _Children = new();

    internal Transform()
    {
    }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => _Parent == null ? localPosition : _Parent.TransformPoint(localPosition);
        set => localPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _Parent == null ? localRotation : _Parent.rotation * localRotation;
        set => localRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value;
    }

    /// <summary>
    /// These are read-only here. In Unity, eulerAngles and forward can also be set.
    /// </summary>
    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 lossyScale => _Parent == null ? localScale : Vector3.Scale(_Parent.lossyScale, localScale);
    public Vector3 forward => rotation * Vector3.forward;
    public int childCount => _Children.Count;
    public Transform root => _Parent == null ? this : _Parent.root;

    public Transform parent
    {
        get => _Parent;
        set => SetParent(value);
    }

    public Transform GetChild(int index) => _Children[index];

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
        return _Parent == null ? v : _Parent.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (_Parent != null)
        {
            p = _Parent.InverseTransformPoint(p);
        }
        return _Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
    }

    static Vector3 _Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        for (Transform t = p; t != null; t = t._Parent)
        {
            if (t == this)
            {
                return;
            }
        }
        Vector3 pos = position;
        Quaternion rot = rotation;
        Vector3 scale = lossyScale;
        List<GameObject> list = gameObject._Subtree();
        List<bool> was = list.ConvertAll(g => g.activeInHierarchy);
        if (p == null && _Parent != null)
        {
            gameObject._Scene = root.gameObject._Scene;
        }
        _Parent?._Children.Remove(this);
        _Parent = p;
        p?._Children.Add(this);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = p == null ? scale : _Div(scale, p.lossyScale);
        }
        GameObject._Transition(list, was);
    }

    // A path "a/b/c" of child names; inactive children count too.
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (string part in path.Split('/'))
        {
            Transform next = null;
            foreach (Transform c in t._Children)
            {
                if (c.name == part)
                {
                    next = c;
                    break;
                }
            }
            if (next == null)
            {
                return null;
            }
            t = next;
        }
        return t;
    }
}
