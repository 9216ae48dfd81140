/*
 * Drives the battle scene end to end through the Layout and Host helpers. Each test resets the
 * game, writes the player's stage and skills into DataManager, loads the battle layout, then steps
 * play time and clicks UI paths while asserting on characters, HUD widgets and saved data. The
 * static helpers all work on that shared global state, so StartBattle has to run first. Face and
 * SpinKill then rearrange the live enemies that Enemies finds, and ContinueOffered waits on the
 * message box. The test that edits the map table puts it back in a finally block, and the ones
 * that depend on a random draw reseed Random first so the asserted numbers hold.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Lib;
using Scenes;
using Sound;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests
{
    // A new game at the arena stage with the given skills; returns the player once the first wave is out.
    static Chr StartBattle(int stage = 0, string skill1 = "", string skill2 = "", string skill3 = "")
    {
        // The stage and skill slots are written between Reset and Load so the battle that loads
        // starts with them. An empty string leaves a slot with no skill, and the first test shows
        // that such a slot's button takes no click.
        Layout.Reset();
        DataManager.Player.ArenaStage = stage;
        DataManager.Player.Status.Skill1 = skill1;
        DataManager.Player.Status.Skill2 = skill2;
        DataManager.Player.Status.Skill3 = skill3;
        Layout.Load("battle");
        // The test fails if no enemy is out within 8 seconds of play, and the player returned here
        // is the one the later helpers move and read.
        Assert.True(Host.RunUntil(() => GameVar.EnemyCount > 0, 8));
        return GameVar.Player;
    }

    static List<Chr> Enemies()
    {
        // Enemies are told apart from the player's side by a nonzero GroupID. FindAll returns a
        // new list, so enemies that spawn later are not in it.
        return GameVar.Chrs.FindAll(c => c.GroupID != 0 && c.IsAlive);
    }

    static string Text(string path)
    {
        return Layout.Text(path);
    }

    static bool Shown(string path)
    {
        // activeSelf reads only the object's own flag, so a child can read as shown while one of
        // its parents is inactive.
        return GUIHelper.GetObj(path).activeSelf;
    }

    // The player at p1 facing +z, the first enemy z ahead, the others out of the fight.
    static Chr Face(Chr pl, float z)
    {
        // The player must be free to act before it is moved, because the caller clicks an attack
        // right after this returns.
        Assert.True(Host.RunUntil(pl.CanAction, 3));
        List<Chr> enemies = Enemies();
        // Every enemy except the first is deactivated so that no second target stands in the
        // attack's fan and no other AI joins the fight.
        enemies.ForEach(e => e.gameObject.SetActive(e == enemies[0]));
        pl.transform.position = Vector3.zero;
        pl.SetDir(Vector3.forward);
        enemies[0].transform.position = new Vector3(0, 0, z);
        // One frame lets the new positions and facing take effect before the caller's click.
        Host.Frame();
        return enemies[0];
    }

    // Every living enemy around the player at 1 HP, then the spin skill (button 1) takes them all.
    static void SpinKill(Chr pl)
    {
        Assert.True(Host.RunUntil(pl.CanAction, 3));
        List<Chr> enemies = Enemies();
        pl.transform.position = Vector3.zero;
        for (int i = 0; i < enemies.Count; i++)
        {
            // Places the enemies on a circle of radius 1.5 at steps of 2 radians. For example, i=0
            // sits at (0, 0, 1.5) and i=1 at about (1.36, 0, -0.62). At 1 HP, any spin hit kills.
            enemies[i].transform.position = new Vector3(Mathf.Sin(i * 2f), 0, Mathf.Cos(i * 2f)) * 1.5f;
            enemies[i].CurrentHP = 1;
        }
        Host.Frame();
        Assert.True(Layout.Click("battle/skill_bt1"));
        // The list checked here is the one captured before the click, so enemies spawned by these
        // kills are not waited on.
        Assert.True(Host.RunUntil(() => enemies.All(e => !e.IsAlive), 1));
    }

    // The continue offer is on screen and takes clicks.
    static bool ContinueOffered()
    {
        // All three conditions must hold together: the box's show clip is playing, UICamera's
        // mouse input is back on so buttons take clicks, and the box carries the continue text.
        Animation root = GUIHelper.GetObj().GetComponent<Animation>();
        return Host.RunUntil(() => root.IsPlaying("battle_msgbox_show") && UICamera.list[0].useMouse
            && Text("msgbox/text") == MsgLib.Get("battle/continue_game"), 7);
    }

    static Chr FindChr(string name)
    {
        // Searches only the scene's root objects and matches on Status.Name. It yields null when
        // no character matches.
        return SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.GetComponent<Chr>())
            .FirstOrDefault(c => c != null && c.Status != null && c.Status.Name == name);
    }

    [Fact]
    public void StageStartLoadsMapShowsHudAndBringsWaveWithBanner()
    {
        // Built without StartBattle so the loading screen can be checked before the first wave
        // arrives.
        Layout.Reset();
        DataManager.Player.Status.Skill1 = "spin";
        Layout.Load("battle");
        // Stage 0 loads the forest map. The loading panel is up at once and the battle HUD is
        // hidden; stage index 0 is shown as "1".
        Assert.Contains("map_forest", SceneManager.LoadedLog);
        Assert.True(Shown("loading"));
        Assert.False(Shown("battle"));
        Assert.Equal("1", Text("loading/stage_text"));
        Host.Run(0.5f);
        // The bar shrinks as loading advances.
        Assert.InRange(GUIHelper.GetObj<UISlider>("loading/bar_back").value, 0.05f, 0.95f);
        Assert.EndsWith("%", Text("loading/bar_back/text"));
        Assert.True(Host.RunUntil(() => Shown("battle"), 2));
        Assert.False(Shown("loading"));
        // The sword's attack counts once, as on the home screen.
        Assert.Equal(40, GameVar.Player.Status.Atk.Phy);
        // With full HP and MP, both bars are drawn at their full 200-pixel width.
        Assert.Equal(200, GUIHelper.GetObj<UISprite>("battle/hp_bar").width);
        Assert.Equal(200, GUIHelper.GetObj<UISprite>("battle/mp_bar").width);
        Assert.Equal("1", Text("battle/lv_text"));
        Assert.Equal("x0", Text("battle/soul_text"));
        Assert.Equal("skill_icon_spin", GUIHelper.GetObj<UISprite>("battle/skill_img1").spriteName);
        Assert.Equal("battle", SoundController.BGMKey);
        // An empty skill slot: its button takes no click.
        Assert.False(Layout.Click("battle/skill_bt2"));
        // The banner comes before any enemy: the count is still 0 when "Wave 1" shows, and only
        // then do the wave's two enemies appear.
        Assert.True(Host.RunUntil(() => Text("battle/wave_text") == "Wave 1", 3));
        Assert.Equal(0, GameVar.EnemyCount);
        Assert.True(Host.RunUntil(() => GameVar.EnemyCount == 2, 3));
        // Random equipment of the stage's attribute up to the player's level, worn and counted.
        List<Equip> worn = Enemies().SelectMany(e => e.Status.Equip.GetAll().Values).Where(e => e != null).ToList();
        Assert.NotEmpty(worn);
        Assert.All(worn, e => Assert.True(e.Attr == AttributeValue.AttrType.Phy && e.Lv <= 1));
        // Each enemy's physical attack is a base of 15 plus the physical attack of the items it
        // wears, counted once. Empty slots add 0.
        Assert.All(Enemies(), e => Assert.Equal(15 + e.Status.Equip.GetAll().Values.Sum(q => q == null ? 0 : q.Atk.Phy), e.Status.Atk.Phy));
    }

    [Fact]
    public void StickMovesPlayerAndButtonsRunSkillsWithCooldownAndMp()
    {
        Chr pl = StartBattle(0, "spin", "power_up");
        // All enemies are switched off so that none interrupts the moves or drains HP during the
        // checks.
        Enemies().ForEach(e => e.gameObject.SetActive(false));
        UISprite stick = GUIHelper.GetObj<UISprite>("battle/analog_stick");
        Vector3 start = pl.transform.position;
        // A press at x 900 is outside the stick's area and leaves it hidden. A press at x 300
        // shows it, and dragging 60 pixels to the right steers the player along +x only.
        Host.Press(new Vector2(900, 300), true);
        Assert.False(stick.enabled);
        Host.Press(new Vector2(300, 300), true);
        Assert.True(stick.enabled);
        Host.Drag(new Vector2(360, 300));
        Host.Run(0.5f);
        // Speed 4 for half a second, to the right of the screen.
        Assert.InRange(pl.transform.position.x - start.x, 1.8f, 2.2f);
        Assert.InRange(pl.transform.position.z - start.z, -0.1f, 0.1f);
        // Releasing the press hides the stick, and the player stops at once, so its position holds
        // over the next 0.3 s.
        Host.Press(new Vector2(360, 300), false);
        Assert.False(stick.enabled);
        Vector3 stop = pl.transform.position;
        Host.Run(0.3f);
        Assert.Equal(stop, pl.transform.position);

        // A normal attack makes the player busy and lights the attack icon's overlay until it can
        // act again.
        Assert.True(Layout.Click("battle/atk_bt"));
        Assert.False(pl.CanAction());
        Assert.True(GUIHelper.GetObj<UISprite>("battle/atk_ico_over").enabled);
        Assert.True(Host.RunUntil(pl.CanAction, 2));
        UISprite over1 = GUIHelper.GetObj<UISprite>("battle/skill_ico1_over");
        Assert.True(Layout.Click("battle/skill_bt1"));
        // Spin costs 10 of the player's 100 MP, leaving 90. The bar shrinks in proportion: 200 ×
        // 90 / 100 = 180.
        Assert.Equal(90, pl.CurrentMP);
        Assert.Equal(180, GUIHelper.GetObj<UISprite>("battle/mp_bar").width);
        Assert.True(over1.enabled);
        Assert.True(Host.RunUntil(pl.CanAction, 2));
        // Cooling down: refused.
        Layout.Click("battle/skill_bt1");
        Assert.True(pl.CanAction());
        Assert.Equal(90, pl.CurrentMP);
        Assert.True(Host.RunUntil(() => !over1.enabled, 3));
        // Power up costs 20: grey and refused with 15.
        pl.CurrentMP = 15;
        GameBehaviourScript.UpdateMP();
        Assert.Equal(Color.gray, GUIHelper.GetObj<UISprite>("battle/skill_img2").color);
        Layout.Click("battle/skill_bt2");
        Assert.True(pl.CanAction());
        Assert.Equal(15, pl.CurrentMP);
        // Spin, at 10, still fits in 15 MP, so it goes through and leaves 5.
        Assert.True(Layout.Click("battle/skill_bt1"));
        Assert.Equal(5, pl.CurrentMP);
    }

    [Fact]
    public void CombatHitsByAttributeWithStatusEffectsBulletSummonAndEnemyAi()
    {
        Chr pl = StartBattle(0, "fire_ball", "power_up", "summon");
        // Behind the player: outside the attack's fan.
        Chr en = Face(pl, -1.5f);
        // Fire defence is 0.5 and HP is 1000, so the hits below never kill and their damage can be
        // read off the HP.
        en.Status.Def = AttributeValue.Parse("Fire=0.5", 1);
        en.CurrentHP = en.Status.HP = 1000;
        Assert.True(Layout.Click("battle/atk_bt"));
        // The first click is made with the enemy at z -1.5, behind the player, and its HP must
        // stay at 1000.
        Host.Run(0.3f);
        Assert.Equal(1000, en.CurrentHP);
        Face(pl, 1.5f);
        float atk = pl.Status.Atk.Phy;
        Assert.True(Layout.Click("battle/atk_bt"));
        Host.Run(0.3f);
        // A basic hit does the player's physical attack plus up to 9 more, so the HP loss falls
        // between atk and atk + 9.
        Assert.InRange(1000 - en.CurrentHP, atk, atk + 9);
        Assert.NotNull(GameObject.Find("text_effect"));
        Assert.Equal(en.CurrentHP / 1000, GUIHelper.GetObj<UISlider>("battle/enemy_hp/bar").value, 3);
        Host.Run(0.3f);
        // The hit knocks the enemy back from z 1.5 to beyond z 2.
        Assert.True(en.transform.position.z > 2f);

        Assert.True(Host.RunUntil(pl.CanAction, 2));
        // Power up takes effect after a delay, so its status icon is checked only after 1.1 s.
        Assert.True(Layout.Click("battle/skill_bt2"));
        Host.Run(1.1f);
        Assert.True(Shown("battle/status/atk_up"));
        Assert.Equal("9", Text("battle/status/atk_up/num"));

        // The enemy is placed 6 ahead, out of melee reach, so only the fire ball's bullet can hit
        // it.
        Face(pl, 6);
        float hp = en.CurrentHP;
        Assert.True(Layout.Click("battle/skill_bt1"));
        Assert.True(Host.RunUntil(() => GameObject.Find("fire_ball") != null, 1));
        Assert.True(Host.RunUntil(() => en.CurrentHP < hp, 1));
        // Physical plus fire at half, times 1.5 from power up.
        Assert.InRange(hp - en.CurrentHP, (atk + 10) * 1.5f, (atk + 10) * 1.5f + 9);
        Host.Frame();
        // The ball is gone one frame after it hits, and it leaves a burn effect on the enemy.
        Assert.Null(GameObject.Find("fire_ball"));
        Assert.NotNull(en.transform.Find("burn(Clone)"));

        Assert.True(Host.RunUntil(pl.CanAction, 2));
        Assert.True(Layout.Click("battle/skill_bt3"));
        Chr golem = null;
        // The summon spawns a character named Golem at the scene root; the golem must then land a
        // hit within 5 s.
        Assert.True(Host.RunUntil(() => (golem = FindChr("Golem")) != null, 1));
        hp = en.CurrentHP;
        Assert.True(Host.RunUntil(() => en.CurrentHP < hp, 5));
        // The golem disappears within 10 s. By then the burn and the attack boost have also ended,
        // so the attack status multiplier is back to 1.
        Assert.True(Host.RunUntil(() => golem == null, 10));
        Assert.Null(en.transform.Find("burn(Clone)"));
        Assert.False(Shown("battle/status/atk_up"));
        Assert.Equal(1f, pl.StatusEff.Atk);

        float php = pl.CurrentHP;
        // The enemy's AI acts on its own here and must hit the player within 8 s, which also
        // shrinks the HP bar.
        Assert.True(Host.RunUntil(() => pl.CurrentHP < php, 8));
        Assert.True(GUIHelper.GetObj<UISprite>("battle/hp_bar").width < 200);
    }

    [Fact]
    public void EnemyDeathsPayExpSoulsAndComboThenBringNextWaveAndResult()
    {
        Chr pl = StartBattle(0, "spin");
        List<Chr> wave1 = Enemies();
        SpinKill(pl);
        // Each soldier: a fiftieth of the 100 needed, times its soul rate 0.5.
        Assert.Equal(2, GameVar.GetExpCount.Get());
        // Two kills in quick succession read as a combo of 2, and the combo bonus of 20 souls is
        // added both to the saved count and to the HUD.
        Assert.Equal("2", Text("battle/combo/kill_combo/num_text"));
        Assert.True(Host.RunUntil(() => Text("battle/combo/combo_bonus/num_text") == "20", 2));
        Assert.Equal(20, DataManager.Player.SoulCount.Get());
        Assert.Equal("x20", Text("battle/soul_text"));
        // A dead soldier leaves a map item, and the dead enemy objects are destroyed; a destroyed
        // Chr compares equal to null in Unity.
        Assert.True(Host.RunUntil(() => GameObject.Find("map_item_Soldier") != null, 4));
        Assert.True(Host.RunUntil(() => wave1.All(e => e == null), 3));

        Assert.True(Host.RunUntil(() => Text("battle/wave_text") == "Wave 2", 8));
        // The second wave brings three enemies.
        Assert.True(Host.RunUntil(() => Enemies().Count == 3, 3));
        // A fall is no kill: no reward; and 1.5 s later the combo starts again.
        Chr faller = Enemies()[0];
        // Dropping an enemy to y -25 kills it as a fall. The next 1.5 s lets the combo lapse
        // before the next SpinKill.
        faller.transform.position = new Vector3(0, -25, 0);
        Assert.True(Host.RunUntil(() => !faller.IsAlive, 1));
        Host.Run(1.5f);
        SpinKill(pl);
        // A soldier (1) and the brute (2), the exp enemy whose soul orbs fly to the player.
        Assert.Equal(5, GameVar.GetExpCount.Get());
        Assert.True(Host.RunUntil(() => Shown("result"), 12));
        Assert.True(GameVar.GetSoulCount.Get() > 0);
        // The result adds the battle's soul count on top of the 40 held before it, and the HUD
        // shows the total.
        Assert.Equal(40 + GameVar.GetSoulCount.Get(), DataManager.Player.SoulCount.Get());
        Assert.Equal("x" + DataManager.Player.SoulCount.Get(), Text("battle/soul_text"));
    }

    [Fact]
    public void LastWaveOverThreeReleasesTheRestAsEnemiesFall()
    {
        // The forest's wave list is edited in place to four e001 entries. The finally block puts
        // the old value back even when an assertion fails.
        Dictionary<string, string> forest = DataManager.LoadTable("map")[0];
        string waves = forest["Waves"];
        forest["Waves"] = "e001,e001,e001,e001";
        try
        {
            Chr pl = StartBattle(0, "spin");
            // Only three of the four enemies are out at once. Killing them releases the last one,
            // and because it is still alive after 10 s, no result appears.
            Assert.Equal(3, Enemies().Count);
            SpinKill(pl);
            Assert.Single(Enemies());
            Host.Run(10);
            Assert.False(Shown("result"));
        }
        finally
        {
            forest["Waves"] = waves;
        }
    }

    [Fact]
    public void PlayerDeathOffersContinueByAdWithRetryThenGameOver()
    {
        Chr pl = StartBattle();
        // At 1 HP, the wave's enemies kill the player within 10 s, and the death screen shows
        // under the continue offer.
        pl.CurrentHP = 1;
        Assert.True(Host.RunUntil(() => !pl.IsAlive, 10));
        Assert.True(GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled);
        Assert.True(ContinueOffered());
        // The attack button does nothing while dead and leaves the box usable.
        Layout.Click("battle/atk_bt");
        // No ad ready.
        Advertisement.TestAnswer = null;
        // With no ad answer, OK reports a failure, and OK on that message brings the continue
        // offer back.
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Assert.Equal(MsgLib.Get("home/ads_failed"), Text("msgbox/text"));
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Assert.True(ContinueOffered());
        // A skipped ad reports a cancel; "no" on that message returns to the offer rather than
        // ending the game.
        Advertisement.TestAnswer = ShowResult.Skipped;
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Host.Frame();
        Assert.Equal(MsgLib.Get("home/ads_cancel"), Text("msgbox/text"));
        Assert.True(Layout.Click("msgbox/no_bt"));
        Assert.True(ContinueOffered());
        // A failed ad shows the same failure text as a missing ad.
        Advertisement.TestAnswer = ShowResult.Failed;
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Host.Frame();
        Assert.Equal(MsgLib.Get("home/ads_failed"), Text("msgbox/text"));
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Assert.True(ContinueOffered());
        // Only a finished ad revives the player, at full HP with a full bar and with the death
        // screen off.
        Advertisement.TestAnswer = ShowResult.Finished;
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Assert.True(Host.RunUntil(() => pl.IsAlive, 2));
        Assert.Equal(pl.Status.HP, pl.CurrentHP);
        Assert.Equal(200, GUIHelper.GetObj<UISprite>("battle/hp_bar").width);
        Assert.False(GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled);

        // The second death is declined with "no", which goes home, ends the battle state and
        // leaves the saved stage at 0.
        pl.CurrentHP = 1;
        Assert.True(Host.RunUntil(() => !pl.IsAlive, 10));
        Assert.True(ContinueOffered());
        Assert.True(Layout.Click("msgbox/no_bt"));
        Assert.True(Host.RunUntil(() => SceneManager.LoadedLog.Contains("home"), 3));
        Assert.False(GameVar.IsActive);
        Assert.Equal(0, DataManager.GetCurrentStage());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ResultLevelsUpComparesLootOffersSoulBonusAndSavesNextStage(bool equipAndAd)
    {
        // The volcano: a fire stage, which offers the soul bonus.
        Chr pl = StartBattle(1, "spin");
        // The first SpinKill clears wave one; after waiting for the three enemies of wave two, the
        // second SpinKill clears them and the result follows.
        SpinKill(pl);
        Assert.True(Host.RunUntil(() => Enemies().Count == 3, 14));
        SpinKill(pl);
        Assert.True(Host.RunUntil(() => Shown("result"), 12));
        // 300 in all: 20 steps of 15 reach 100, then 200 on the last step exactly.
        GameVar.GetExpCount.Add(295);
        Assert.True(Host.RunUntil(() => Shown("result/levelup"), 1));
        Assert.True(Host.RunUntil(() => Text("result/levelup/lv_circle/Label") == "3"
            && Text("result/levelup/bar_back/exp_text") == "0/300", 8));
        // The loot stops the clip on its buttons.
        Assert.True(Host.RunUntil(() => Text("result/inventory/equip_light/equip_title") != "" && UICamera.list[0].useMouse, 4));
        Equip loot = DataManager.GetResultEquip();
        Equip before = DataManager.Player.Status.Equip.Get(loot.Type);
        Assert.Equal(loot.Name, Text("result/inventory/equip_light/equip_title"));
        List<string> rows = GUIHelper.GetObj("result/inventory/status_table").GetComponentsInChildren<UILabel>()
            .Where(l => l.name == "LabelValue").Select(l => l.text).ToList();
        // A row value carrying the [00FF00] colour code marks a gain over the worn item, and the
        // no-difference notice stays hidden.
        Assert.Contains(rows, r => r.Contains("[00FF00]"));
        Assert.False(Shown("result/inventory/status_not_diff"));
        string choice = equipAndAd ? "equip" : "drop";
        // The Theory runs once with equip and once with drop, and the chosen button's particle
        // effect must show.
        Assert.True(Layout.Click("result/inventory/bottom_bar/button_" + choice));
        Assert.True(Shown("result/inventory/bottom_bar/Particle_" + choice));

        // Seed 10 draws 95 first: above 60, the bonus is offered.
        Random.InitState(10);
        Advertisement.TestAnswer = equipAndAd ? ShowResult.Finished : null;
        int souls = DataManager.Player.SoulCount.Get();
        int got = GameVar.GetSoulCount.Get();
        string offer = string.Format(MsgLib.Get("battle/result_soul_bonus"), got, got * 2);
        Assert.True(Host.RunUntil(() => Text("msgbox/text") == offer && Shown("msgbox") && UICamera.list[0].useMouse, 4));
        Assert.True(Layout.Click("msgbox/ok_bt"));
        Assert.True(Host.RunUntil(() => SceneManager.LoadedLog.Contains("home"), 4));
        // LoadGame rereads the saved data. Stage 1 is saved as the cleared step to 2, along with
        // level 3 and the exp spent down to 0.
        DataManager.LoadGame();
        Assert.Equal(2, DataManager.GetCurrentStage());
        Assert.Equal(3u, DataManager.Player.Status.Lv);
        Assert.Equal(0, DataManager.Player.ExpCount.Get());
        // A finished ad adds the battle's souls once more, so the saved total is souls + got. A
        // missing ad adds nothing.
        Assert.Equal(souls + (equipAndAd ? got : 0), DataManager.Player.SoulCount.Get());
        // With drop, the slot keeps the item worn before, which may be none; the ?. operators let
        // an empty slot compare as null.
        Assert.Equal((equipAndAd ? loot : before)?.Key, DataManager.Player.Status.Equip.Get(loot.Type)?.Key);
    }

    [Fact]
    public void ResultWithNoBonusOfferStillShowsTheAd()
    {
        // The volcano offers the bonus only when the draw is above 60; seed 1 draws less.
        StartBattle(1);
        GameResultScript result = GUIHelper.GetObj("result").GetComponent<GameResultScript>();
        Random.InitState(1);
        // BonusCheck and GoBackHome are called directly, without going through a battle.
        result.BonusCheck();
        result.GoBackHome();
        // Home waits for the ad's answer.
        Assert.DoesNotContain("home", SceneManager.LoadedLog);
        // Home loads only on the frame after the ad's answer.
        Host.Frame();
        Assert.Contains("home", SceneManager.LoadedLog);
    }

    [Fact]
    public void DamageSparesItsGroupHoldsHitWindowAndKillsAtExactlyZero()
    {
        Chr pl = StartBattle();
        List<Chr> enemies = Enemies();
        Chr en = enemies[0];
        en.Status.Def = new AttributeValue(1);
        AttributeValue atk = AttributeValue.Parse("Phy=40", 0);
        // A character of the same group takes no damage: Damage returns false and HP stays full.
        Assert.False(enemies[1].Damage(en, en, atk, null));
        Assert.Equal(enemies[1].Status.HP, enemies[1].CurrentHP);
        Assert.True(en.Damage(pl, pl, atk, null));
        // A second hit right after the first is refused. After 0.35 s of play the next hit is
        // accepted.
        Assert.False(en.Damage(pl, pl, atk, null));
        Host.Run(0.35f);
        // The next hit deals 40 plus the next random 0..9.
        Random.InitState(1);
        // Reseeding before both the setup and the hit makes the hit draw the same number, so the
        // damage equals the HP exactly. The HP lands on 0, and 0 counts as dead.
        en.CurrentHP = 40 + Random.Range(0, 10);
        Random.InitState(1);
        Assert.True(en.Damage(pl, pl, atk, null));
        Assert.Equal(0, en.CurrentHP);
        Assert.False(en.IsAlive);
    }

    [Fact]
    public void SetShaderHashGoesBackToTheShaderBefore()
    {
        Layout.Reset();
        Chr chr = ((GameObject)Object.Instantiate(Resources.Load("model/empty"))).GetComponent<Chr>();
        chr.Init(0, 0, true, Vector3.zero, Vector3.forward, DataManager.Player.Status.ToBinary());
        string first = chr.Renderers[0].material.shader.name;
        Color firstColor = chr.Renderers[0].material.color;
        // Each named shader is stacked and "#" steps back one. After Glow then Ice, the first "#"
        // restores Glow with its red colour, and the second restores the shader and colour from
        // before Glow.
        chr.SetShader("Glow", Color.red);
        chr.SetShader("Ice", Color.gray);
        chr.SetShader("#", Color.white);
        Assert.Equal("Glow", chr.Renderers[0].material.shader.name);
        Assert.Equal(Color.red, chr.Renderers[0].material.color);
        chr.SetShader("#", Color.white);
        Assert.Equal(first, chr.Renderers[0].material.shader.name);
        Assert.Equal(firstColor, chr.Renderers[0].material.color);
    }
}
