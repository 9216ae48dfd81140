/*
 * Drives the home screen through its buttons. Each test starts a new game through Home, which adds
 * souls and runs an optional setup before the home layout loads. The test then clicks UI paths and
 * checks labels, animations and the camera's culling mask. After DataManager.LoadGame, it also
 * checks what was saved. TREE and PANELS are path prefixes into the skill tree and the soul shop.
 * Between opening a box or popup and clicking its buttons, the tests step a frame or a short run.
 */
using System;
using Characters;
using Data;
using Scenes;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

public class HomeTests
{
    const string TREE = "skill_tree/root/";
    const string PANELS = "buy_soul/buy_soul_window/soul_panel_container/soul_panel";

    // A new game with the souls (and what setup adds) on the home screen once home_show is over.
    static void Home(int souls, Action setup = null)
    {
        Layout.Reset();
        // The setup runs after the souls are added and before the layout loads, so the home screen
        // reads whatever it changes.
        DataManager.Player.SoulCount.Add(souls);
        setup?.Invoke();
        Layout.Load("home");
        // 0.6 s of play lets the home_show clip finish before the first click.
        Host.Run(0.6f);
    }

    static bool Shown(string path)
    {
        return GUIHelper.GetObj(path).activeSelf;
    }

    static bool Playing(string path, string clip)
    {
        // A null path means the UI root, which plays the screen-level clips such as
        // home_start_game_hide.
        GameObject obj = path == null ? GUIHelper.GetObj() : GUIHelper.GetObj(path);
        return obj.GetComponent<Animation>().IsPlaying(clip);
    }

    static string Skills()
    {
        var s = DataManager.Player.Status;
        return s.Skill1 + "/" + s.Skill2 + "/" + s.Skill3;
    }

    static void OpenStartPanel()
    {
        Assert.True(Layout.Click("home/start_game_bt"));
        // 0.4 s lets the start panel finish opening before its buttons are clicked.
        Host.Run(0.4f);
    }

    static void OpenSkillTree()
    {
        Assert.True(Layout.Click("home/skill_bt"));
        Host.Run(0.5f);
    }

    // Selects the tree's item, presses apply and answers the popup (if one opens) with its button.
    static void ApplySkill(string item, string answer = null)
    {
        Assert.True(Layout.Click(TREE + "icons/" + item + "/icon"));
        Assert.True(Layout.Click(TREE + "apply_bt"));
        // With no answer given, no popup is expected, and the apply click stands alone.
        if (answer != null)
        {
            Host.Run(0.4f);
            Assert.True(Layout.Click(TREE + "popup/container/grid/" + answer));
            Host.Run(0.4f);
        }
    }

    [Fact]
    public void StatusShowsLevelStagesAttributesEquipmentSoulsAndNotices()
    {
        Home(12345, () =>
        {
            DataManager.Player.Status.Equip.Add(DataManager.GetEquip("red_armor"), ChrEquipStatus.EquipType.Body);
            DataManager.Player.ArenaStage = 5;
            DataManager.Player.ColosseumStage = 1;
        });
        Assert.Equal("1", Layout.Text("home/status_num_text"));
        // Stages are stored from 0 and shown from 1: arena stage 5 reads "6", and colosseum stage
        // 1 reads "2".
        Assert.Equal("6", Layout.Text("start_game/arena_bt/stage_num"));
        Assert.Equal("2", Layout.Text("start_game/colosseum_bt/stage_num"));
        Assert.Equal("Enemies: Ice", Layout.Text("start_game/arena_bt/enemy_attr"));
        Assert.Equal("Physical\nFire\nIce\nThunder\nPoison\nHoly\nDark", Layout.Text("home/defence_text"));
        Assert.Equal("40\n0\n0\n0\n0\n0\n0", Layout.Text("home/attack_num_text"));
        // The red armor worn in the setup gives 25% fire defence on top of the 10% physical
        // defence.
        Assert.Equal("10%\n25%\n0%\n0%\n0%\n0%\n0%", Layout.Text("home/defence_num_text"));
        Assert.Equal("Sword Lv1   Red Armor Lv2   ", Layout.Text("home/equip_box/equip_text"));
        // Soul counts are shown with thousands separators on both the home and start panels.
        Assert.Equal("x12,345", Layout.Text("home/soul_ico/text"));
        Assert.Equal("x12,345", Layout.Text("start_game/soul_ico/text"));
        Assert.Equal("Entry: 20,000 souls", Layout.Text("start_game/colosseum_bt/cond_txt"));
        Assert.True(Shown("home/skill_bt/notice_icon"));
        Assert.Equal("Free chest!", Layout.Text("home/skill_bt/chance_balloon/text"));
        Assert.Equal("Free souls!", Layout.Text("home/soul_ico/chance_balloon/text"));
        // At arena stage 5, the review request opens in the home message box, as in the review
        // test.
        Assert.StartsWith("Enjoying the game?", Layout.Text("home/msgbox/text"));
        Assert.True(Playing("home", "home_msgbox_show"));
    }

