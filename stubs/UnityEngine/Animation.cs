// Stand-in for Unity's legacy Animation: clip time, wrap modes and clip events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine;

public enum WrapMode
{
    Once,
    Loop,
}

public class AnimationEvent
{
    public float time;
    public string functionName;
}

public class AnimationClip : Object
{
    readonly List<AnimationEvent> _Events = new();

    public float length { get; set; }
    public WrapMode wrapMode { get; set; }
    public AnimationEvent[] events => _Events.ToArray();

    public void AddEvent(AnimationEvent e)
    {
        _Events.Add(e);
        _Events.Sort((a, b) => a.time.CompareTo(b.time));
    }
}

public class AnimationState
{
    internal float _Time;
    internal bool _Playing;
    internal bool _Ended;

    internal AnimationState(AnimationClip clip, string name)
    {
        this.clip = clip;
        this.name = name;
        wrapMode = clip.wrapMode;
    }

    public AnimationClip clip { get; }
    public string name { get; }
    public float speed { get; set; } = 1;
    public WrapMode wrapMode { get; set; }
    public float length => clip.length;

    public float time
    {
        get => _Time;
        set
        {
            _Time = value;
            _Ended = false;
        }
    }
}

public class Animation : Behaviour
{
    List<AnimationState> _States = new();

    [field: SerializeField] public AnimationClip clip { get; set; }
    [field: SerializeField] public bool playAutomatically { get; set; } = true;

    // A name the object does not hold gets a blank clip of length 0.
    public AnimationState this[string name] => _Get(name) ?? _AddState(new AnimationClip { name = name }, name);

    public bool isPlaying => _States.Exists(s => s._Playing);

    public bool IsPlaying(string name) => _Get(name)?._Playing == true;

    AnimationState _Get(string name) => _States.Find(s => s.name == name);

    AnimationState _AddState(AnimationClip c, string name)
    {
        _States.RemoveAll(s => s.name == name);
        var state = new AnimationState(c, name);
        _States.Add(state);
        return state;
    }

    // Sets the default clip too when there is none yet.
    public void AddClip(AnimationClip clip, string newName)
    {
        _AddState(clip, newName);
        this.clip ??= clip;
    }

    public bool Play() => clip != null && Play(clip.name);

    // A clip that is playing goes on; one that ended starts again from 0.
    public bool Play(string animation)
    {
        AnimationState s = _Start(animation);
        if (s._Ended)
        {
            s.time = 0;
        }
        return true;
    }

    // Starts the clip where its time stands (the fade itself is not modelled).
    public void CrossFade(string animation, float fadeLength = 0.3f) => _Start(animation);

    AnimationState _Start(string name)
    {
        AnimationState s = this[name];
        foreach (AnimationState o in _States)
        {
            if (o != s && o._Playing)
            {
                o._Playing = false;
                o.time = 0;
            }
        }
        s._Playing = true;
        return s;
    }

    public void Stop()
    {
        foreach (AnimationState s in _States)
        {
            s._Playing = false;
            s.time = 0;
        }
    }

    public void Sample()
    {
    }

    internal override void _Activate()
    {
        if (enabled && playAutomatically && clip != null)
        {
            this[clip.name].time = 0;
            Play(clip.name);
        }
    }

    // "name:length[:WrapMode][:function@time...]" separated by ';'. A function "+path" or "-path"
    // shows or hides that object at its time, as a clip's active curve does (see _Fire).
    internal void _ParseClips(string spec)
    {
        foreach (string part in spec.Split(';'))
        {
            string[] f = part.Split(':');
            var c = new AnimationClip { name = f[0], length = float.Parse(f[1], CultureInfo.InvariantCulture) };
            for (int i = 2; i < f.Length; i++)
            {
                int at = f[i].IndexOf('@');
                if (at < 0)
                {
                    c.wrapMode = Enum.Parse<WrapMode>(f[i], true);
                }
                else
                {
                    c.AddEvent(new AnimationEvent { functionName = f[i].Substring(0, at), time = float.Parse(f[i].Substring(at + 1), CultureInfo.InvariantCulture) });
                }
            }
            AddClip(c, c.name);
        }
    }

    // Advances the playing clips; the events whose time was passed are added to fired.
    internal void _Advance(float dt, List<AnimationEvent> fired)
    {
        foreach (AnimationState s in _States)
        {
            if (!s._Playing)
            {
                continue;
            }
            float from = s._Time;
            float to = from + dt * s.speed;
            float len = s.length;
            bool loop = s.wrapMode == WrapMode.Loop;
            if (loop && len > 0 && to >= len)
            {
                _Collect(s, from, len, fired);
                to -= len * Mathf.Floor(to / len);
                _Collect(s, -1, to, fired);
            }
            else
            {
                if (!loop && to >= len)
                {
                    to = len;
                    s._Playing = false;
                    s._Ended = true;
                }
                _Collect(s, from == 0 && to > 0 ? -1 : from, to, fired);
            }
            s._Time = loop && len <= 0 ? 0 : to;
        }
    }

    // Sends the event's message, or shows ('+') / hides ('-') the object at its path from the
    // clip's object, where each leading "../" climbs to the parent.
    internal static void _Fire(GameObject g, AnimationEvent e)
    {
        char sign = e.functionName[0];
        if (sign != '+' && sign != '-')
        {
            g.SendMessage(e.functionName, e);
            return;
        }
        Transform t = g.transform;
        string path = e.functionName.Substring(1);
        for (; path.StartsWith("../"); path = path.Substring(3))
        {
            t = t.parent;
        }
        t.Find(path).gameObject.SetActive(sign == '+');
    }

    static void _Collect(AnimationState s, float from, float to, List<AnimationEvent> fired)
    {
        foreach (AnimationEvent e in s.clip.events)
        {
            if (e.time > from && e.time <= to)
            {
                fired.Add(e);
            }
        }
    }

    internal override void _CopyFrom(Component src, Dictionary<Object, Object> map)
    {
        base._CopyFrom(src, map);
        _States = new();
        foreach (AnimationState s in ((Animation)src)._States)
        {
            AnimationState copy = _AddState(s.clip, s.name);
            copy.speed = s.speed;
            copy.wrapMode = s.wrapMode;
        }
    }
}
