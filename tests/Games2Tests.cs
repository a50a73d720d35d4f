using System;
using StandIn;
using UnityEngine;
using Xunit;
using static Example.Build;

/// <summary>The brain maze, the skeleton puzzle with its tray and the feeding game, played with touches.</summary>
public class Games2Tests
{
    /// <summary>
    /// These fields are reassigned by every builder and refer to the scene built most recently.
    /// </summary>
    static GameObject player, wayPoint, bulb, tray, picked, mouth, baby, germ;
    static GameObject[] slots, bones, targets, foods;
    static Sc_DrawPoint line;
    static Sc_ScrollView scroll;

    static GameObject Anim(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        return Obj(name, parent, x, y).Add<Animator>().gameObject;
    }

    static GameObject Tagged(GameObject go, string tag)
    {
        go.tag = tag;
        return go;
    }

    static bool Is(GameObject go, string state)
    {
        return go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    /// <summary>
    /// True when any SoundManager source has a clip with this name assigned, whether or not it is
    /// playing.
    /// </summary>
    static bool Heard(string clip)
    {
        return Array.Exists(GameObject.Find("SoundManager").GetComponents<AudioSource>(), s => s.clip.name == clip);
    }

    /// <summary>
    /// Converts a world x and y at z 0 into the screen point that the touch calls take.
    /// </summary>
    static Vector2 At(float x, float y)
    {
        return Host.ScreenPoint(new Vector3(x, y, 0f));
    }

    static void Maze()
    {
        GameObject fw = BaseScene("BrainMaze", 12);
        player = Tagged(Obj("Player"), "Player");
        Box(player, 0.5f, 0.5f);
        // Contact during the drag is read through the Feet child's Sc_CollisionDetect, which sits
        // on a smaller 0.2 box than the player.
        GameObject feet = Obj("Feet", player);
        Box(feet, 0.2f, 0.2f, true);
        feet.Add<Sc_CollisionDetect>();
        GameObject point = Obj("Point");
        point.SetActive(false);
        GameObject drawer = Obj("LineRender");
        drawer.Add<LineRenderer>();
        line = drawer.Add<Sc_DrawPoint>();
        line.pointObj = point;
        GameObject map = Obj("Map0", Obj("MapGroup"));
        GameObject paths = Obj("PathGroup", map);
        // The path is a wide, flat box 9 by 1 at the origin. The outline box sits at (1, 1) above
        // it, so moving up from the path runs into the outline.
        Box(Tagged(Obj("Path", paths), "Path"), 9f, 1f);
        wayPoint = Tagged(Obj("WayPoint", paths), "WayPoint");
        Box(wayPoint, 0.5f, 0.5f);
        Box(Tagged(Obj("Outline", paths, 1f, 1f), "Outline"));
        Obj("Start", map, -4f, 0f);
        // The map starts hidden, and the tests wait up to 2 s for the player to become active
        // before dragging.
        map.SetActive(false);
        bulb = Tagged(Anim("gm04_bulb", null, 4f, 0f), "Target");
        Box(bulb, 0.5f, 0.5f);
        Anim("Spark", Obj("Effect"));
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_BrainMaze>();
    }

    [Fact]
    public void MazeDrawnThroughTheWayPointToTheBulbLightsItAndOpensTheStamp()
    {
        Play.NewRun("BrainMaze", Maze);
        Assert.True(Host.RunUntil(() => player.activeSelf, 2f));
        Play.Drag(player, bulb.transform.position, 80);

        // Passing the waypoint is expected to retag it as "Path". The 80-step drag should leave
        // more than 70 drawn points.
        Assert.Equal("Path", wayPoint.tag);
        Assert.True(line.GetPointCount() > 70);
        Assert.True(Is(bulb, "gm04_bulb_on"));
        Assert.True(Is(GameObject.Find("Spark"), "gm05_effect"));
        Assert.False(player.activeSelf);
        Assert.True(Play.UntilOpen("PopupStamp"));
        Assert.True(Heard("SoundManager_7"));
    }

    [Fact]
    public void MazeOutlineTouchWalksThePlayerBackToTheLastWayPoint()
    {
        Play.NewRun("BrainMaze", Maze);
        Assert.True(Host.RunUntil(() => player.activeSelf, 2f));
        // The drag moves right in 50 steps of 0.1, from x -4 to x 1 along the path. It then moves
        // up 6 steps to y 0.6 into the outline, and holds for 2 s before releasing.
        Host.Down(Play.At(player));
        for (int i = 1; i <= 50; i++)
        {
            Host.Move(At(-4f + i * 0.1f, 0f));
        }
        for (int i = 1; i <= 6; i++)
        {
            Host.Move(At(1f, i * 0.1f));
        }
        int drawn = line.GetPointCount();
        Host.Seconds(2f);
        Host.Up();

        Assert.True(Heard("SoundManager_6"));
        // Touching the outline plays SoundManager_6 and trims at least 15 drawn points while
        // keeping at least 30. The player ends up within 0.5 of the waypoint, and the bulb stays
        // off.
        Assert.InRange(line.GetPointCount(), 30, drawn - 15);
        Assert.True(Vector2.Distance(player.transform.position, wayPoint.transform.position) < 0.5f);
        Assert.False(Is(bulb, "gm04_bulb_on"));
    }

    static void Skeleton()
    {
        GameObject fw = BaseScene("SkeltonPuzzle", 9);
        GameObject group = Obj("PuzzleTargetGroup");
        // The tray starts at (6, 3). Its three slots are spaced 2 apart downward, so at the start
        // they sit at y 3, 1 and -1.
        tray = Anim("gm05_bones_in", null, 6f, 3f);
        slots = new GameObject[3];
        bones = new GameObject[3];
        targets = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Each target shares its name with the matching bone and sits under an animated
            // outline at x -4, y = 3 - 2i (3, 1, -1). The bones are on layer 8 and tagged Piece.
            targets[i] = Tagged(Obj("bone" + i, Anim("gm05_t" + i, group, -4f, 3f - 2f * i)), "Target");
            targets[i].Add<SpriteRenderer>();
            Box(targets[i], 0.5f, 0.5f);
            slots[i] = Obj("slot" + i, tray, 0f, -2f * i);
            bones[i] = Tagged(Obj("bone" + i, slots[i]), "Piece");
            bones[i].layer = 8;
            bones[i].Add<SpriteRenderer>();
            Box(bones[i]);
        }
        GameObject view = Tagged(Obj("ScrollView", null, 6f, 0f), "Scroll");
        Box(view, 2f, 10f);
        scroll = view.Add<Sc_ScrollView>();
        scroll.slotGroup = tray.transform;
        scroll.nShowCount = 2;
        picked = Obj("PickedPiece");
        picked.Add<SpriteRenderer>();
        picked.Add<Sc_CollisionDetect>();
        Box(picked, 0.005f, 0.005f, true);
        Anim("Result");
        Obj("gm05_boneBg");
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_SkeltonPuzzle>();
    }