    [Theory]
    [InlineData(0, "arena_bt", DataManager.BattleMode.Arena, 0)]
    [InlineData(25000, "colosseum_bt", DataManager.BattleMode.Colosseum, 15000)]
    public void StartBattleLoadsBattleInItsMode(int souls, string button, DataManager.BattleMode mode, int left)
    {
        Home(souls);
        OpenStartPanel();
        Assert.True(Layout.Click("start_game/" + button));
        // The arena costs nothing. The colosseum at stage 0 leaves 15,000 of 25,000, so it takes
        // 10,000.
        Assert.Equal(left, DataManager.Player.SoulCount.Get());
        Assert.True(Host.RunUntil(() => SceneManager.LoadedLog.Contains("battle"), 3));
        Assert.Equal(mode, DataManager.GetBattleMode());
    }

    [Fact]
    public void ColosseumShortOfSoulsOpensSoulShopThenBackClosesThePanel()
    {
        Home(5000);
        OpenStartPanel();
        Assert.True(Layout.Click("start_game/colosseum_bt"));
        Assert.True(Playing("buy_soul", "home_buy_soul_show"));
        // Short of souls, the colosseum opens the soul shop and charges nothing.
        Assert.Equal(5000, DataManager.Player.SoulCount.Get());
        Host.Frame();
        Assert.True(Layout.Click("buy_soul/buy_soul_window/buy_soul_close_bt"));
        Assert.True(Layout.Click("start_game/back_bt"));
        Assert.True(Playing(null, "home_start_game_hide"));
        Host.Run(0.4f);
        // Closing the panel restores the camera's culling mask to 1. The skill button still works,
        // and no battle was loaded.
        Assert.Equal(1, Camera.main.cullingMask);
        Assert.True(Layout.Click("home/skill_bt"));
        Assert.DoesNotContain("battle", SceneManager.LoadedLog);
    }

    [Fact]
    public void ChestPaysShowsTheFindAgainstTheWornOneAndEquipsItSaved()
    {
        Home(25000, () =>
        {
            // Turning off the free-chest chance makes the chest ask for souls instead of an ad.
            DataManager.SetBonusChanceChestOff();
            DataManager.Player.Status.Equip.Add(DataManager.GetEquip("red_armor"), ChrEquipStatus.EquipType.Body);
        });
        Assert.True(Layout.Click("home/chest_bt"));
        Assert.Equal("Open the chest for 10,000 souls?", Layout.Text("home/msgbox/text"));
        Host.Frame();
        Assert.True(Layout.Click("home/msgbox/ok_bt"));
        // Opening costs 10,000, taken from 25,000 on OK.
        Assert.Equal(15000, DataManager.Player.SoulCount.Get());
        Host.Run(1.1f);
        Assert.Equal("Leather Armor", Layout.Text("result/inventory/equip_light/equip_title"));
        var rows = GUIHelper.GetObj("result/inventory/status_table").transform;
        // Only the row that differs from the worn red armor is shown: fire defence falls by 25, in
        // red.
        Assert.False(rows.GetChild(0).gameObject.activeSelf);
        Assert.Equal(2, rows.childCount);
        Assert.Equal("Defence (Fire)", rows.GetChild(1).Find("LabelTitle").GetComponent<UILabel>().text);
        Assert.Equal("0%[FF0000] (-25%)[-]", rows.GetChild(1).Find("LabelValue").GetComponent<UILabel>().text);
        Assert.True(Layout.Click("result/inventory/bottom_bar/button_equip"));
        Host.Run(3f);
        Assert.False(Shown("result/inventory"));
        Assert.Equal("Sword Lv1   Leather Armor Lv1   ", Layout.Text("home/equip_box/equip_text"));
        // After equipping, fire defence drops back to 0% and the equip box lists the leather
        // armor.
        Assert.Equal("10%\n0%\n0%\n0%\n0%\n0%\n0%", Layout.Text("home/defence_num_text"));
        Assert.True(Layout.Click("home/skill_bt"));
        DataManager.LoadGame();
        Assert.Equal("leather_armor", DataManager.Player.Status.Equip.Get(ChrEquipStatus.EquipType.Body).Key);
        Assert.Equal(15000, DataManager.Player.SoulCount.Get());
    }

