// Stand-in for the Unity player loop: the host's part that runs frames (the input half is in stubs/NGUI/HostInput.cs).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static partial class Host
{
    internal static readonly List<GameObject> _Objects = new();
    internal static readonly List<Object> _DestroyQueue = new();
    internal static readonly List<Coroutine> _Coroutines = new();
    internal static readonly List<Action> _PendingLoads = new();
    internal static readonly List<AsyncOperation> _Operations = new();
    internal static double _Time;
    internal static double _RealTime;
    internal static bool _InFrame;

    static partial void _ResetInput();

    // Destroys everything (OnDestroy runs, its exceptions are dropped) and clears scenes, time,
    // random seed (0), caches, the OpenURL record and the input state.
    public static void Reset()
    {
        _InFrame = false;
        foreach (GameObject g in _Objects.ToArray())
        {
            try
            {
                if (g.transform._Parent == null)
                {
                    _DestroyNow(g);
                }
            }
            catch (Exception)
            {
            }
        }
        foreach (GameObject g in _Objects)
        {
            g._Destroyed = true;
            g._Live = false;
        }
        _Objects.Clear();
        _DestroyQueue.Clear();
        _Coroutines.Clear();
        _PendingLoads.Clear();
        _Operations.Clear();
        _Time = 0;
        _RealTime = 0;
        Time.deltaTime = 0;
        Time.frameCount = 0;
        Time.timeScale = 1;
        Random.InitState(0);
        Application.LastOpenedURL = null;
        RenderSettings._Reset();
        Resources._Reset();
        Physics._Reset();
        SceneManager._Reset();
        _ResetInput();
    }

    // One frame: Start, FixedUpdate, physics and triggers, Start, Update, coroutines, animations and
    // their events, LateUpdate, destroys, then scene loads.
    public static void Frame(float dt = 1f / 60f)
    {
        _InFrame = true;
        try
        {
            Time.frameCount++;
            // dt is not capped here, whereas Unity limits deltaTime to Time.maximumDeltaTime,
            // which is a third of a second by default.
            Time.deltaTime = dt * Time.timeScale;
            _Time += Time.deltaTime;
            _RealTime += dt;
            Advertisements.Advertisement._Deliver();
            _Starts();
            // FixedUpdate runs exactly once per frame here, whatever dt is, whereas Unity runs it
            // zero or more times a frame to keep pace with its fixed time step.
            _Each("FixedUpdate");
            Physics._Step();
            _Starts();
            _Each("Update");
            foreach (Coroutine co in _Coroutines.ToArray())
            {
                if (co._Owner._IsDead || !co._Owner.gameObject.activeInHierarchy)
                {
                    co._Done = true;
                }
                else if (!co._Done && co._Ready)
                {
                    co._Step();
                }
            }
            _Coroutines.RemoveAll(c => c._Done);
            _Animate();
            _Each("LateUpdate");
            _FlushDestroys();
            foreach (AsyncOperation op in _Operations.ToArray())
            {
                if (op._Tick())
                {
                    _Operations.Remove(op);
                }
            }
            while (_PendingLoads.Count > 0)
            {
                Action load = _PendingLoads[0];
                _PendingLoads.RemoveAt(0);
                load();
            }
            _FlushDestroys();
        }
        finally
        {
            _InFrame = false;
        }
    }

    // The host lays out a scene's objects from text in the placeholder format; the copy keeps the root's name.
    public static GameObject Build(string layout)
    {
        GameObject template = Resources._Prefab(layout, "layout");
        GameObject go = Object.Instantiate(template);
        go.name = template.name;
        return go;
    }

    // Frames of 1/60 s of unscaled time.
    public static void Run(float seconds)
    {
        for (int i = (int)Math.Ceiling(seconds * 60 - 1e-3); i > 0; i--)
        {
            Frame();
        }
    }

    public static bool RunUntil(Func<bool> cond, float maxSeconds)
    {
        double end = _RealTime + maxSeconds - 1e-6;
        while (!cond())
        {
            if (_RealTime >= end)
            {
                return false;
            }
            Frame();
        }
        return true;
    }

    static IEnumerable<MonoBehaviour> _Behaviours()
    {
        foreach (GameObject g in _Objects.ToArray())
        {
            foreach (Component c in g._Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb._Awoken && mb.enabled && !mb._IsDead && g.activeInHierarchy)
                {
                    yield return mb;
                }
            }
        }
    }

    static void _Starts()
    {
        foreach (MonoBehaviour mb in _Behaviours())
        {
            if (!mb._Started)
            {
                mb._Started = true;
                mb._Call("Start");
            }
        }
    }

    static void _Each(string message)
    {
        foreach (MonoBehaviour mb in _Behaviours())
        {
            if (mb._Started)
            {
                mb._Call(message);
            }
        }
    }

    static void _Animate()
    {
        var fired = new List<(GameObject, AnimationEvent)>();
        var events = new List<AnimationEvent>();
        foreach (GameObject g in _Objects.ToArray())
        {
            foreach (Component c in g._Components)
            {
                if (c is Animation a && a.enabled && g.activeInHierarchy)
                {
                    events.Clear();
                    a._Advance(Time.deltaTime, events);
                    events.ForEach(e => fired.Add((g, e)));
                }
            }
        }
        foreach ((GameObject g, AnimationEvent e) in fired)
        {
            if (g != null)
            {
                Animation._Fire(g, e);
            }
        }
    }

    static void _FlushDestroys()
    {
        while (_DestroyQueue.Count > 0)
        {
            Object o = _DestroyQueue[0];
            _DestroyQueue.RemoveAt(0);
            _DestroyNow(o);
        }
    }

    internal static void _StopCoroutines(MonoBehaviour owner)
    {
        foreach (Coroutine co in _Coroutines)
        {
            if (ReferenceEquals(co._Owner, owner))
            {
                co._Done = true;
            }
        }
    }

    // OnDisable / OnDestroy first, then the objects count as destroyed (fake null).
    internal static void _DestroyNow(Object o)
    {
        if (o._Destroyed)
        {
            return;
        }
        if (o is GameObject go)
        {
            List<GameObject> list = go._Subtree();
            foreach (GameObject g in list)
            {
                foreach (Component c in g._Components.ToArray())
                {
                    if (g._Live && !c._Destroyed)
                    {
                        c._OnDestroy();
                    }
                }
            }
            foreach (GameObject g in list)
            {
                g._Destroyed = true;
                g._Live = false;
                g._Components.ForEach(c => c._Destroyed = true);
                _Objects.Remove(g);
            }
            go.transform._Parent?._Children.Remove(go.transform);
            go.transform._Parent = null;
        }
        else if (o is Component comp)
        {
            if (comp is Transform)
            {
                // Destroying a Transform is silently ignored here, whereas Unity logs an error
                // saying the GameObject should be destroyed instead.
                return;
            }
            if (comp.gameObject._Live)
            {
                comp._OnDestroy();
            }
            comp._Destroyed = true;
            comp.gameObject._Components.Remove(comp);
        }
        else
        {
            o._Destroyed = true;
        }
    }
}
