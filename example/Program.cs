// The start: does Unity's part on the stand-in. It registers every scene (HostScenes.cs), loads the
// title and plays the steps named on the command line, in order:
//   NAME            clicks the shown button whose path is NAME or ends with "/NAME"
//   NAME*N          clicks it N times, a frame apart
//   wait:S          runs S seconds
//   stick:DX,DY:S   presses on the stick's side of the screen, drags by DX,DY, holds S seconds, releases
// After each step it prints each scene that loads, the shown buttons when they change, each shown
// label whose text changed and an opened address; at the end, where the save is and the saved player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    // How long the frames run after a click before the next step.
    const float CLICK_SECONDS = 1.5f;

    static int _Loaded;
    static string _Buttons = "";
    static string _Opened;
    static Dictionary<string, string> _Labels = new Dictionary<string, string>();

    static void Main(string[] args)
    {
        Host.Reset();
        HostScenes.Register();
        SceneManager.LoadScene("title");
        Host.Run(0.5f);
        _Show();
        foreach (string step in args)
        {
            Console.WriteLine("> " + step);
            string[] f = step.Split(':');
            if (f[0] == "wait")
            {
                Host.Run(_Num(f[1]));
            }
            else if (f[0] == "stick")
            {
                string[] d = f[1].Split(',');
                var at = new Vector2(Screen.width / 4, Screen.height / 2);
                var to = new Vector2(at.x + _Num(d[0]), at.y + _Num(d[1]));
                Host.Press(at, true);
                Host.Drag(to);
                Host.Run(_Num(f[2]));
                Host.Press(to, false);
            }
            else
            {
                string[] c = step.Split('*');
                int count = c.Length > 1 ? int.Parse(c[1]) : 1;
                int delivered = 0;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                    {
                        Host.Frame();
                    }
                    delivered += _Click(c[0]) ? 1 : 0;
                }
                if (delivered < count)
                {
                    Console.WriteLine("  " + (count - delivered) + " of " + count + " clicks not delivered (not shown, or input off)");
                }
                Host.Run(CLICK_SECONDS);
            }
            _Show();
        }
        _ShowSave();
    }

    static float _Num(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // The root objects of every loaded scene.
    static IEnumerable<GameObject> _Roots()
    {
        return SceneManager.LoadedLog.Distinct().SelectMany(name => SceneManager.GetSceneByName(name).GetRootGameObjects());
    }

    static string _Path(Transform t)
    {
        return t.parent == null ? t.name : _Path(t.parent) + "/" + t.name;
    }

    static IEnumerable<UIButton> _ShownButtons()
    {
        return _Roots().SelectMany(root => root.GetComponentsInChildren<UIButton>());
    }

    // The first shown button of that name or path end that takes the click.
    static bool _Click(string name)
    {
        foreach (UIButton bt in _ShownButtons())
        {
            string path = _Path(bt.transform);
            if ((path == name || path.EndsWith("/" + name)) && Host.Click(bt))
            {
                return true;
            }
        }
        return false;
    }

    static void _Show()
    {
        for (; _Loaded < SceneManager.LoadedLog.Count; _Loaded++)
        {
            Console.WriteLine("  scene loads: " + SceneManager.LoadedLog[_Loaded]);
        }
        string buttons = string.Join(" ", _ShownButtons().Select(bt => bt.name));
        if (buttons != _Buttons)
        {
            Console.WriteLine("  buttons: " + buttons);
            _Buttons = buttons;
        }
        var labels = new Dictionary<string, string>();
        foreach (UILabel label in _Roots().SelectMany(root => root.GetComponentsInChildren<UILabel>()))
        {
            string path = _Path(label.transform);
            while (labels.ContainsKey(path))
            {
                path += "'";
            }
            labels[path] = label.text ?? "";
            if (_Labels.GetValueOrDefault(path, "") != labels[path])
            {
                Console.WriteLine("  " + path + ": " + labels[path].Replace("\n", "\\n"));
            }
        }
        _Labels = labels;
        if (Application.LastOpenedURL != _Opened)
        {
            _Opened = Application.LastOpenedURL;
            Console.WriteLine("  opened: " + _Opened);
        }
    }

    static void _ShowSave()
    {
        Console.WriteLine("scenes loaded: " + string.Join(", ", SceneManager.LoadedLog));
        if (!DataManager.IsSavePath())
        {
            Console.WriteLine("save: none in " + Application.persistentDataPath);
            return;
        }
        Console.WriteLine("save: " + string.Join(", ", Directory.GetFiles(Application.persistentDataPath)));
        DataManager.LoadGame();
        PlayerData p = DataManager.Player;
        Console.WriteLine("saved player: level " + p.Status.Lv + ", experience " + p.ExpCount.Get() + "/" + p.GetNextExp()
            + ", souls " + p.SoulCount.Get() + ", arena stage " + (p.ArenaStage + 1) + ", colosseum stage " + (p.ColosseumStage + 1));
        Console.WriteLine("  equipment: " + string.Join(", ", p.Status.Equip.GetAll().Where(e => e.Value != null).Select(e => e.Key + " " + e.Value.Name + " Lv" + e.Value.Lv)));
        Console.WriteLine("  skills: " + string.Join(", ", p.Skills.Keys) + "; slots: " + p.Status.Skill1 + " / " + p.Status.Skill2 + " / " + p.Status.Skill3);
    }
}