    // The price follows the arena stage: index 3 costs 40,000.
    [Fact]
    public void ChestShortOfSoulsSaysHowManyByStageThenOpensSoulShop()
    {
        Home(35000, () =>
        {
            DataManager.SetBonusChanceChestOff();
            DataManager.Player.ArenaStage = 3;
        });
        Assert.True(Layout.Click("home/chest_bt"));
        // At arena stage 3 the chest costs 40,000, and 40,000 − 35,000 leaves 5,000 to find.
        Assert.Equal("Not enough souls.\n5,000 more needed.", Layout.Text("home/msgbox/text"));
        Host.Frame();
        Assert.True(Layout.Click("home/msgbox/ok_bt"));
        Assert.True(Playing("buy_soul", "home_buy_soul_show"));
        Assert.Equal(35000, DataManager.Player.SoulCount.Get());
    }

    [Fact]
    public void ChestAdChanceOpensForAWatchedVideoOnly()
    {
        Home(0);
        // With the free-chest chance on and no ad ready, the chest reports that no video is
        // available.
        Advertisement.TestAnswer = null;
        Assert.True(Layout.Click("home/chest_bt"));
        Assert.StartsWith("No video is available now.", Layout.Text("home/msgbox/text"));
        Host.Frame();
        Assert.True(Layout.Click("home/msgbox/no_bt"));
        Advertisement.TestAnswer = ShowResult.Finished;
        Assert.True(Layout.Click("home/chest_bt"));
        Host.Run(1.1f);
        Assert.True(Layout.Click("result/inventory/bottom_bar/button_drop"));
        Host.Run(3f);
        // Dropping the find leaves the equipment as it was. The used chance is saved, so the
        // balloon is gone and IsBonusChanceChest is false after a reload.
        Assert.Equal("Sword Lv1   ", Layout.Text("home/equip_box/equip_text"));
        Assert.False(Shown("home/skill_bt/chance_balloon"));
        DataManager.LoadGame();
        Assert.False(DataManager.IsBonusChanceChest());
        Assert.Null(DataManager.Player.Status.Equip.Get(ChrEquipStatus.EquipType.Body));
    }

    [Fact]
    public void SkillTreeUnlocksWithSoulsEquipsAndBackSaves()
    {
        Home(5000);
        OpenSkillTree();
        // The row's second skill is locked until the first is owned, so selecting it shows no
        // apply button.
        Assert.True(Layout.Click(TREE + "icons/line1/item2/icon"));
        Assert.False(Shown(TREE + "apply_bt"));
        ApplySkill("line1/item1");
        Assert.Equal("[b]Spin Slash[/b]", Layout.Text(TREE + "select_skill_icon/title_label"));
        Assert.Equal("x1000", Layout.Text(TREE + "apply_bt/soul_icon/Label"));
        Assert.Equal("Unlock this skill for 1,000 souls?", Layout.Text(TREE + "popup/container/title"));
        Host.Run(0.4f);
        Assert.True(Layout.Click(TREE + "popup/container/grid/ok_bt"));
        // The newly unlocked spin is equipped straight away, filling slot one, and 1,000 of the
        // 5,000 souls are spent.
        Assert.Equal("spin//", Skills());
        Assert.Equal("x4,000", Layout.Text(TREE + "soul_icon/text"));
        Assert.Equal("Unequip", Layout.Text(TREE + "apply_bt/Label"));
        // Owning item1 unlocks item2, whose back sprite switches from the locked one.
        Assert.Equal("skill_icon_back", GUIHelper.GetObj<UISprite>(TREE + "icons/line1/item2/back").spriteName);
        Host.Run(0.4f);
        Assert.True(Layout.Click(TREE + "back_bt"));
        Host.Run(1f);
        Assert.Equal("x4,000", Layout.Text("home/soul_ico/text"));
        Assert.Equal(1, Camera.main.cullingMask);
        DataManager.LoadGame();
        Assert.True(DataManager.Player.Skills.ContainsKey("spin"));
        Assert.Equal("spin//", Skills());
    }

