// Stand-in for Unity's scene management: scenes are filled by builders that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single = 0,
    Additive = 1,
}

public struct Scene
{
    internal readonly SceneManager._SceneData _Data;

    internal Scene(SceneManager._SceneData data)
    {
        _Data = data;
    }

    public string name => _Data?.Name;
    public bool isLoaded => _Data != null && _Data.Loaded;

    public GameObject[] GetRootGameObjects()
    {
        var roots = new List<GameObject>();
        foreach (GameObject g in Host._Objects)
        {
            if (g.transform._Parent == null && g._Scene == _Data && _Data != null)
            {
                roots.Add(g);
            }
        }
        return roots.ToArray();
    }

    public static bool operator ==(Scene a, Scene b) => a._Data == b._Data;
    public static bool operator !=(Scene a, Scene b) => a._Data != b._Data;
    public override bool Equals(object o) => o is Scene s && s._Data == _Data;
    public override int GetHashCode() => _Data == null ? 0 : _Data.GetHashCode();
}

public static class SceneManager
{
    internal class _SceneData
    {
        public string Name;
        public bool Loaded = true;
    }

    static readonly Dictionary<string, Action> _Builders = new();
    static readonly List<_SceneData> _Loaded = new();
    static _SceneData _Active;
    static _SceneData _Building;
    internal static _SceneData _DontDestroy;

    static SceneManager()
    {
        _Reset();
    }

    // Every LoadScene / LoadSceneAsync call, by scene name.
    public static List<string> LoadedLog { get; } = new();

    internal static _SceneData _TargetScene() => _Building ?? _Active;

    internal static void _Reset()
    {
        _Builders.Clear();
        LoadedLog.Clear();
        _Loaded.Clear();
        _Active = new _SceneData { Name = "Untitled" };
        _Loaded.Add(_Active);
        _DontDestroy = new _SceneData { Name = "DontDestroyOnLoad" };
        _Building = null;
    }

    // Host only: builder fills the scene when it loads.
    public static void Register(string sceneName, Action builder)
    {
        _Builders[sceneName] = builder;
    }

    // Inside a frame the load happens at the frame's end; from the host between frames, at once.
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        LoadedLog.Add(sceneName);
        if (Host._InFrame)
        {
            Host._PendingLoads.Add(() => _Load(sceneName, mode));
        }
        else
        {
            _Load(sceneName, mode);
        }
    }

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        LoadedLog.Add(sceneName);
        var op = new AsyncOperation(() => _Load(sceneName, mode));
        Host._Operations.Add(op);
        return op;
    }

    // Single: every object of the loaded scenes is destroyed and the new scene becomes active.
    static void _Load(string name, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            foreach (GameObject g in Host._Objects.ToArray())
            {
                if (g.transform._Parent == null && g._Scene != _DontDestroy)
                {
                    Host._DestroyNow(g);
                }
            }
            foreach (_SceneData s in _Loaded)
            {
                s.Loaded = false;
            }
            _Loaded.Clear();
        }
        var scene = new _SceneData { Name = name };
        _Loaded.Add(scene);
        if (mode == LoadSceneMode.Single)
        {
            _Active = scene;
        }
        // A name with no registered builder still yields an empty loaded scene, and in Single mode
        // the old scenes are cleared first. Unity refuses to load a scene that is not in the
        // build.
        if (_Builders.TryGetValue(name, out Action builder))
        {
            _SceneData previous = _Building;
            _Building = scene;
            try
            {
                builder();
            }
            finally
            {
                _Building = previous;
            }
        }
    }

    public static Scene GetActiveScene() => new Scene(_Active);

    public static Scene GetSceneByName(string name) => new Scene(_Loaded.Find(s => s.Name == name));

    public static bool SetActiveScene(Scene scene)
    {
        if (!scene.isLoaded)
        {
            return false;
        }
        _Active = scene._Data;
        return true;
    }
}
