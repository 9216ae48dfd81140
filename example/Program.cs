// The start: does Unity's part for the title scene on the stand-in. It lays out the objects that
// TitleBehaviourScript looks up (blank placeholders), runs frames, sends the clicks named on the
// command line, and prints what the title shows, each scene that loads, and where the save went.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const string TITLE = @"
title TitleBehaviourScript Animation(playAutomatically=false,clips=title_show_buttons:0.5;title_start:0.5)
title/Camera Camera(depth=0) UICamera
title/buttons UIGrid
title/buttons/continue_game UIButton BoxCollider
title/buttons/new_game UIButton BoxCollider
title/touch_start UIButton BoxCollider
title/privacy_policy UIButton BoxCollider";

    const string POPUP = @"
popup Animation(playAutomatically=false,clips=title_msgbox_show:0.3;title_msgbox_hide:0.3)
popup/msgbox
popup/msgbox/ok_bt UIButton BoxCollider
popup/msgbox/no_bt UIButton BoxCollider
popup/msgbox/text UILabel
popup/Camera Camera(depth=1) UICamera";

    static void Main(string[] args)
    {
        Host.Reset();
        SceneManager.Register("title", () =>
        {
            Host.Build(POPUP).name = "Popup Root";
            Host.Build(TITLE);
        });
        SceneManager.LoadScene("title");
        Host.Run(0.5f);
        _Show();
        foreach (string click in args)
        {
            GameObject bt = GameObject.Find("title/" + click) ?? GameObject.Find("title/buttons/" + click) ?? GameObject.Find("Popup Root/msgbox/" + click);
            bool delivered = bt != null && Host.Click(bt.GetComponent<UIButton>());
            Console.WriteLine("click " + click + (delivered ? "" : ": not delivered (hidden or input off)"));
            if (click == "touch_start" && delivered)
            {
                // The title_show_buttons clip shows the buttons in the game; the host does it here.
                GameObject.Find("title").transform.Find("buttons").gameObject.SetActive(true);
            }
            Host.Run(1.5f);
            _Show();
        }
        Console.WriteLine("scenes loaded: " + string.Join(", ", SceneManager.LoadedLog));
        string save = Path.Combine(Application.persistentDataPath);
        Console.WriteLine("save: " + (Data.DataManager.IsSavePath() ? string.Join(", ", Directory.GetFiles(save)) : "none in " + save));
    }

    static string _LastMsg = "";

    static void _Show()
    {
        GameObject title = GameObject.Find("title");
        if (title == null)
        {
            Console.WriteLine("  title: gone (scene " + SceneManager.GetActiveScene().name + ")");
            return;
        }
        string shown = "";
        foreach (string name in new[] { "touch_start", "buttons/continue_game", "buttons/new_game", "privacy_policy" })
        {
            shown += title.transform.Find(name).gameObject.activeInHierarchy ? " " + name : "";
        }
        Console.WriteLine("  title shows:" + shown);
        string msg = GameObject.Find("Popup Root").transform.Find("msgbox/text").GetComponent<UILabel>().text;
        if (msg != _LastMsg)
        {
            Console.WriteLine("  message box: " + msg);
            _LastMsg = msg;
        }
        if (Application.LastOpenedURL != null)
        {
            Console.WriteLine("  opened: " + Application.LastOpenedURL);
        }
    }
}