    [Fact]
    public void SkillTreeShortOfSoulsSaysHowManyThenOpensSoulShop()
    {
        Home(400);
        OpenSkillTree();
        ApplySkill("line2/item1");
        // The skill costs 1,000, so 400 souls leave 600 more needed; OK then opens the soul shop.
        Assert.Equal("Not enough souls.\n600 more needed.", Layout.Text(TREE + "popup/container/title"));
        Host.Run(0.4f);
        Assert.True(Layout.Click(TREE + "popup/container/grid/ok_bt"));
        Assert.True(Playing("buy_soul", "home_buy_soul_show"));
        Assert.Empty(DataManager.Player.Skills);
    }

    [Fact]
    public void SkillTreeKeepsThreeEquippedDroppingTheOldest()
    {
        Home(0, () =>
        {
            foreach (string key in new[] { "spin", "fire_ball", "power_up", "slow_field" })
            {
                DataManager.Player.Skills.Add(key, true);
            }
            DataManager.Player.Status.Skill1 = "power_up";
            DataManager.Player.Status.Skill2 = "spin";
            DataManager.Player.Status.Skill3 = "fire_ball";
        });
        OpenSkillTree();
        // The slots read spin/fire_ball/power_up once the tree is open, whatever order the setup
        // wrote.
        Assert.Equal("spin/fire_ball/power_up", Skills());
        // Equipping slow_field into three full slots drops the first and shifts the rest forward.
        ApplySkill("line2/item2");
        Assert.Equal("fire_ball/power_up/slow_field", Skills());
        // line1/item2 is an equipped skill, so applying it unequips it and leaves the last slot
        // empty. The third marker is then hidden, and the button reads Equip.
        ApplySkill("line1/item2");
        Assert.Equal("power_up/slow_field/", Skills());
        Assert.False(GUIHelper.GetObj<UISprite>(TREE + "selected_skill_3").enabled);
        Assert.Equal("  Equip", Layout.Text(TREE + "apply_bt/Label"));
    }

    // Rule: each row opens in order; an owned skill opens the next and fills the row's line.
    [Fact]
    public void SkillTreeOpensOnlyTheSkillAfterAnOwnedOne()
    {
        Home(0, () =>
        {
            DataManager.Player.Skills.Add("power_up", true);
            DataManager.Player.Skills.Add("slow_field", true);
        });
        OpenSkillTree();
        Assert.Equal(0f, GUIHelper.GetObj<UIProgressBar>(TREE + "icons/line1/active_line").value);
        Assert.Equal(0.66f, GUIHelper.GetObj<UIProgressBar>(TREE + "icons/line2/active_line").value);
        foreach (var (item, open) in new[] { ("line1/item1", true), ("line1/item2", false), ("line2/item3", true) })
        {
            Assert.True(Layout.Click(TREE + "icons/" + item + "/icon"));
            Assert.Equal(open, Shown(TREE + "apply_bt"));
            Assert.Equal(open ? "skill_icon_back" : "skill_icon_back_locked", GUIHelper.GetObj<UISprite>(TREE + "icons/" + item + "/back").spriteName);
        }
    }

