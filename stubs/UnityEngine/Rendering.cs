// Stand-in for Unity's rendering, particle, camera and audio parts: they hold state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Shader : Object
{
    static readonly Dictionary<string, Shader> _Shaders = new();
    static readonly List<string> _Ids = new();

    public static Shader Find(string name)
    {
        // An unknown name always gives a new Shader here. Unity's Shader.Find returns null when no
        // shader has that name.
        if (!_Shaders.TryGetValue(name, out Shader s))
        {
            _Shaders[name] = s = new Shader { name = name };
        }
        return s;
    }

    public static int PropertyToID(string name)
    {
        int id = _Ids.IndexOf(name);
        if (id < 0)
        {
            _Ids.Add(name);
            id = _Ids.Count - 1;
        }
        return id;
    }

    internal static string _Name(int id) => _Ids[id];
}

public class Material : Object
{
    readonly Dictionary<string, object> _Props = new();

    public Material(Shader shader)
    {
        this.shader = shader;
    }

    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        mainTextureScale = source.mainTextureScale;
        foreach (KeyValuePair<string, object> p in source._Props)
        {
            _Props[p.Key] = p.Value;
        }
    }

    public Shader shader { get; set; }
    public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public Texture mainTexture
    {
        get => _Props.TryGetValue("_MainTex", out object v) ? v as Texture : null;
        set => _Props["_MainTex"] = value;
    }

    /// <summary>
    /// _Color and _MainTex always count as present here, whatever the shader. In Unity the answer
    /// depends on the shader's properties.
    /// </summary>
    public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || _Props.ContainsKey(name);
    public void SetFloat(string name, float value) => _Props[name] = value;
    public void SetFloat(int id, float value) => SetFloat(Shader._Name(id), value);
    public float GetFloat(string name) => _Props.TryGetValue(name, out object v) && v is float f ? f : 0;
    public void SetColor(string name, Color value) => _Props[name] = value;
    public void SetColor(int id, Color value) => SetColor(Shader._Name(id), value);
    public Color GetColor(string name) => _Props.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
}

public class Texture : Object
{
}

public class Texture2D : Texture
{
}

public class Mesh : Object
{
    public Vector3[] vertices { get; set; }
    public Vector2[] uv { get; set; }
    public int[] triangles { get; set; }
}

public class MeshFilter : Component
{
    [field: SerializeField] public Mesh mesh { get; set; }
}

public class Renderer : Component
{
    [field: SerializeField] public bool enabled { get; set; } = true;

    [SerializeField] Material _Material;
    bool _Owned;

    public Material sharedMaterial
    {
        get => _Material;
        set
        {
            _Material = value;
            _Owned = false;
        }
    }

    // As Unity: the first read makes this renderer's own copy of the assigned material.
    public Material material
    {
        get
        {
            if (!_Owned)
            {
                Material src = _Material ?? new Material(Shader.Find("Standard")) { name = "Default-Material" };
                _Material = new Material(src) { name = src.name + " (Instance)" };
                _Owned = true;
            }
            return _Material;
        }
        set => sharedMaterial = value;
    }
}

public class MeshRenderer : Renderer
{
}

public class SkinnedMeshRenderer : Renderer
{
}

public class ParticleSystemRenderer : Renderer
{
}

public class LineRenderer : Renderer
{
    [SerializeField] Vector3[] _Positions = new Vector3[0];

    public int positionCount
    {
        get => _Positions.Length;
        set => Array.Resize(ref _Positions, Math.Max(0, value));
    }

    public void SetVertexCount(int count) => positionCount = count;
    public void SetPosition(int index, Vector3 position) => _Positions[index] = position;
    public Vector3 GetPosition(int index) => _Positions[index];
}

// Plays when its object becomes active (Unity's play on awake).
public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;

    internal override void _Activate() => Play();
    internal override void _Deactivate() => Stop();
}

public class Camera : Behaviour
{
    [field: SerializeField] public float depth { get; set; }
    [field: SerializeField] public int cullingMask { get; set; } = -1;
    [field: SerializeField] public Color backgroundColor { get; set; }

    // The enabled camera of an active object tagged "MainCamera".
    public static Camera main
    {
        get
        {
            foreach (GameObject g in Host._Objects)
            {
                Camera c = g.tag == "MainCamera" && g.activeInHierarchy ? g.GetComponent<Camera>() : null;
                if (c != null && c.enabled)
                {
                    return c;
                }
            }
            return null;
        }
    }

    // A plain linear mapping: 100 pixels per world unit, the screen centre on the camera's x, y.
    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        Vector3 c = transform.position;
        return new Vector3((p.x - Screen.width / 2f) / 100f + c.x, (p.y - Screen.height / 2f) / 100f + c.y, p.z + c.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        Vector3 c = transform.position;
        return new Vector3((w.x - c.x) * 100f + Screen.width / 2f, (w.y - c.y) * 100f + Screen.height / 2f, w.z - c.z);
    }
}

public class AudioClip : Object
{
}

public class AudioSource : Behaviour
{
    [field: SerializeField] public AudioClip clip { get; set; }
    [field: SerializeField] public bool loop { get; set; }

    public bool isPlaying { get; private set; }

    /// <summary>
    /// isPlaying stays true until Stop, however short the clip. In Unity it turns false when a
    /// non-looping clip ends.
    /// </summary>
    public void Play() => isPlaying = clip != null;
    public void Stop() => isPlaying = false;

    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
    {
    }
}
