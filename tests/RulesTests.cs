using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Characters;
using Characters.Action;
using Data;
using Data.CoolTime;
using MELLAZO.Effect;
using UnityEngine;
using Xunit;
using EquipType = Characters.ChrEquipStatus.EquipType;

public class RulesTests
{
    // Records the steps that reach it (RemoveEff needs nothing else).
    class Recorder : IActionSender
    {
        public string Log = "";

        public Chr GetActorChr() => null;
        public GameObject GetModel() => null;
        public GameObject GetGameObject() => null;
        public void RemoveEff(string key) => Log += key;

        public void AddEff(string key, EffObj eff)
        {
        }
    }

    static List<ActionElement> Steps(params (float time, string key)[] steps)
    {
        return steps.Select(s => new ActionElement { Time = s.time, Type = "RemoveEff", Args = new[] { s.key } }).ToList();
    }

    static string Show(object value)
    {
        return value is ChrEquipStatus e
            ? string.Join(",", ChrEquipStatus.Types.Select(t => e.Get(t)?.Key ?? "-"))
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void DamageSumsAttackTimesDefenceMultiplierPerAttribute()
    {
        Layout.Reset(false);
        AttributeValue def = DataManager.GetChrStatus("e003", "e1").Def;   // Ice 0.5, Fire 1.5, others 1
        AttributeValue atk = AttributeValue.Parse("Phy=10 Fire=20 Ice=10", 0);
        Assert.Equal(10 + 30 + 5, AttributeValue.GetDamagePoint(atk, def));
        // With status multipliers as a hit applies them: attack x1.5, defence x1.3.
        Assert.Equal(45 * 1.5f * 1.3f, AttributeValue.GetDamagePoint(atk * 1.5f, def * 1.3f), 3);
    }

    [Fact]
    public void EquipDiffGivesChangeAndNewValuePerAttribute()
    {
        Layout.Reset(false);
        Dictionary<string, float[]> diff = Equip.Diff(DataManager.GetEquip("sword"), DataManager.GetEquip("fire_sword"));
        Assert.Equal(14, diff.Count);
        Assert.Equal(new[] { -2f, 8f }, diff["AtkPhy"]);
        Assert.Equal(new[] { 12f, 12f }, diff["AtkFire"]);
        Assert.Equal(new[] { 0f, 1f }, diff["DefDark"]);
        // "empty" stands for a free slot: attack 0, defence 1.
        diff = Equip.Diff(DataManager.GetEquip("empty"), DataManager.GetEquip("red_armor"));
        Assert.Equal(new[] { -0.25f, 0.75f }, diff["DefFire"]);
        Assert.Equal(new[] { 0f, 0f }, diff["AtkPhy"]);
    }

    [Fact]
    public void StatusBytesRoundTripEveryFieldAndEquipmentSlot()
    {
        Layout.Reset(false);
        var status = new ChrStatus
        {
            Name = "n", ModelKey = "m", GraphicKey = "g", AI = "e1", Lv = 7, HP = 1.5f, MP = 2.5f, Speed = 3.5f,
            Scale = 4.5f, OffsetY = 5.5f, SoulRate = 6.5f, IsDamageNoWait = true,
            Atk = AttributeValue.Parse("Phy=1 Fire=2 Ice=3 Thunder=4 Poison=5 Holy=6 Dark=7", 0),
            Def = AttributeValue.Parse("Phy=0.1 Fire=0.2 Ice=0.3 Thunder=0.4 Poison=0.5 Holy=0.6 Dark=0.7", 1),
            Skill1 = "s1", Skill2 = "s2", Skill3 = "s3", AtkSkill = "a", DamageSkill = "d", DedSkill = "x",
            FallDedSkill = "f", ExtinctionSkill = "e",
        };
        status.Equip.Add(DataManager.GetEquip("axe"), EquipType.Weapon);
        status.Equip.Add(DataManager.GetEquip("helmet"), EquipType.Head);
        status.Equip.Add(DataManager.GetEquip("red_armor"), EquipType.Body);
        var copy = new ChrStatus(status.ToBinary());
        var blank = new ChrStatus();
        foreach (var field in typeof(ChrStatus).GetFields())
        {
            Assert.NotEqual(Show(field.GetValue(blank)), Show(field.GetValue(status)));
            Assert.Equal(Show(field.GetValue(status)), Show(field.GetValue(copy)));
        }
        Assert.Same(DataManager.GetEquip("axe"), copy.Equip.Get(EquipType.Weapon));
        Assert.Equal(ChrEquipStatus.Types, copy.Equip.GetAll().Keys.OrderBy(t => t));
        Assert.Null(copy.Equip.Get(EquipType.Accessory));
    }

    [Fact]
    public void SaveThenLoadGivesTheSavedPlayer()
    {
        Layout.Reset(false);
        Assert.False(DataManager.IsSavePath());
        DataManager.NewGame();
        Assert.True(DataManager.IsSavePath());
        PlayerData player = DataManager.Player;
        player.SoulCount.Add(1234);
        player.ExpCount.Add(56);
        player.Status.Lv = 3;
        player.Skills.Add("spin", true);
        player.Status.Skill1 = "spin";
        player.Status.Equip.Add(DataManager.GetEquip("red_armor"), EquipType.Body);
        DataManager.SetNextStage();
        DataManager.SetBonusChanceChestOff();
        DataManager.SetReviewFlag();
        DataManager.SaveGame();
        byte[] saved = player.ToBinary();
        player.SoulCount.Add(1);
        DataManager.LoadGame();
        Assert.NotSame(player, DataManager.Player);
        Assert.Equal(saved, DataManager.Player.ToBinary());
        Assert.Equal(1234, DataManager.Player.SoulCount.Get());
        Assert.Equal("Red Armor", DataManager.Player.Status.Equip.Get(EquipType.Body).Name);
        Assert.True(DataManager.IsReviewFlag() && !DataManager.IsBonusChanceChest() && DataManager.IsBonusChanceSoul());
        Assert.Equal(1, DataManager.GetCurrentStage());
    }

    [Fact]
    public void ExecRefusesWhileCoolingOrShortOfMpAndSpendsMp()
    {
        Layout.Reset(false);
        UISprite over = new GameObject("over").AddComponent<UISprite>();
        UISprite icon = new GameObject("icon").AddComponent<UISprite>();
        Chr player = new GameObject("player").AddComponent<Chr>();
        player.CurrentMP = 30;
        var cool = new CoolTimeManager();
        cool.Add(new CoolTimeData(over, icon));
        cool.SetPlayer(player);
        cool.Set(0, 1, 20);
        Assert.True(cool.Exec(0));
        Assert.Equal(10, player.CurrentMP);
        Assert.False(cool.Exec(0));
        Host.Frame(0.25f);
        cool.Update();
        Assert.True(over.enabled);
        Assert.Equal(75, over.height);
        for (int i = 0; i < 3; i++)
        {
            Host.Frame(0.25f);
            cool.Update();
        }
        Assert.False(over.enabled);
        Assert.False(cool.Exec(0));
        cool.Refresh();
        Assert.Equal(Color.gray, icon.color);
        player.CurrentMP = 20;
        cool.Refresh();
        Assert.Equal(Color.white, icon.color);
        Assert.True(cool.Exec(0));
        Assert.Equal(0, player.CurrentMP);
    }

    [Fact]
    public void ActionStepsFallDueByTheirTimeScaledBySpeed()
    {
        Layout.Reset(false);
        var sender = new Recorder();
        var actions = new ActionController(sender);
        int completed = 0;
        actions.OnComplete += () => completed++;
        actions.AddAction(Steps((0, "a"), (0.5f, "b"), (1, "c")), sender);
        Host.Frame(0.25f);
        actions.Update();
        Assert.Equal("a", sender.Log);
        actions.AddAction(Steps((0.5f, "x")), sender);   // its clock starts now
        Host.Frame(0.25f);
        actions.Update();
        Assert.Equal("ab", sender.Log);
        Host.Frame(0.25f);
        actions.Update(2);                                 // both clocks gain 0.5
        Assert.Equal("abcx", sender.Log);
        Assert.False(actions.IsActive);
        Assert.Equal(1, completed);
        actions.AddAction(Steps((0, "d"), (1, "e")), sender);
        actions.AddAction(Steps((0, "f")), sender, true);  // drops d and e
        Host.Frame(0.25f);
        actions.Update();
        Assert.Equal("abcxf", sender.Log);
        Assert.Equal(2, completed);
    }

    [Fact]
    public void StatusEffectOfEqualPriorityReplacesAndUndoesLowerIsDropped()
    {
        Layout.Reset();
        var chr = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("model/empty"))).GetComponent<Chr>();
        chr.Init(0, 0, true, Vector3.zero, Vector3.forward, DataManager.Player.Status.ToBinary());
        Material material = chr.Renderers[0].material;
        string plain = material.shader.name;
        Animation anim = chr.GetModel().GetComponent<Animation>();
        chr.AddStatusAddEff("slow");                       // 4 s: speed 0.5, shader Ice
        Host.Run(1);
        Assert.Equal("Ice", material.shader.name);
        chr.AddStatusAddEff("slow");                       // the first is undone, a new 4 s starts
        Host.Run(3.5f);
        Assert.Equal("Ice", material.shader.name);
        Assert.Equal(0.5f, anim["idle"].speed);
        Host.Run(1);
        Assert.Equal(plain, material.shader.name);
        Assert.Equal(1f, anim["idle"].speed);
        Dictionary<string, string> row = DataManager.LoadTable("status_effects").First(r => r["Key"] == "atk_up");
        chr.AddStatusAddEff("atk_up");                     // 10 s: attack x1.5
        Assert.Equal(1.5f, chr.StatusEff.Atk);
        Host.Run(6);
        try
        {
            row["Priority"] = "0";
            chr.AddStatusAddEff("atk_up");                 // lower: dropped, the first still ends at 10 s
        }
        finally
        {
            row["Priority"] = "1";
        }
        Host.Run(4.5f);
        Assert.Equal(1f, chr.StatusEff.Atk);
    }

    [Fact]
    public void StagesAdvancePerModeAndMapsComeFromData()
    {
        Layout.Reset();
        DataManager.SetBattleMode(DataManager.BattleMode.Arena);
        DataManager.SetNextStage();
        DataManager.SetNextStage();
        DataManager.SetBattleMode(DataManager.BattleMode.Colosseum);
        DataManager.SetNextStage();
        Assert.Equal(2, DataManager.GetCurrentStage());
        Assert.Equal(1, DataManager.GetColosseumStage());
        DataManager.SetCurrentStage();
        Assert.Equal("map_colosseum", DataManager.CurrentMapInfo.SceneName);
        Assert.Equal(new[] { "e004", "e004" }, DataManager.CurrentMapInfo.WaveList[1]);
        DataManager.SetBattleMode(DataManager.BattleMode.Arena);
        DataManager.SetCurrentStage();
        MapInfo map = DataManager.CurrentMapInfo;
        Assert.Equal("map_snow", map.SceneName);
        Assert.Equal(AttributeValue.AttrType.Ice, DataManager.GetCurrentStageAttrType());
        Assert.Equal(new[] { new[] { "e003", "e001" }, new[] { "e003", "e003", "e001" } }, map.WaveList);
        DataManager.SetNextStage();
        DataManager.SetCurrentStage();
        Assert.Equal("map_forest", DataManager.CurrentMapInfo.SceneName);
        Assert.Equal(AttributeValue.AttrType.Phy, DataManager.GetCurrentStageAttrType());
    }
}
