// Stand-in for Unity's engine services: Time, Random, Debug, Application, Screen, RenderSettings.
using System;
using System.IO;

namespace UnityEngine;

public static class Time
{
    public static float deltaTime { get; internal set; }
    /// <summary>
    /// Unity's fixedDeltaTime is its own settable step. Here it always equals the frame's
    /// deltaTime.
    /// </summary>
    public static float fixedDeltaTime => deltaTime;
    public static float time => (float)Host._Time;
    public static float realtimeSinceStartup => (float)Host._RealTime;
    public static float timeScale { get; set; } = 1;
    public static int frameCount { get; internal set; }
}

public static class Random
{
    static System.Random _Rng = new System.Random(0);

    public static void InitState(int seed)
    {
        _Rng = new System.Random(seed);
    }

    // Both ends included.
    public static float value => _Rng.Next(0, 16777217) / 16777216f;

    public static float Range(float min, float max) => min + (max - min) * value;

    // max excluded.
    public static int Range(int min, int max) => max <= min ? min : _Rng.Next(min, max);
}

public static class Debug
{
    static void _Write(string kind, object message)
    {
        if (Environment.GetEnvironmentVariable("UNITY_LOG") == "1")
        {
            Console.WriteLine(kind + message);
        }
    }

    public static void Log(object message, Object context = null) => _Write("", message);
    public static void LogWarning(object message, Object context = null) => _Write("Warning: ", message);
    public static void LogError(object message, Object context = null) => _Write("Error: ", message);
}

public static class Application
{
    public static string LastOpenedURL { get; internal set; }

    public static void OpenURL(string url)
    {
        LastOpenedURL = url;
    }

    public static string persistentDataPath
    {
        get
        {
            string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
            }
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

public static class Screen
{
    /// <summary>
    /// The size is fixed at 1280 x 720. Unity reports the real window size.
    /// </summary>
    public static int width => 1280;
    public static int height => 720;
}

public enum FogMode
{
    Linear,
}

public static class RenderSettings
{
    public static bool fog { get; set; }
    public static Color fogColor { get; set; }
    public static FogMode fogMode { get; set; }
    public static float fogStartDistance { get; set; }
    public static float fogEndDistance { get; set; }

    internal static void _Reset()
    {
        fog = false;
        fogColor = default;
        fogMode = default;
        fogStartDistance = 0;
        fogEndDistance = 0;
    }
}
