/*
 * Tests effect, text and countdown components one at a time. Each test clears the scene with
 * Host.Reset and builds bare objects from a one-line layout string: a name, components with field
 * values, and an optional @x;y;z position. It then steps time with Host.Frame or Host.Run and
 * asserts on transforms, materials and meshes. Roots finds spawned clones by name among the
 * scene's root objects. Centre and Uv read one slot's four-vertex quad from a SpriteText3D mesh,
 * so the text tests can check layout and glyph cells per character.
 */
using System;
using System.Linq;
using MELLAZO;
using MELLAZO.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ComponentTests
{
    static GameObject[] Roots(string name)
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == name).ToArray();
    }

    // Each removes its object once its time (0.5 s) is past.
    [Theory]
    [InlineData("e EffDestroyTimer(Min=0.5,Max=0.5)")]
    [InlineData("e EffLifeTimer(LifeTime=0.5)")]
    [InlineData("e Animation(clips=fade:0.5) DestoryAnimEndBehaviour")]
    public void TimedEffectsDestroyTheirObject(string layout)
    {
        Host.Reset();
        GameObject go = Host.Build(layout);
        // The object must still exist at 0.4 s and be gone by 0.6 s, bracketing its 0.5 s
        // lifetime.
        Host.Run(0.4f);
        Assert.True(go != null);
        Host.Run(0.2f);
        Assert.True(go == null);
    }

    [Fact]
    public void EffColliderSpawnsOncePerEntryThenGoes()
    {
        Host.Reset();
        // The wall's default unit box reaches from z 0 to z 1, so the trigger sphere at z 0
        // touches it on the first physics step.
        GameObject go = Host.Build("e SphereCollider(isTrigger=true) Rigidbody(isKinematic=true) EffCollider(EnterPrefab=eff/burn,IsEnterDestroy=true,DestroyTimer=0.5) @0;1;0");
        Host.Build("wall BoxCollider @0;1;0.5");
        Host.Run(0.25f);
        GameObject[] spawned = Roots("burn(Clone)");
        Assert.Single(spawned);
        // The burn spawns at the effect's own position rather than at the wall.
        Assert.True(spawned[0].transform.position == new Vector3(0, 1, 0));
        Assert.True(go != null);
        // At 0.6 s in all, the 0.5 s destroy timer that started on entry has run out.
        Host.Run(0.35f);
        Assert.True(go == null);
        // Below the ground: one entry, not one a frame.
        Host.Build("low EffCollider(EnterPrefab=eff/burn) @0;-1;0");
        Host.Run(0.1f);
        Assert.Equal(2, Roots("burn(Clone)").Length);
    }

    [Fact]
    public void StartComponentsApplyTheirDrawOnce()
    {
        Host.Reset();
        GameObject scaled = Host.Build("s EffScale(Min=2,Max=3)");
        GameObject turned = Host.Build("t EffRotation(Min=0;90;90,Max=0;90;90)");
        GameObject pushed = Host.Build("f Rigidbody(useGravity=false) EffForce(ExplosionPosMin=1;2;3,ExplosionPosMax=1;2;3)");
        // Two frames of 0.5 s each: the second shows that the velocity, with gravity off, is not
        // pushed again.
        Host.Frame(0.5f);
        Vector3 pushedOnce = pushed.GetComponent<Rigidbody>().velocity;
        Host.Frame(0.5f);
        Vector3 s = scaled.transform.localScale;
        Assert.True(s.x >= 2 && s.x <= 3 && s.y == s.x && s.z == s.x);
        // Z turns first: right goes up, and the Y turn leaves up where it is.
        Assert.True(turned.transform.rotation * Vector3.right == Vector3.up);
        Assert.True(pushedOnce != Vector3.zero && pushed.GetComponent<Rigidbody>().velocity == pushedOnce);
    }

    [Fact]
    public void MaterialComponentsPushTheirValuesEachFrame()
    {
        Host.Reset();
        GameObject item = Host.Build("i MeshRenderer EffItemShaderController(Color=1;0.5;0.5;1,AddColor=0.5;1;1;1)");
        GameObject dissolve = Host.Build("d MeshRenderer DissolveController(SliceAmount=0.4,BurnSize=0.1)");
        Host.Frame();
        Material m = item.GetComponent<Renderer>().material;
        // The material colour is Color times AddColor, component by component: (1, 0.5, 0.5, 1) ×
        // (0.5, 1, 1, 1) = (0.5, 0.5, 0.5, 1).
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), m.GetColor("_Color"));
        item.GetComponent<MELLAZO.Effect.EffItemShaderController>().AddColor = new Color(1, 1, 0, 0.5f);
        Host.Frame();
        // A new AddColor is picked up on the next frame: (1, 0.5, 0.5, 1) × (1, 1, 0, 0.5) = (1,
        // 0.5, 0, 0.5).
        Assert.Equal(new Color(1, 0.5f, 0, 0.5f), m.GetColor("_Color"));
        m = dissolve.GetComponent<Renderer>().material;
        Assert.Equal(0.4f, m.GetFloat("_SliceAmount"));
        Assert.Equal(0.1f, m.GetFloat("_BurnSize"));
    }

    [Fact]
    public void EffLineFillsTheGapAndDropsTheOldestPoints()
    {
        Host.Reset();
        GameObject go = Host.Build("e LineRenderer EffLine(MinDist=1,Gap=0,Vibration=0,RemoveTime=0.5,RemoveCount=2)");
        LineRenderer line = go.GetComponent<LineRenderer>();
        // Positions are rounded to 4 decimals so that float noise from the interpolation does not
        // break the exact comparison.
        Func<double[]> xs = () => Enumerable.Range(0, line.positionCount).Select(i => Math.Round(line.GetPosition(i).x, 4)).ToArray();
        Host.Frame();
        go.transform.position = new Vector3(2.5f, 0, 0);
        Host.Frame();
        // The start point, then ceil(2.5 / 1) points at t = 0, 0.4, 0.8 of the way.
        Assert.Equal(new[] { 0, 0, 1, 2.0 }, xs());
        Host.Run(0.5f);
        // After RemoveTime of 0.5 s, the RemoveCount of 2 oldest points is dropped, leaving 1 and
        // 2.
        Assert.Equal(new[] { 1, 2.0 }, xs());
    }

    [Fact]
    public void EffPrefabEmitterSpawnsCeilOfItsDrawPerPeriod()
    {
        Host.Reset();
        Host.Build("e EffPrefabEmitter(EmitTime=0.11,EmitNum=2.3;2.3,PosMin=0;1;0,PosMax=0;1;0,Prefab=eff/burn) @5;0;0");
        // At 0.1 s the 0.11 s period has not passed, so nothing has spawned yet.
        Host.Run(0.1f);
        Assert.Empty(Roots("burn(Clone)"));
        Host.Run(0.05f);
        GameObject[] spawned = Roots("burn(Clone)");
        // A draw of 2.3 rounds up to 3 clones, each at the emitter's (5, 0, 0) plus the fixed (0,
        // 1, 0) offset.
        Assert.Equal(3, spawned.Length);
        Assert.All(spawned, g => Assert.True(g.transform.position == new Vector3(5, 1, 0)));
    }

    static Vector3 Centre(SpriteText3D text, int slot)
    {
        Vector3[] v = text.GetComponent<MeshFilter>().mesh.vertices;
        // Vertices 0 and 2 are opposite corners of the slot's quad, so their mean is its centre.
        return (v[slot * 4] + v[slot * 4 + 2]) / 2;
    }

    // Top-left and bottom-right UV of a slot's quad.
    static float[] Uv(SpriteText3D text, int slot)
    {
        Vector2[] uv = text.GetComponent<MeshFilter>().mesh.uv;
        // Reads vertex 2 (top-left) before vertex 0 (bottom-right) and rounds each value to 4
        // decimals.
        return new[] { uv[slot * 4 + 2].x, uv[slot * 4 + 2].y, uv[slot * 4].x, uv[slot * 4].y }.Select(f => (float)Math.Round(f, 4)).ToArray();
    }

    [Fact]
    public void SpriteTextBreaksLinesAndCentresOnTheWidestLine()
    {
        Host.Reset();
        const float w = 0.01f, h = 0.013f;
        SpriteText3D left = SpriteText3D.Create("l", 5, 0, SpriteText3D.ALIGN_LEFT, 1, Color.white, SpriteText3D.Font.Font1, "ab\ncd");
        SpriteText3D centre = SpriteText3D.Create("c", 5, 0, SpriteText3D.ALIGN_CENTER, 1, Color.white, SpriteText3D.Font.Font1, "ab\ncd");
        SpriteText3D wide = SpriteText3D.Create("w", 10, 0, SpriteText3D.ALIGN_CENTER, 1, Color.white, SpriteText3D.Font.Font1);
        // Quads 2w wide advance 1.5w; after the newline's slot the next line starts under the first.
        float[] expected = { w, 0, 2.5f * w, 0, w, -2 * h, 2.5f * w, -2 * h };
        float[] actual = new[] { 0, 1, 3, 4 }.SelectMany(i => new[] { Centre(left, i).x, Centre(left, i).y }).ToArray();
        Assert.Equal(expected.Select(f => Math.Round(f, 5)), actual.Select(f => Math.Round(f, 5)));
        // Centred: the widest line (2) sets the start, (-2 * 1.5w - w) / 2 = -2w; with no text the capacity does.
        Assert.Equal(-w, Centre(centre, 0).x, 5);
        Assert.Equal(-w, Centre(centre, 3).x, 5);
        // With no text, the capacity of 10 sets the start: (-10 × 1.5w - w) / 2 = -8w, so the
        // first centre is -7w = -0.07.
        Assert.Equal(-0.07f, Centre(wide, 0).x, 5);
        left.SetText("ab\ncd");
        // The newline's slot shows the same cell as an unused slot in the right-aligned test, and
        // the next slot holds the second line's first glyph.
        Assert.Equal(new[] { 0.96f, 2.28f, 1f, 2.07f }, Uv(left, 2));
        Assert.Equal(new[] { 0.64f, 1.52f, 0.68f, 1.31f }, Uv(left, 3));
    }

    [Fact]
    public void SpriteTextRightAlignsIntoTheLastSlotsWithGlyphCells()
    {
        Host.Reset();
        SpriteText3D text = SpriteText3D.Create("r", 4, 0, SpriteText3D.ALIGN_RIGHT, 1, Color.white, SpriteText3D.Font.Font1);
        // Two characters in four slots, aligned right: slots 0 and 1 stay unused, and the text
        // takes slots 2 and 3.
        text.SetText("!<");
        // Unused slots show the empty cell (99); '!' is cell 0, '<' cell 27: row 1, column 2 of 25.
        Assert.Equal(new[] { 0.96f, 2.28f, 1f, 2.07f }, Uv(text, 0));
        Assert.Equal(new[] { 0.96f, 2.28f, 1f, 2.07f }, Uv(text, 1));
        Assert.Equal(new[] { 0f, 0f, 0.04f, -0.21f }, Uv(text, 2));
        Assert.Equal(new[] { 0.08f, 0.76f, 0.12f, 0.55f }, Uv(text, 3));
    }

    [Fact]
    public void CountDownTicksWholeSecondsCarryingTheRest()
    {
        Host.Reset();
        GameObject go = Host.Build("n UILabel CountDownBehaviour");
        CountDownBehaviour count = go.GetComponent<CountDownBehaviour>();
        UILabel label = go.GetComponent<UILabel>();
        // The label shows whole seconds with the fraction carried: 3.9 shows 3, 3.15 still shows
        // 3, 2.4 shows 2, and 1.9 shows 1.
        count.Count = 3.9f;
        Assert.Equal("3", label.text);
        Host.Frame(0.75f);
        Assert.Equal("3", label.text);
        Host.Frame(0.75f);
        Assert.Equal("2", label.text);
        Host.Frame(0.5f);
        Assert.Equal("1", label.text);
        // NaN is shown as "30".
        count.Count = float.NaN;
        Assert.Equal("30", label.text);
        // Set on a hidden object before its Awake: shown once it wakes.
        go = Host.Build("h ! UILabel CountDownBehaviour");
        go.GetComponent<CountDownBehaviour>().Count = 5;
        go.SetActive(true);
        Assert.Equal("5", go.GetComponent<UILabel>().text);
    }
}