    static void Place(int bone, int target)
    {
        Host.Down(Play.At(bones[bone]));
        Host.Move(Play.At(targets[target]));
        Host.Move(Play.At(targets[target]));
        Host.Up();
    }

    [Fact]
    public void SkeletonTrayScrollsGlidesAndSpringsAndPlacedBonesOpenTheStampAlsoInAReplay()
    {
        Play.NewRun("SkeltonPuzzle", Skeleton);
        Sc_SceneManager.Instance.SetStampCount(4);
        Host.Seconds(1.1f);
        // A 0.5 upward drag moves the tray by the same amount, from y 3 to 3.5. The flick that
        // follows must start a spring within 1 s, even after a new press. The last 0.5 drag and
        // release are expected to leave the tray at y 5.
        Host.Down(At(6f, 2f));
        Host.Move(At(6f, 2.5f));
        Assert.Equal(3.5f, tray.transform.position.y, 3);
        Host.Move(At(6f, 3f));
        Host.Up(At(6f, 4f));
        Host.Down(At(6f, -3f));
        Assert.True(Host.RunUntil(scroll.IsSpring, 1f));
        Host.Move(At(6f, -2.5f));
        Host.Up();
        Assert.Equal(5f, tray.transform.position.y, 3);

        // Placing bone 1 lights its target sprite, plays "gm05_t1_on" and hides slot 1 and the
        // picked piece. Slot 2 is then expected 2 below the tray, where slot 1 used to be, while
        // the tray springs.
        Place(1, 1);
        Assert.True(targets[1].GetComponent<SpriteRenderer>().enabled);
        Assert.True(Is(targets[1].transform.parent.gameObject, "gm05_t1_on"));
        Assert.False(slots[1].activeSelf || picked.activeSelf);
        Assert.Equal(tray.transform.position.y - 2f, slots[2].transform.position.y, 3);
        Assert.True(scroll.IsSpring());
        // A tap during the spring must not pick up a bone. Once the spring ends, the tray rests at
        // y 3.
        Host.Tap(Play.At(bones[0]));
        Assert.False(picked.activeSelf);
        Assert.True(Host.RunUntil(() => !scroll.IsSpring(), 1f));
        Assert.Equal(3f, tray.transform.position.y, 3);

        Place(0, 0);
        // After bone 0 is placed as well, slot 2 is the only slot left and sits at the tray's top,
        // y 3.
        Assert.Equal(3f, slots[2].transform.position.y, 3);
        Place(2, 2);
        // Placing the last bone opens the stamp, assigns SoundManager_8, removes the target group
        // and shows Result.
        Assert.True(Play.UntilOpen("PopupStamp"));
        Assert.True(Heard("SoundManager_8"));
        Assert.False(GameObject.Find("PuzzleTargetGroup"));
        Assert.True(GameObject.Find("Result"));

        Play.Replay();
        for (int i = 0; i < 3; i++)
        {
            Place(i, i);
        }
        Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void SkeletonBoneDroppedOnAnotherOutlineEasesBackIntoTheTray()
    {
        Play.NewRun("SkeltonPuzzle", Skeleton);
        Host.Seconds(1.1f);
        // A bone dropped on the wrong outline assigns SoundManager_7 and not _6. Within 0.3 s the
        // bone and its slot are shown again, the bone is at the picked piece's position, and the
        // target stays unlit.
        Place(0, 1);
        Host.Seconds(0.3f);

        Assert.True(Heard("SoundManager_7"));
        Assert.False(Heard("SoundManager_6"));
        Assert.False(picked.activeSelf);
        Assert.True(slots[0].activeSelf && bones[0].activeSelf);
        Assert.True(Vector3.Distance(bones[0].transform.position, picked.transform.position) < 0.01f);
        Assert.False(targets[1].GetComponent<SpriteRenderer>().enabled);
    }

    static void Feeding()
    {
        GameObject fw = BaseScene("EatFood", 7, 2);
        GameObject sprites = Obj("FoodSpriteGroup");
        foods = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            GameObject kind = Obj("kind" + i, sprites);
            Obj("a", kind).Add<SpriteRenderer>();
            Obj("b", kind).Add<SpriteRenderer>();
            // The foods sit in a row at y -3, with x = 2i - 4: -4, -2, 0, 2 and 4.
            foods[i] = Tagged(Anim("gm06_food_" + i, null, 2f * i - 4f, -3f), "Piece");
            foods[i].Add<SpriteRenderer>();
            Box(foods[i]);
        }
        germ = Anim("germ", Obj("EnemyGroup"), 4f, 2f);
        // The germ starts hidden at scale 0.1. Once shown, it is expected to grow to roughly 1
        // within 0.8 s.
        germ.transform.localScale = Vector3.one * 0.1f;
        Box(Tagged(Obj("hit", germ), "Piece"));
        germ.SetActive(false);
        baby = Anim("Baby");
        mouth = Anim("Mouth", null, 0f, 2f);
        mouth.Add<Sc_CollisionDetect>();
        Box(mouth, 2f, 2f, true);
        Obj("DeadEffect");
        Anim("Transition");
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_EatFood>();
    }

