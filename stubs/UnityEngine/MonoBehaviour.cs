// Stand-in for Unity's MonoBehaviour: messages found by name through reflection, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    static readonly Dictionary<(Type, string), MethodInfo> _Methods = new();
    internal bool _Awoken;
    internal bool _Started;
    bool _EnableCalled;

    // As Unity: any visibility, the most derived declaration first, at most one parameter
    // (a parameterless overload preferred).
    static MethodInfo _Find(Type type, string name)
    {
        if (_Methods.TryGetValue((type, name), out MethodInfo found))
        {
            return found;
        }
        for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                int n = m.Name == name && !m.IsGenericMethodDefinition ? m.GetParameters().Length : 2;
                if (n <= 1 && (found == null || n == 0))
                {
                    found = m;
                }
            }
        }
        _Methods[(type, name)] = found;
        return found;
    }

    // Calls the named method, with the value when it takes one of that type (else null / default).
    // Exceptions reach the caller as thrown.
    internal bool _Call(string name, object value = null)
    {
        MethodInfo m = _Find(GetType(), name);
        if (m == null)
        {
            return false;
        }
        ParameterInfo[] ps = m.GetParameters();
        object[] args = ps.Length == 0 ? null : new[] { ps[0].ParameterType.IsInstanceOfType(value) ? value : null };
        object result = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        if (result is IEnumerator routine && _GameObject.activeInHierarchy)
        {
            StartCoroutine(routine);
        }
        return true;
    }

    internal override void _Activate()
    {
        if (!_Awoken)
        {
            _Awoken = true;
            _Call("Awake");
        }
        if (enabled && !_EnableCalled && !_IsDead && _GameObject.activeInHierarchy)
        {
            _EnableCalled = true;
            _Call("OnEnable");
        }
    }

    void _Disable()
    {
        if (_EnableCalled)
        {
            _EnableCalled = false;
            _Call("OnDisable");
        }
    }

    // The object went inactive: OnDisable, and its coroutines end.
    internal override void _Deactivate()
    {
        _Disable();
        Host._StopCoroutines(this);
    }

    internal override void _EnabledChanged()
    {
        if (enabled)
        {
            _Activate();
        }
        else
        {
            _Disable();
        }
    }

    internal override void _OnDestroy()
    {
        _Disable();
        Host._StopCoroutines(this);
        if (_Awoken)
        {
            _Call("OnDestroy");
        }
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!_GameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var co = new Coroutine(this, routine);
        Host._Coroutines.Add(co);
        co._Step();
        return co;
    }
}

public class YieldInstruction
{
}

public class WaitForSeconds : YieldInstruction
{
    internal readonly float _Seconds;

    public WaitForSeconds(float seconds)
    {
        _Seconds = seconds;
    }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour _Owner;
    readonly Stack<IEnumerator> _Stack = new();
    object _Wait;
    int _Frame;
    double _Time;
    internal bool _Done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        _Owner = owner;
        _Stack.Push(routine);
    }

    // null or a number: the next frame; WaitForSeconds: scaled time; a Coroutine, a nested
    // IEnumerator or an AsyncOperation: until it is done.
    internal bool _Ready => _Wait switch
    {
        WaitForSeconds w => Host._Time - _Time >= w._Seconds - 1e-5,
        Coroutine c => c._Done,
        AsyncOperation op => op.isDone,
        _ => Time.frameCount > _Frame,
    };

    internal void _Step()
    {
        while (!_Done)
        {
            IEnumerator top = _Stack.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch
            {
                _Done = true;
                throw;
            }
            if (!more)
            {
                _Stack.Pop();
                _Done = _Stack.Count == 0;
                continue;
            }
            if (top.Current is IEnumerator nested)
            {
                _Stack.Push(nested);
                continue;
            }
            _Wait = top.Current;
            _Frame = Time.frameCount;
            _Time = Host._Time;
            return;
        }
        // Those that wait for this one go on at once, as in Unity.
        foreach (Coroutine co in Host._Coroutines.ToArray())
        {
            if (co._Wait == this && !co._Done)
            {
                co._Step();
            }
        }
    }
}

public class AsyncOperation : YieldInstruction
{
    readonly Action _Finish;
    int _Frames;

    internal AsyncOperation(Action finish)
    {
        _Finish = finish;
    }

    public float progress { get; private set; }
    public bool isDone { get; private set; }
    public bool allowSceneActivation { get; set; } = true;

    // Called at each frame's end: progress 0.5, then 0.9, then the scene loads once activation is allowed.
    internal bool _Tick()
    {
        _Frames++;
        progress = _Frames == 1 ? 0.5f : 0.9f;
        if (_Frames >= 2 && allowSceneActivation)
        {
            _Finish();
            progress = 1;
            isDone = true;
        }
        return isDone;
    }
}
