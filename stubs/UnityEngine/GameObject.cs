// Stand-in for Unity's GameObject, Component and Behaviour (activation, components, tags, scenes).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class GameObject : Object
{
    internal readonly List<Component> _Components = new();
    internal bool _ActiveSelf = true;
    internal bool _Live;
    internal SceneManager._SceneData _Scene;
    Transform _Transform;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, true)
    {
    }

    public GameObject(string name, params Type[] components) : this(name, true)
    {
        foreach (Type t in components)
        {
            AddComponent(t);
        }
    }

    // register false: an unregistered object (a prefab asset or a copy still being built).
    internal GameObject(string name, bool register)
    {
        this.name = name;
        _Transform = new Transform();
        _Transform._GameObject = this;
        _Components.Add(_Transform);
        if (register)
        {
            _Register();
        }
    }

    internal override bool _IsDead => _Destroyed;
    public Transform transform => _Transform;
    /// <summary>
    /// Any string is accepted as a tag here, whereas Unity throws when a tag is not defined in the
    /// project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    /// <summary>
    /// Any int is stored here, whereas Unity rejects a layer outside 0 to 31 and logs an error.
    /// </summary>
    public int layer { get; set; }
    public bool activeSelf => _ActiveSelf;
    public bool activeInHierarchy => _Live && _ActiveSelf && (_Transform._Parent == null || _Transform._Parent.gameObject.activeInHierarchy);
    public Scene scene => new Scene(_Transform.root.gameObject._Scene);

    internal void _Register()
    {
        _Scene = SceneManager._TargetScene();
        List<GameObject> list = _Subtree();
        foreach (GameObject g in list)
        {
            g._Live = true;
            Host._Objects.Add(g);
        }
        _Transition(list, list.ConvertAll(g => false));
    }

    internal List<GameObject> _Subtree()
    {
        var list = new List<GameObject> { this };
        for (int i = 0; i < list.Count; i++)
        {
            foreach (Transform c in list[i]._Transform._Children)
            {
                list.Add(c.gameObject);
            }
        }
        return list;
    }

    // Calls the activation callbacks of every object whose activeInHierarchy changed.
    internal static void _Transition(List<GameObject> list, List<bool> was)
    {
        for (int i = 0; i < list.Count; i++)
        {
            GameObject g = list[i];
            if (g._Destroyed || g.activeInHierarchy == was[i])
            {
                continue;
            }
            foreach (Component c in g._Components.ToArray())
            {
                if (g.activeInHierarchy != was[i])
                {
                    if (was[i])
                    {
                        c._Deactivate();
                    }
                    else
                    {
                        c._Activate();
                    }
                }
            }
        }
    }

    public void SetActive(bool value)
    {
        if (_ActiveSelf == value)
        {
            return;
        }
        List<GameObject> list = _Subtree();
        List<bool> was = list.ConvertAll(g => g.activeInHierarchy);
        _ActiveSelf = value;
        _Transition(list, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (GetComponent(r.Required) == null)
            {
                AddComponent(r.Required);
            }
        }
        var c = (Component)Activator.CreateInstance(type, true);
        c._GameObject = this;
        _Components.Add(c);
        if (activeInHierarchy)
        {
            c._Activate();
        }
        return c;
    }

    public T GetComponent<T>() => GetComponent(typeof(T)) is T t ? t : default;

    public Component GetComponent(Type type)
    {
        foreach (Component c in _Components)
        {
            if (type.IsInstanceOfType(c) && !c._Destroyed)
            {
                return c;
            }
        }
        return null;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        T[] all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default;
    }

    // Depth first, this object included; inactive objects only when asked for.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var result = new List<T>();
        if (includeInactive || _ActiveSelf)
        {
            foreach (Component c in _Components)
            {
                if (c is T t && !c._Destroyed)
                {
                    result.Add(t);
                }
            }
            foreach (Transform child in _Transform._Children)
            {
                result.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
        }
        return result.ToArray();
    }

    // Calls the method on every MonoBehaviour of an active object (private ones too).
    public void SendMessage(string methodName, object value = null)
    {
        if (!activeInHierarchy)
        {
            return;
        }
        foreach (Component c in _Components.ToArray())
        {
            if (c is MonoBehaviour mb && !mb._IsDead)
            {
                mb._Call(methodName, value);
            }
        }
    }

    // Active objects only; a path "a/b" starts at an object named a.
    public static GameObject Find(string name)
    {
        string[] parts = name.TrimStart('/').Split('/', 2);
        foreach (GameObject g in Host._Objects)
        {
            if (g.name == parts[0] && g.activeInHierarchy)
            {
                if (parts.Length == 1)
                {
                    return g;
                }
                Transform t = g._Transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
        }
        return null;
    }
}

public class Component : Object
{
    internal GameObject _GameObject;

    internal override bool _IsDead => _Destroyed || _GameObject == null || _GameObject._Destroyed;
    public GameObject gameObject => _GameObject;
    public Transform transform => _GameObject.transform;

    public override string name
    {
        get => _GameObject.name;
        set => _GameObject.name = value;
    }

    public string tag
    {
        get => _GameObject.tag;
        set => _GameObject.tag = value;
    }

    public T GetComponent<T>() => _GameObject.GetComponent<T>();
    public Component GetComponent(Type type) => _GameObject.GetComponent(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => _GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _GameObject.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName, object value = null) => _GameObject.SendMessage(methodName, value);

    // The object became active in the hierarchy (built-in parts start playing here).
    internal virtual void _Activate()
    {
    }

    internal virtual void _Deactivate()
    {
    }

    internal virtual void _OnDestroy()
    {
    }

    internal virtual void _CopyFrom(Component src, Dictionary<Object, Object> map)
    {
        _CopyFields(this, src, typeof(Object), map);
    }
}

public class Behaviour : Component
{
    [SerializeField] bool _Enabled = true;

    public bool enabled
    {
        get => _Enabled;
        set
        {
            if (_Enabled == value)
            {
                return;
            }
            _Enabled = value;
            if (_GameObject != null && _GameObject.activeInHierarchy)
            {
                _EnabledChanged();
            }
        }
    }

    internal virtual void _EnabledChanged()
    {
        if (_Enabled)
        {
            _Activate();
        }
        else
        {
            _Deactivate();
        }
    }
}