    [Fact]
    public void FeedingFiveFoodsThenTappingTheGermBringsTheCleanBabyAndTheStampAlsoInAReplay()
    {
        Play.NewRun("EatFood", Feeding);
        Sc_SceneManager.Instance.SetStampCount(4);
        for (int round = 0; round < 2; round++)
        {
            if (round == 1)
            {
                Play.Replay();
            }
            Host.Seconds(2f);
            Assert.True(mouth.activeSelf && !baby.activeSelf);
            // The first two foods give the "eat" mouth state, and the next three give "dirt01" to
            // "dirt03" in order.
            string[] bites = { "eat", "eat", "dirt01", "dirt02", "dirt03" };
            for (int i = 0; i < 5; i++)
            {
                Assert.True(foods[i].transform.position.y == -3f && foods[i].transform.localScale == Vector3.one && foods[i].GetComponent<Animator>().enabled);
                Play.Drag(foods[i], mouth.transform.position, 3);
                Assert.True(Is(mouth, "gm06_mouth_" + bites[i]));
                Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
                Host.Seconds(1.2f);
                // Within 1.2 s, an eaten food is expected to shrink to a scale magnitude below
                // 0.1.
                Assert.True(foods[i].transform.localScale.magnitude < 0.1f);
            }

            Assert.True(Host.RunUntil(() => germ.activeSelf, 2f));
            Host.Seconds(0.8f);
            Assert.True(Heard("en_1"));
            Assert.InRange(germ.transform.localScale.x, 0.9f, 1.1f);
            // Tapping the germ plays "germ_out" and opens the stamp. It hides both the germ and
            // the mouth, and leaves the baby in "gm06_ch_end".
            Host.Tap(Play.At(germ));
            Assert.True(Is(germ, "germ_out"));
            Assert.True(Play.UntilOpen("PopupStamp"));
            Assert.False(germ.activeSelf || mouth.activeSelf);
            Assert.True(Is(baby, "gm06_ch_end"));
            Assert.True(Heard("SoundManager_4") && Heard("SoundManager_6"));
        }
    }

