using Data;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests
{
    [Fact]
    public void NewGameWithoutSaveLoadsHome()
    {
        Layout.Reset(false);
        Layout.Load("title");
        Assert.False(GUIHelper.GetObj("buttons/continue_game").activeSelf);
        Assert.True(Layout.Click("touch_start"));
        GUIHelper.GetObj("buttons").SetActive(true);
        Host.Run(0.6f);
        Assert.True(Layout.Click("buttons/new_game"));
        Assert.True(Host.RunUntil(() => SceneManager.LoadedLog.Contains("home"), 3));
        Assert.True(DataManager.IsSavePath());
    }
}
