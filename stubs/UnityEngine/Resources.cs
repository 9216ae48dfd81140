// Stand-in for Unity's Resources and TextAsset: reads the placeholder files under Resources/ beside the build.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine;

public class TextAsset : Object
{
    public TextAsset(string text)
    {
        this.text = text;
    }

    /// <summary>
    /// Only the text is offered. Unity's TextAsset also has bytes.
    /// </summary>
    public string text { get; }
}

public static class Resources
{
    static readonly Dictionary<string, Object> _Cache = new();
    static readonly Dictionary<string, Type> _Types = new();

    internal static void _Reset() => _Cache.Clear();

    public static Object Load(string path) => _Load(path, typeof(Object));

    public static T Load<T>(string path) where T : Object => _Load(path, typeof(T)) as T;

    // <path>.prefab: a GameObject asset (never in a scene, so only its copies wake); <path>.txt: a
    // TextAsset; <path>.mat: a Material (its text, if any, names the shader). Cached per file.
    static Object _Load(string path, Type type)
    {
        // Only these three file kinds are looked for. Load<Texture2D>, Load<AudioClip> or
        // Load<Mesh> therefore always give null here, where Unity loads any asset type.
        foreach (string ext in new[] { ".prefab", ".txt", ".mat" })
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
            Type kind = ext == ".prefab" ? typeof(GameObject) : ext == ".txt" ? typeof(TextAsset) : typeof(Material);
            if (type.IsAssignableFrom(kind) && (_Cache.ContainsKey(file) || File.Exists(file)))
            {
                if (!_Cache.TryGetValue(file, out Object o))
                {
                    string text = File.ReadAllText(file);
                    o = ext == ".prefab" ? _Prefab(text, file) : ext == ".txt" ? new TextAsset(text) : new Material(Shader.Find(text.Trim() == "" ? "Standard" : text.Trim()));
                    _Cache[file] = o;
                }
                o.name = Path.GetFileName(path);
                return o;
            }
        }
        return null;
    }

    // One line per object, the root first: "root/child/name[ Component[(Field=value,...)]...][ #Tag][ @x;y;z][ !]"
    // (@ sets the local position, ! leaves the object inactive).
    internal static GameObject _Prefab(string text, string file)
    {
        var nodes = new Dictionary<string, GameObject>();
        GameObject root = null;
        foreach (string line in text.Split('\n'))
        {
            MatchCollection tokens = Regex.Matches(line, @"[^\s(]+(\([^)]*\))?");
            if (tokens.Count == 0 || line.TrimStart().StartsWith("//"))
            {
                continue;
            }
            string path = tokens[0].Value;
            int slash = path.LastIndexOf('/');
            var go = new GameObject(path.Substring(slash + 1), false);
            if (slash >= 0)
            {
                go.transform._Parent = nodes[path.Substring(0, slash)].transform;
                go.transform._Parent._Children.Add(go.transform);
            }
            nodes[path] = go;
            root ??= go;
            for (int i = 1; i < tokens.Count; i++)
            {
                string token = tokens[i].Value;
                if (token.StartsWith("#"))
                {
                    go.tag = token.Substring(1);
                    continue;
                }
                if (token == "!")
                {
                    go._ActiveSelf = false;
                    continue;
                }
                if (token.StartsWith("@"))
                {
                    float[] v = Array.ConvertAll(token.Substring(1).Split(';'), x => float.Parse(x, CultureInfo.InvariantCulture));
                    go.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    continue;
                }
                string typeName = tokens[i].Groups[1].Success ? token.Substring(0, token.IndexOf('(')) : token;
                Type type = _FindType(typeName) ?? throw new FormatException(file + ": unknown component " + typeName);
                Component c = go.GetComponent(type) ?? go.AddComponent(type);
                foreach (Match arg in Regex.Matches(tokens[i].Groups[1].Value, @"(\w+)=([^,)]*)"))
                {
                    _Set(c, arg.Groups[1].Value, arg.Groups[2].Value.Trim(), file);
                }
            }
        }
        return root;
    }

    // Numbers are invariant; vectors and colours are numbers separated by ';'; an Object field takes a
    // Resources path; Animation's "clips" is its clip list.
    static void _Set(Component c, string key, string s, string file)
    {
        if (c is Animation anim && key == "clips")
        {
            anim._ParseClips(s);
            return;
        }
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo f = c.GetType().GetField(key, flags);
        PropertyInfo p = c.GetType().GetProperty(key, flags);
        Type t = f?.FieldType ?? p?.PropertyType ?? throw new FormatException(file + ": " + c.GetType().Name + " has no " + key);
        string[] parts = s.Split(';');
        float N(int i) => i < parts.Length ? float.Parse(parts[i], CultureInfo.InvariantCulture) : i == 3 ? 1 : 0;
        object value = t == typeof(string) ? s
            : t.IsEnum ? Enum.Parse(t, s, true)
            : t == typeof(Vector3) ? new Vector3(N(0), N(1), N(2))
            : t == typeof(Vector2) ? new Vector2(N(0), N(1))
            : t == typeof(Color) ? new Color(N(0), N(1), N(2), N(3))
            : typeof(Component).IsAssignableFrom(t) ? Load<GameObject>(s)?.GetComponent(t)
            : typeof(Object).IsAssignableFrom(t) ? _Load(s, t)
            : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        if (f != null)
        {
            f.SetValue(c, value);
        }
        else
        {
            p.SetValue(c, value);
        }
    }

    // Component types by simple name, from the stand-in and the assemblies that use it (the ones the
    // loaded assemblies reference are loaded first, so a game class is found before its first use).
    static Type _FindType(string name)
    {
        if (_Types.Count == 0)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    try
                    {
                        Assembly.Load(r);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            string stub = typeof(Component).Assembly.GetName().Name;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.GetName().Name == stub || Array.Exists(a.GetReferencedAssemblies(), r => r.Name == stub))
                {
                    foreach (Type t in a.GetTypes())
                    {
                        if (typeof(Component).IsAssignableFrom(t))
                        {
                            _Types.TryAdd(t.Name, t);
                        }
                    }
                }
            }
        }
        return _Types.GetValueOrDefault(name);
    }
}
