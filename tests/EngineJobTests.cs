using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;
using static Example.Build;

/// <summary>Small scripts that rest on the engine: switching, contacts, drawn points, effects.</summary>
public class EngineJobTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this reset runs before each one.
    /// </summary>
    public EngineJobTests()
    {
        Host.Reset();
    }

    [Fact]
    public void SwitchObjShowsOneChildInTurnAndBlinksASingleChild()
    {
        GameObject group = Obj("Group");
        GameObject[] children = { Obj("A", group), Obj("B", group), Obj("C", group) };
        GameObject single = Obj("Single");
        GameObject only = Obj("Only", single);
        Sc_SwitchObj three = Obj("Switch3").Add<Sc_SwitchObj>();
        three.switchGroup = group;
        three.switchTime = 0.5f;
        Sc_SwitchObj one = Obj("Switch1").Add<Sc_SwitchObj>();
        one.switchGroup = single;

        // Expected trace with switchTime 0.5: after the first frame A is hidden and B and C are
        // shown. After 0.5 s, B is hidden too and only C is shown. After another 0.5 s, only A is
        // shown. Meanwhile the lone child of a one-child group alternates between hidden and shown
        // at each step.
        Host.Frame();
        Assert.Equal(new[] { false, true, true }, System.Array.ConvertAll(children, c => c.activeSelf));
        Assert.False(only.activeSelf);
        Host.Seconds(0.5f);
        Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(children, c => c.activeSelf));
        Assert.True(only.activeSelf);
        Host.Seconds(0.5f);
        Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(children, c => c.activeSelf));
        Assert.False(only.activeSelf);
    }

    [Fact]
    public void CollisionDetectFollowsListedTagsOnlyAfterSetTagList()
    {
        GameObject player = Obj("Player");
        Box(player, 1f, 1f, true);
        Sc_CollisionDetect detect = player.Add<Sc_CollisionDetect>();
        GameObject target = Obj("Target", null, 5f, 0f);
        target.tag = "Target";
        Box(target);
        GameObject other = Obj("Other", null, -5f, 0f);
        Box(other);

        // Touching the tagged Target before any tag list is set must register no contact.
        player.transform.position = new Vector3(5f, 0f, 0f);
        Host.Frame();
        Assert.False(detect.IsCollision());

        detect.SetTagList(new List<string> { "Target" });
        // The player moves away for one frame and then back, so the next contact with Target is a
        // fresh enter rather than a continuing stay.
        player.transform.position = Vector3.zero;
        Host.Frame();
        player.transform.position = new Vector3(5f, 0f, 0f);
        Host.Frame();
        Assert.True(detect.IsEnter());
        Host.Frame();
        Assert.True(detect.IsStay());
        Assert.Same(target, detect.CollisionObj());

        // Leaving Target sets the out state and OutObj, and CollisionObj still names the object
        // that was left.
        player.transform.position = Vector3.zero;
        Host.Frame();
        Assert.True(detect.IsOut());
        Assert.Same(target, detect.OutObj());
        Assert.Same(target, detect.CollisionObj());

        // With the enter and stay flags cleared, two frames on the untagged Other still report no
        // collision, because Other is not in the tag list.
        detect.SetEnterState(false);
        detect.SetStayState(false);
        player.transform.position = new Vector3(-5f, 0f, 0f);
        Host.Frame(2);
        Assert.False(detect.IsCollision());
    }

    [Fact]
    public void DrawPointPlacesPointsWithinTheDistanceRangeHidesThemInLineModeAndRemovesTheirLinePositions()
    {
        Obj("UI Root").transform.localScale = Vector3.one * 0.0025f;
        GameObject point = Obj("Point");
        point.SetActive(false);
        GameObject drawer = Obj("Drawer", GameObject.Find("UI Root"));
        drawer.Add<LineRenderer>();
        Sc_DrawPoint draw = drawer.Add<Sc_DrawPoint>();
        draw.pointObj = point;
        Host.Frame();

        // Only the first two points are kept. The point at 0.12 lies only 0.02 from the last kept
        // point at 0.1, and 0.5 lies 0.4 from it, so both fall outside the accepted distance
        // range.
        draw.AddPoint(Vector3.zero);
        draw.AddPoint(new Vector3(0.1f, 0f, 0f));
        draw.AddPoint(new Vector3(0.12f, 0f, 0f));
        draw.AddPoint(new Vector3(0.5f, 0f, 0f));
        Assert.Equal(2, draw.GetPointCount());
        LineRenderer line = drawer.GetComponent<LineRenderer>();
        Assert.Equal(new Vector3(0.1f, 0f, 0f), line.GetPosition(1));
        GameObject second = draw.GetPointInfo(1).Value.obj;
        Assert.Equal(new Vector3(0.1f, 0f, 0f), second.transform.position);
        // The point copy sits under the scaled UI Root, and the test expects a local scale of 0.25
        // on each axis.
        Assert.Equal(Vector3.one * 0.25f, second.transform.localScale);

        // Line mode is expected to leave the LineRenderer enabled and hide the point objects.
        draw.ChangeLineMode();
        Assert.True(line.enabled);
        Assert.False(second.activeSelf);

        GameObject first = draw.GetPointInfo(0).Value.obj;
        // The removed point's object is gone after a frame. The remaining point shifts to index 0,
        // and its position becomes line position 0.
        draw.RemovePointByIndex(0);
        Host.Frame();
        Assert.Equal(1, draw.GetPointCount());
        Assert.True(first == null);
        Assert.Same(second, draw.GetPointInfo(0).Value.obj);
        Assert.Equal(new Vector3(0.1f, 0f, 0f), line.GetPosition(0));
        // The new point at 0.2 lies 0.1 from the point at 0.1, so it is kept. Removing the first
        // point by ref leaves 0.2 at line position 0.
        draw.AddPoint(new Vector3(0.2f, 0f, 0f));
        PointInfo kept = draw.GetPointInfo(0).Value;
        draw.RemovePoint(ref kept);
        Assert.Equal(new Vector3(0.2f, 0f, 0f), line.GetPosition(0));
    }

    [Fact]
    public void ActiveEffectSpawnsATenthScaleCopyThatGoesAfterOnePlay()
    {
        Sounds(Obj("SoundManager"), 0);
        GameObject effect = Obj("Spark");
        effect.Add<Animator>();
        effect.transform.localScale = Vector3.one * 3f;
        GameObject owner = Obj("Owner", null, 2f, 1f);
        Sc_AnimationEventController controller = owner.Add<Sc_AnimationEventController>();
        controller.effectObj = effect;

        // The copy is expected at the owner's position (2, 1, 0) with scale 0.1, even though the
        // source effect is scaled by 3.
        controller.ActiveEffect();
        GameObject copy = GameObject.Find("Spark(Clone)");
        Assert.Equal(new Vector3(2f, 1f, 0f), copy.transform.position);
        Assert.Equal(Vector3.one * 0.1f, copy.transform.localScale);
        // The copy still exists at 0.9 s and is gone by 1.1 s, while the source effect object
        // survives.
        Host.Seconds(0.9f);
        Assert.True(copy != null);
        Host.Seconds(0.2f);
        Assert.True(copy == null);
        Assert.True(effect != null);
    }
}
