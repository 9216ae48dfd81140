// Stand-in for Unity's Object (fake null, Instantiate, deferred Destroy) and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    public Type Required;

    public RequireComponent(Type type)
    {
        Required = type;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ExecuteInEditMode : Attribute
{
}

// Marks a private field that Instantiate copies like a public one.
[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

public class Object
{
    static int _NextId;
    readonly int _Id = ++_NextId;
    internal bool _Destroyed;
    string _Name = string.Empty;

    public virtual string name
    {
        get => _Name;
        set => _Name = value;
    }

    internal virtual bool _IsDead => _Destroyed;

    public int GetInstanceID() => _Id;

    static bool _IsNull(Object o) => ReferenceEquals(o, null) || o._IsDead;

    public static bool operator ==(Object a, Object b)
    {
        bool an = _IsNull(a);
        bool bn = _IsNull(b);
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !_IsNull(o);

    public override bool Equals(object o) => o is Object u ? this == u : o == null && _IsDead;

    public override int GetHashCode() => _Id;

    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static void Destroy(Object obj)
    {
        if (!ReferenceEquals(obj, null))
        {
            Host._DestroyQueue.Add(obj);
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target is Component c ? c.gameObject : target as GameObject;
        if (go != null)
        {
            // The whole root hierarchy of the target is moved here even when a child is passed,
            // whereas Unity applies this only to root objects and warns for a child.
            go.transform.root.gameObject._Scene = SceneManagement.SceneManager._DontDestroy;
        }
    }

    // A GameObject (or a component's GameObject) is copied with its children; other objects are cloned.
    public static T Instantiate<T>(T original) where T : Object
    {
        GameObject go = original as GameObject ?? (original as Component)?.gameObject;
        if (go != null)
        {
            var map = new Dictionary<Object, Object>();
            _CloneTree(go, map);
            return (T)map[original];
        }
        Object copy = original is Material m ? new Material(m) : (Object)original.MemberwiseClone();
        copy.name = original.name + "(Clone)";
        return (T)copy;
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        T copy = Instantiate(original);
        Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
        if (t != null)
        {
            t.position = position;
            t.rotation = rotation;
        }
        return copy;
    }

    // Builds the copy unregistered, copies the fields, then registers it (Awake / OnEnable run then).
    static GameObject _CloneTree(GameObject original, Dictionary<Object, Object> map)
    {
        var pairs = new List<Component>();
        GameObject root = _CloneNode(original, null, map, pairs);
        root.name = original.name + "(Clone)";
        root.transform.position = original.transform.position;
        root.transform.rotation = original.transform.rotation;
        foreach (Component src in pairs)
        {
            ((Component)map[src])._CopyFrom(src, map);
        }
        root._Register();
        return root;
    }

    static GameObject _CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
    {
        var go = new GameObject(src.name, false);
        go.tag = src.tag;
        go.layer = src.layer;
        go._ActiveSelf = src._ActiveSelf;
        map[src] = go;
        Transform t = go.transform;
        map[src.transform] = t;
        t._Parent = parent;
        parent?._Children.Add(t);
        t.localPosition = src.transform.localPosition;
        t.localRotation = src.transform.localRotation;
        t.localScale = src.transform.localScale;
        foreach (Component c in src._Components)
        {
            if (c is Transform)
            {
                continue;
            }
            Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
            copy._GameObject = go;
            go._Components.Add(copy);
            map[c] = copy;
            pairs.Add(c);
        }
        foreach (Transform child in src.transform._Children)
        {
            _CloneNode(child.gameObject, t, map, pairs);
        }
        return go;
    }

    // Unity copies serialized fields: public or [SerializeField], not [NonSerialized], not static.
    internal static void _CopyFields(object dst, object src, Type stop, Dictionary<Object, Object> map)
    {
        for (Type t = src.GetType(); t != null && t != stop; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                {
                    f.SetValue(dst, _MapValue(f.GetValue(src), map));
                }
            }
        }
    }

    static object _MapValue(object v, Dictionary<Object, Object> map)
    {
        if (v is Object o)
        {
            return map.TryGetValue(o, out Object m) ? m : o;
        }
        if (v is Array a)
        {
            var copy = (Array)a.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                copy.SetValue(_MapValue(copy.GetValue(i), map), i);
            }
            return copy;
        }
        if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(v.GetType());
            foreach (object e in list)
            {
                copy.Add(_MapValue(e, map));
            }
            return copy;
        }
        // Any other reference value, such as an instance of a [Serializable] class or a
        // Dictionary, is shared with the source, whereas Unity's instantiation gives
        // [Serializable] class fields their own copies.
        return v;
    }
}
