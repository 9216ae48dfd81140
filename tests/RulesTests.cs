/*
 * Checks three game rules while driving the frame clock directly. Action steps fire once their
 * list's elapsed time, scaled by the speed passed to Update, reaches each step's Time. Adding a
 * status effect whose key is already running undoes the running one and restarts it. Battle stages
 * advance separately for each mode. Each test starts from Layout.Reset, moves time with Host.Frame
 * or Host.Run, and then asserts.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Action;
using Data;
using MELLAZO.Effect;
using UnityEngine;
using Xunit;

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
        // Each tuple becomes one RemoveEff step whose only argument is the key, so a step that
        // fires appears as that key in Recorder.Log.
        return steps.Select(s => new ActionElement { Time = s.time, Type = "RemoveEff", Args = new[] { s.key } }).ToList();
    }

    [Fact]
    public void ActionStepsFallDueByTheirTimeScaledBySpeed()
    {
        Layout.Reset(false);
        var sender = new Recorder();
        var actions = new ActionController(sender);
        int completed = 0;
        actions.OnComplete += () => completed++;
        // After the first 0.25 s frame, only step a at time 0 is due; b at 0.5 and c at 1 wait.
        actions.AddAction(Steps((0, "a"), (0.5f, "b"), (1, "c")), sender);
        Host.Frame(0.25f);
        actions.Update();
        Assert.Equal("a", sender.Log);
        actions.AddAction(Steps((0.5f, "x")), sender);   // its clock starts now
        Host.Frame(0.25f);
        actions.Update();
        // The first list's clock is now 0.5, so b fires; x's clock is only at 0.25 and x waits.
        Assert.Equal("ab", sender.Log);
        Host.Frame(0.25f);
        actions.Update(2);                                 // both clocks gain 0.5
        // The first clock reaches 1.0 and fires c, while x's clock reaches 0.75, past its 0.5.
        // With both lists finished, IsActive is false and OnComplete has been counted once, not
        // once per list.
        Assert.Equal("abcx", sender.Log);
        Assert.False(actions.IsActive);
        Assert.Equal(1, completed);
        actions.AddAction(Steps((0, "d"), (1, "e")), sender);
        actions.AddAction(Steps((0, "f")), sender, true);  // drops d and e
        Host.Frame(0.25f);
        actions.Update();
        Assert.Equal("abcxf", sender.Log);
        // Replacing the pending list still ends in exactly one more completion, after f fires.
        Assert.Equal(2, completed);
    }

    [Fact]
    public void StatusEffectOfTheSameKeyReplacesAndUndoesTheRunningOne()
    {
        Layout.Reset();
        var chr = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("model/empty"))).GetComponent<Chr>();
        chr.Init(0, 0, true, Vector3.zero, Vector3.forward, DataManager.Player.Status.ToBinary());
        Material material = chr.Renderers[0].material;
        // The shader name is taken before any effect so the test can compare it after the effect
        // ends.
        string plain = material.shader.name;
        Animation anim = chr.GetModel().GetComponent<Animation>();
        chr.AddStatusAddEff("slow");                       // 4 s: speed 0.5, shader Ice
        Host.Run(1);
        Assert.Equal("Ice", material.shader.name);
        chr.AddStatusAddEff("slow");                       // the first is undone, a new 4 s starts
        // At 3.5 s after the second add, the first effect would have ended (1 + 3.5 = 4.5 s > 4
        // s), yet Ice and half speed still hold under the new 4 s.
        Host.Run(3.5f);
        Assert.Equal("Ice", material.shader.name);
        Assert.Equal(0.5f, anim["idle"].speed);
        // At 4.5 s after the second add, the shader and the idle speed are back to their values
        // from before any effect.
        Host.Run(1);
        Assert.Equal(plain, material.shader.name);
        Assert.Equal(1f, anim["idle"].speed);
    }

    // Rule: each mode counts its own stage, and the colosseum plays its own maps.
    [Fact]
    public void StagesAdvancePerMode()
    {
        Layout.Reset();
        DataManager.SetBattleMode(DataManager.BattleMode.Colosseum);
        // In colosseum mode the colosseum count goes from 0 to 1, and the current stage stays at
        // 0.
        DataManager.SetNextStage();
        Assert.Equal(0, DataManager.GetCurrentStage());
        Assert.Equal(1, DataManager.GetColosseumStage());
        // The map is then chosen from the colosseum's own list.
        DataManager.SetCurrentStage();
        Assert.Equal("map_colosseum", DataManager.CurrentMapInfo.SceneName);
    }
}