    [Fact]
    public void FoodDroppedAwayOrWhileChewingGoesBack()
    {
        Play.NewRun("EatFood", Feeding);
        // Stretches the mouth's eat state to 3 s, so chewing is still under way for the later
        // drag.
        mouth.GetComponent<Animator>().stateLengths["gm06_mouth_eat"] = 3f;
        Host.Seconds(2f);
        Vector3 rest = foods[0].transform.position;
        // Dropped at (-3, 1), away from the mouth, the food returns to its rest point within 0.3 s
        // in its idle state, with SoundManager_0 assigned and SoundManager_5 not assigned.
        Play.Drag(foods[0], new Vector3(-3f, 1f, 0f), 3);
        Host.Seconds(0.3f);
        Assert.True(Vector3.Distance(rest, foods[0].transform.position) < 0.01f);
        Assert.True(Is(foods[0], "gm06_food_0_idle"));
        Assert.True(Heard("SoundManager_0"));
        Assert.False(Heard("SoundManager_5"));

        Play.Drag(foods[1], mouth.transform.position, 3);
        Host.Seconds(1f);
        rest = foods[2].transform.position;
        // Only 1 s into the 3 s chew of food 1, food 2 dropped on the mouth goes back to rest
        // instead of being eaten.
        Play.Drag(foods[2], mouth.transform.position, 3);
        Host.Seconds(0.3f);
        Assert.True(Vector3.Distance(rest, foods[2].transform.position) < 0.01f);
        Assert.True(Is(foods[2], "gm06_food_2_idle"));
        Assert.True(foods[1].transform.localScale.magnitude < 0.1f);
    }
}
