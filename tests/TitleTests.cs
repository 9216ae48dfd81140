/*
 * Drives the title screen with clicks and frame time and checks what follows. It checks which
 * buttons show with and without a save, that new game and continue reach the home scene, the
 * confirmation popup before a save is overwritten, and the privacy policy link. Title sets up the
 * screen with its buttons revealed, HomeLoads waits for the home scene, and PopupButton reaches
 * the message box buttons.
 */
using Data;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests
{
    // The title with or without a save, its buttons shown by the title_show_buttons clip.
    static void Title(bool save)
    {
        Layout.Reset(save);
        Layout.Load("title");
        Assert.True(Layout.Click("touch_start"));
        // Runs 0.6 s after the click so the buttons are shown before a test presses one.
        Host.Run(0.6f);
    }

    static bool HomeLoads()
    {
        // This is true once home appears in the scene load log, with 3 as the limit on running.
        return Host.RunUntil(() => SceneManager.LoadedLog.Contains("home"), 3);
    }

    static UIButton PopupButton(string name)
    {
        // GameObject.Find gives nothing before the popup exists, so callers first run 0.4 s for it
        // to appear.
        return GameObject.Find("Popup Root").transform.Find("msgbox/" + name).GetComponent<UIButton>();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TouchStartShowsButtonsWithContinueOnlyForASave(bool save)
    {
        Layout.Reset(save);
        Layout.Load("title");
        Assert.Equal("title", Sound.SoundController.BGMKey);
        // Before touch_start the buttons group is hidden, but continue_game's own active flag
        // already follows the save.
        Assert.False(GUIHelper.GetObj("buttons").activeSelf);
        Assert.Equal(save, GUIHelper.GetObj("buttons/continue_game").activeSelf);
        Assert.True(Layout.Click("touch_start"));
        Assert.False(GUIHelper.GetObj("touch_start").activeSelf);
        Assert.True(GUIHelper.GetObj().GetComponent<Animation>().IsPlaying("title_show_buttons"));
        Assert.Equal(Color.white, GUIHelper.GetObj<UIButton>("buttons/new_game").defaultColor);
    }

    [Fact]
    public void NewGameWithoutSaveLoadsHome()
    {
        Title(false);
        Assert.True(Layout.Click("buttons/new_game"));
        // A second press while title_start plays is not taken.
        Host.Frame();
        Assert.False(Layout.Click("buttons/new_game"));
        Assert.True(HomeLoads());
        Assert.True(DataManager.IsSavePath());
    }

    [Fact]
    public void NewGameOverASaveAsksFirst()
    {
        Title(true);
        // A saved count of 777 lets the test see the save wiped once the new game is confirmed.
        DataManager.Player.SoulCount.Add(777);
        DataManager.SaveGame();
        Assert.True(Layout.Click("buttons/new_game"));
        Host.Run(0.4f);
        Assert.Equal("Start a new game?\nYour saved game will be lost.", GameObject.Find("Popup Root/msgbox/text").GetComponent<UILabel>().text);
        Assert.True(Host.Click(PopupButton("no_bt")));
        Host.Run(1f);
        // Declining keeps the title: home has not loaded after 1 s.
        Assert.DoesNotContain("home", SceneManager.LoadedLog);
        Assert.True(Layout.Click("buttons/new_game"));
        Host.Run(0.4f);
        Assert.True(Host.Click(PopupButton("ok_bt")));
        Assert.True(HomeLoads());
        DataManager.LoadGame();
        // Reloading after ok gives 0 souls, so the 777 save was replaced.
        Assert.Equal(0, DataManager.Player.SoulCount.Get());
    }

    [Fact]
    public void ContinueLoadsTheSaveAndHome()
    {
        Title(true);
        DataManager.Player.SoulCount.Add(1234);
        DataManager.Player.ArenaStage = 2;
        DataManager.SaveGame();
        // These 5 souls are never saved, so continue must reload 1234 from the save.
        DataManager.Player.SoulCount.Add(5);
        Assert.True(Layout.Click("buttons/continue_game"));
        Assert.True(HomeLoads());
        Assert.Equal(1234, DataManager.Player.SoulCount.Get());
        Host.Run(0.1f);
        // The saved ArenaStage of 2 shows as 3 on the home arena button, one more than stored.
        Assert.Equal("3", Layout.Text("start_game/arena_bt/stage_num"));
    }

    [Fact]
    public void PrivacyPolicyOpensItsPage()
    {
        Title(false);
        Assert.True(Layout.Click("privacy_policy"));
        Assert.Equal("http://studio.example/privacy_policy/", Application.LastOpenedURL);
        // After the link opens, the title still takes a new game press.
        Assert.True(Layout.Click("buttons/new_game"));
    }
}