    [Fact]
    public void SoulShopShowsAmountsAndPricesAndAFailedPurchaseRestoresTheScreen()
    {
        // The store's test price fills in the prices shown on the purchase panels.
        Home(500, () => UnityEngine.Purchasing.Store.TestPrice = "$1.99");
        Assert.Equal("10,000\n($1.99)", Layout.Text(PANELS + "1/text"));
        Assert.Equal("50,000\n($1.99)", Layout.Text(PANELS + "2/text"));
        Assert.Equal("Watch a video\nfor free souls", Layout.Text(PANELS + "3/text"));
        Assert.True(Layout.Click("home/soul_ico/soul_plus_bt"));
        // The culling mask is 0 while the shop is open and goes back to 1 after the failed
        // purchase.
        Assert.Equal(0, Camera.main.cullingMask);
        Host.Frame();
        Assert.True(Layout.Click(PANELS + "1"));
        Assert.Equal(500, DataManager.Player.SoulCount.Get());
        Assert.False(Shown("loading"));
        Assert.Equal(1, Camera.main.cullingMask);
        Assert.True(Playing("buy_soul", "home_buy_soul_hide"));
        // After the failed purchase, the souls are unchanged, the loading screen stays hidden and
        // the home buttons still respond.
        Assert.True(Layout.Click("home/chest_bt"));
    }

    [Fact]
    public void SoulShopAdPanelGivesTheBigBonusOnceWatched()
    {
        Home(500);
        Assert.False(Shown("home/skill_bt/notice_icon"));
        Assert.True(Layout.Click("home/soul_ico/soul_plus_bt"));
        Advertisement.TestAnswer = ShowResult.Skipped;
        Host.Frame();
        // A skipped video gives the not-watched message and no souls.
        Assert.True(Layout.Click(PANELS + "3"));
        Host.Frame();
        Assert.Equal("The video was not watched to the end.", Layout.Text("home/msgbox/text"));
        Assert.True(Layout.Click("home/msgbox/no_bt"));
        Assert.True(Layout.Click("home/soul_ico/soul_plus_bt"));
        Advertisement.TestAnswer = ShowResult.Finished;
        Assert.True(Layout.Click(PANELS + "3"));
        Host.Run(1f);
        // A watched video adds 150,000 to the 500 held. The panel's text changes, and the soul
        // balloon goes away.
        Assert.Equal("x150,500", Layout.Text("home/soul_ico/text"));
        Assert.Equal("150,000\n(-)", Layout.Text(PANELS + "3/text"));
        Assert.False(Shown("home/soul_ico/chance_balloon"));
        Assert.True(Shown("home/skill_bt/notice_icon"));
        DataManager.LoadGame();
        Assert.Equal(150500, DataManager.Player.SoulCount.Get());
        Assert.False(DataManager.IsBonusChanceSoul());
    }

    [Fact]
    public void ReviewRequestOpensTheStoreAndGivesSouls()
    {
        Home(0, () => DataManager.Player.ArenaStage = 5);
        Assert.True(Layout.Click("home/msgbox/ok_bt"));
        // Accepting the review request opens the store address and adds 50,000 souls, and the
        // review flag is saved.
        Assert.Equal(Lib.CommonLib.STORE_URL, Application.LastOpenedURL);
        Host.Run(1f);
        Assert.Equal("x50,000", Layout.Text("home/soul_ico/text"));
        Assert.True(Layout.Click("home/chest_bt"));
        DataManager.LoadGame();
        Assert.True(DataManager.IsReviewFlag());
        Assert.Equal(50000, DataManager.Player.SoulCount.Get());
    }

    [Fact]
    public void BackToTitleAfterAConfirm()
    {
        Home(0);
        Assert.True(Layout.Click("home/back_bt"));
        Assert.Equal("Back to the title?", Layout.Text("home/msgbox/text"));
        Host.Frame();
        // "No" keeps the home screen. The second try, with OK, loads the title, and the log shows
        // only home then title.
        Assert.True(Layout.Click("home/msgbox/no_bt"));
        Host.Run(1f);
        Assert.True(Layout.Click("home/back_bt"));
        Host.Frame();
        Assert.True(Layout.Click("home/msgbox/ok_bt"));
        Assert.True(Host.RunUntil(() => SceneManager.LoadedLog.Contains("title"), 3));
        Assert.Equal(new[] { "home", "title" }, SceneManager.LoadedLog);
    }
}
