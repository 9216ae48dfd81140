// The tests' helpers over the host's part (example/HostScenes.cs): a fresh stand-in with every
// scene, a scene loaded by name, and its buttons and labels.
using System;
using System.IO;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Layout
{
    // A fresh stand-in with every scene registered and no save; a new game unless told otherwise.
    public static void Reset(bool newGame = true)
    {
        Host.Reset();
        string save = Path.Combine(Path.GetTempPath(), "game-tests-save-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", save);
        if (Directory.Exists(save))
        {
            Directory.Delete(save, true);
        }
        HostScenes.Register();
        if (newGame)
        {
            Data.DataManager.NewGame();
        }
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Host.Frame();
    }

    // A button under the scene script's object (the GUIHelper root).
    public static bool Click(string path)
    {
        return Host.Click(GUIHelper.GetObj<UIButton>(path));
    }

    public static string Text(string path)
    {
        return GUIHelper.GetObj<UILabel>(path).text;
    }
}
