// Stand-in for NGUI's EventDelegate: a callback, or a method found by name with its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    public class Parameter
    {
        public object obj;
    }

    public Parameter[] parameters = new Parameter[0];

    private const BindingFlags _Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private readonly Callback _Callback;
    private readonly MonoBehaviour _Target;
    private readonly MethodInfo _Method;

    public EventDelegate(Callback call)
    {
        _Callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        _Target = target;
        for (Type t = target.GetType(); t != null && _Method == null; t = t.BaseType)
        {
            _Method = t.GetMethod(methodName, _Flags);
        }
        if (_Method == null)
        {
            // This stub throws when no method of that name is found. NGUI's EventDelegate only
            // stores the target and method name at construction and does not throw there.
            throw new MissingMethodException(target.GetType().Name, methodName);
        }
        parameters = new Parameter[_Method.GetParameters().Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            parameters[i] = new Parameter();
        }
    }

    public void Execute()
    {
        if (_Callback != null)
        {
            _Callback();
            return;
        }
        if (_Target == null)
        {
            return;
        }
        var args = new object[parameters.Length];
        for (int i = 0; i < args.Length; i++)
        {
            args[i] = parameters[i].obj;
        }
        _Method.Invoke(_Target, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (var del in list.ToArray())
        {
            del.Execute();
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        var del = new EventDelegate(callback);
        Set(list, del);
        return del;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        list.Add(del);
    }
}
