/*
 * Drives the heart run, digestion and immune minigames through simulated touches and frame steps,
 * and asserts animator states, active objects and the stamp popup. Heart, Digestion and Immune
 * build the objects each game looks up and return them in a fixed index order that the tests read
 * by position. Each builder adds the game component last through Game, so the component is
 * attached only after the objects are built. Setting the stamp count to 4 makes the won round the
 * fifth stamp, which Play.Replay needs before it waits for the sticker popup and restarts the game
 * through Init.
 */
using System;
using StandIn;
using UnityEngine;
using Xunit;
using static Example.Build;

/// <summary>Games 3: the heart run, digestion and immune system, played by touches.</summary>
public class Games3Tests
{
    /// <summary>
    /// Adds an Animator to the object so that Is can read its current state.
    /// </summary>
    static GameObject Ani(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        GameObject go = Obj(name, parent, x, y);
        go.Add<Animator>();
        return go;
    }

    /// <summary>
    /// Builds an animated, tagged object with a 0.5 by 0.5 box; the immune test reads that box back
    /// as its BoxCollider2D.
    /// </summary>
    static GameObject Hit(string name, string tag, float x, float y, GameObject parent = null)
    {
        GameObject go = Ani(name, parent, x, y);
        go.tag = tag;
        Box(go, 0.5f, 0.5f);
        return go;
    }

    static bool Is(GameObject go, string state)
    {
        // Only layer 0 is checked, and only against the current state, so a state being entered
        // through a transition does not count yet.
        return go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    /// <summary>
    /// Both components go on the framework object from BaseScene, the event controller first and
    /// the game component after it.
    /// </summary>
    static void Game<T>(GameObject fw) where T : Component
    {
        fw.Add<Sc_AnimationEventController>();
        fw.Add<T>();
    }

    static void TapUntil(GameObject go, Func<bool> done)
    {
        // Tries at most 100 times, waiting 4 frames after each tap, so a condition that never
        // holds costs about 400 frames and does not loop forever.
        for (int i = 0; i < 100 && !done(); i++)
        {
            Host.Tap(Play.At(go));
            Host.Frame(4);
        }
        // Checking again after the loop makes a condition still false after the 100th try fail the
        // test.
        Assert.True(done());
    }

    static GameObject[] Heart()
    {
        GameObject fw = BaseScene("HeartRun", 6);
        foreach (string s in new[] { "L", "R" })
        {
            // Each side gets a tree at y 2 and grass at y -3, at x -4 on the left and 4 on the
            // right, each under its own group; the first test expects GrassL to stay where it was
            // put.
            Obj("Tree" + s, Obj("Tree" + s + "Group"), s == "L" ? -4f : 4f, 2f);
            Obj("Grass" + s, Obj("Grass" + s + "Group"), s == "L" ? -4f : 4f, -3f);
        }
        Obj("FloorT", Obj("FloorTargetGroup"), 0f, -5f);
        GameObject run = Ani("BabyRun");
        for (int i = 0; i < 4; i++)
        {
            // Four hidden face children; the test reads child 0, 2 and 3 to see which face the run
            // shows.
            Obj("Face" + i, run).SetActive(false);
        }
        // Index order: 0 Heart (Player-tagged hit box), 1 BabyWalk, 2 BabyRun, 3 Goal, 4
        // GuideHand, 5 Floor, which starts at y -4.
        GameObject[] o = { Hit("Heart", "Player", 0f, -1f), Ani("BabyWalk"), run, Obj("Goal"), Ani("GuideHand"), Obj("Floor", Obj("FloorGroup"), 0f, -4f) };
        Obj("ConfettiParticleSystem").Add<ParticleSystem>();
        Game<Sc_HeartRun>(fw);
        return o;
    }

    [Fact]
    public void HeartRunSpeedsUpWithHeartTapsAndEndsAtTheGoalAlsoInAReplay()
    {
        GameObject[] o = null;
        Play.NewRun("HeartGame", () => o = Heart());
        Sc_SceneManager.Instance.SetStampCount(4);
        GameObject heart = o[0], walk = o[1], run = o[2];
        // The first heart tap brings up the walk, and the second switches to the run showing its
        // first face.
        Host.Tap(Play.At(heart));
        Assert.True(walk.activeSelf);
        Host.Tap(Play.At(heart));
        Assert.True(run.activeSelf && !walk.activeSelf && run.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(Is(heart, "gm07_heartBeat_run"));
        // The floor starts at y -4, so passing -4.5 within 2 seconds shows that the scene scrolls
        // while running.
        Assert.True(Host.RunUntil(() => o[5].transform.position.y < -4.5f, 2f));
        // Nineteen more taps, 25 frames apart, keep the run going until the fourth face is shown
        // instead of the third and the guide hand is gone.
        for (int i = 0; i < 19; i++)
        {
            Host.Frame(25);
            Host.Tap(Play.At(heart));
        }
        Assert.True(run.transform.GetChild(3).gameObject.activeSelf && !run.transform.GetChild(2).gameObject.activeSelf);
        Assert.False(o[4].activeSelf);
        Assert.Equal(new Vector3(-4f, -3f, 0f), GameObject.Find("GrassL").transform.position);
        Assert.True(Play.UntilOpen("PopupStamp"));
        Assert.True(o[3].activeSelf && walk.activeSelf && Is(walk, "gm07_fin"));

        Play.Replay();
        Host.Tap(Play.At(heart));
        // In the replay, one tap and twenty spaced taps still leave the goal hidden right after
        // the last tap, and the stamp popup comes later.
        for (int i = 0; i < 20; i++)
        {
            Host.Frame(25);
            Host.Tap(Play.At(heart));
        }
        Assert.False(o[3].activeSelf);
        Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void HeartRunIgnoresTapsBesideTheHeartAndSlowsToAWalkWhenIdleButNoSlowerWhenTappedSlowly()
    {
        GameObject[] o = null;
        Play.NewRun("HeartGame", () => o = Heart());
        Host.Tap(Play.At(o[0]));
        // A tap at a screen point away from the heart must not count, so one heart tap plus a miss
        // still shows only the walk.
        Host.Tap(new Vector2(100f, 100f));
        Assert.True(o[1].activeSelf);
        Host.Tap(Play.At(o[0]));
        Assert.True(o[2].activeSelf);
        // With no taps, the run drops back to the walk within 5 seconds.
        Assert.True(Host.RunUntil(() => o[1].activeSelf, 5f));
        Assert.True(!o[2].activeSelf && Is(o[0], "gm07_heartBeat_walk"));
        // Taps 3 seconds apart must never push the animator speed below 1, and after twelve of
        // them the run shows again.
        for (int i = 0; i < 12; i++)
        {
            Host.Tap(Play.At(o[0]));
            Host.Seconds(3f);
            Assert.True(o[0].GetComponent<Animator>().speed >= 1f);
        }
        Assert.True(o[2].activeSelf);
    }

    static GameObject[] Digestion()
    {
        // Food0 starts at (-5, -2) with collision detection and a sprite child; Mouth, Eso, Sto
        // and IntL are WayPoint-tagged stops at x 0, going down from y 3 to -2.
        GameObject fw = BaseScene("DigestionProcess", 1, 1);
        GameObject food = Hit("Food0", "Player", -5f, -2f);
        food.Add<Sc_CollisionDetect>();
        Obj("gm08_food_sprite", food).Add<SpriteRenderer>();
        GameObject sprites = Obj("SpriteGroup");
        for (int i = 0; i < 3; i++)
        {
            Obj("S" + i, sprites).Add<SpriteRenderer>();
        }
        // Index order: 0 Food0, 1 Food1, 2 Food2, 3 Mouth, 4 Eso, 5 Sto, 6 IntL, 7 Pop; Liver,
        // IntS and Guide are built but not returned.
        GameObject[] o = { food, Ani("Food1"), Ani("Food2"), Hit("Mouth", "WayPoint", 0f, 3f), Hit("Eso", "WayPoint", 0f, 1.5f),
            Hit("Sto", "WayPoint", 0f, 0f), Hit("IntL", "WayPoint", 0f, -2f), Obj("Pop") };
        Ani("Liver");
        Ani("IntS");
        Ani("Guide");
        Game<Sc_DigestionProcess>(fw);
        return o;
    }

    static GameObject[] StartDigestion()
    {
        GameObject[] o = null;
        Play.NewRun("DigestionGame", () => o = Digestion());
        // Waits one second, then taps the mouth once before any drag.
        Host.Seconds(1f);
        Host.Tap(Play.At(o[3]));
        return o;
    }

    [Fact]
    public void DigestionSwallowsTheFoodAndMovesItOnOrganByOrganAlsoInAReplay()
    {
        GameObject[] o = StartDigestion();
        Sc_SceneManager.Instance.SetStampCount(4);
        // The food is dragged onto the mouth with two moves before lifting, and it then plays
        // gm08_food_in.
        Host.Down(Play.At(o[0]));
        Host.Move(Play.At(o[3]));
        Host.Move(Play.At(o[3]));
        Host.Up();
        Assert.True(Is(o[0], "gm08_food_in"));
        // Each organ is tapped until the next stage's state shows, so the number of taps needed is
        // not fixed.
        TapUntil(o[3], () => Is(o[4], "gm08_eso_on"));
        TapUntil(o[4], () => Is(o[1], "gm08_food01_tap02"));
        TapUntil(o[5], () => Is(o[2], "gm08_food02_tap"));
        Assert.True(Host.RunUntil(() => Is(o[2], "gm08_food02_idle02"), 5f));
        // Once Food2 has reached idle02, a further tap on the stomach must not show Pop; only
        // tapping the intestine does.
        Host.Tap(Play.At(o[5]));
        Host.Seconds(1f);
        Assert.False(o[7].activeSelf);
        TapUntil(o[6], () => o[7].activeSelf);
        Assert.True(Play.UntilOpen("PopupStamp"));

        Play.Replay();
        // After the replay restarts, the guide exists again and Pop and Food2 are hidden.
        Assert.True(GameObject.Find("Guide") && !o[7].activeSelf && !o[2].activeSelf);
        Host.Seconds(1f);
        Host.Tap(Play.At(o[3]));
        Host.Down(Play.At(o[0]));
        Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
        Host.Move(Play.At(o[3]));
        Host.Move(Play.At(o[3]));
        Host.Up();
        TapUntil(o[3], () => Is(o[1], "gm08_food01_tap"));
        TapUntil(o[4], () => Is(o[1], "gm08_food01_tap02"));
        TapUntil(o[5], () => Is(o[2], "gm08_food02_tap"));
        Assert.True(Host.RunUntil(() => Is(o[2], "gm08_food02_idle02"), 5f));
        TapUntil(o[6], () => o[7].activeSelf);
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void DigestionSendsFoodDroppedShortOfTheMouthBack()
    {
        GameObject[] o = StartDigestion();
        Vector3 start = o[0].transform.position;
        Host.Down(Play.At(o[0]));
        // Drags toward world (-2, 0), short of the mouth at (0, 3): while held, the food follows
        // more than 1 unit and plays gm08_food_stop.
        Host.Move(Host.ScreenPoint(new Vector3(-2f, 0f, 0f)));
        Assert.True(Is(o[0], "gm08_food_stop") && Vector3.Distance(start, o[0].transform.position) > 1f);
        Host.Up();
        Host.Seconds(0.5f);
        // Half a second after release, the food is back within 0.01 of its start and idle.
        Assert.True(Vector3.Distance(start, o[0].transform.position) < 0.01f && Is(o[0], "gm08_food_idle"));
    }

    static GameObject[] Immune()
    {
        // Eight slots P0 to P7 sit at y 1 with x = i - 3.5, from -3.5 to 3.5; nine germs start at
        // the origin, so the ninth has no slot; o[9] is the hero cell at y -2.5.
        GameObject fw = BaseScene("ImmuneSystem", 13);
        GameObject enemies = Obj("EnemyGroup"), slots = Obj("EnemyPosGroup");
        GameObject[] o = new GameObject[10];
        for (int i = 0; i < 9; i++)
        {
            if (i < 8)
            {
                Obj("P" + i, slots, i - 3.5f, 1f);
            }
            o[i] = Hit("G" + i, "Target", 0f, 0f, enemies);
            Ani("Body", o[i]);
        }
        o[9] = Hit("Hero", "Player", 0f, -2.5f);
        o[9].Add<Sc_CollisionDetect>();
        Ani("gm09_wbc", o[9]);
        Obj("gm09_wbc_punch", o[9]);
        Ani("DeadEffect");
        Ani("Guide");
        Game<Sc_ImmuneSystem>(fw);
        return o;
    }

    [Fact]
    public void ImmuneCellPunchesEveryGermWhileNewOnesGrowAlsoInAReplay()
    {
        GameObject[] o = null;
        Play.NewRun("ImmuneGame", () => o = Immune());
        Sc_SceneManager.Instance.SetStampCount(4);
        Host.Seconds(0.5f);
        // After half a second, germ 0 must not yet be within 0.05 of the slot row at y 1.
        Assert.True(Mathf.Abs(o[0].transform.position.y - 1f) > 0.05f);
        Host.Seconds(0.5f);
        // The finger stays down on the hero for the whole round and is moved onto each germ once
        // that germ is active and its collider is enabled.
        Host.Down(Play.At(o[9]));
        for (int i = 0; i < 9; i++)
        {
            GameObject g = o[i];
            Assert.True(Host.RunUntil(() => g.activeSelf && g.GetComponent<BoxCollider2D>().enabled, 5f));
            Host.Move(Play.At(g));
            Host.Move(Play.At(g));
            Host.Seconds(0.8f);
        }
        Assert.True(Play.UntilOpen("PopupStamp"));
        // After the win, the hero cell's scale is back to one.
        Assert.Equal(Vector3.one, o[9].transform.localScale);

        Play.Replay();
        Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
        Assert.True(GameObject.Find("Guide"));
        // After the replay, the first eight germs start with x scale between 0.7 and 1.
        Assert.All(o[..8], g => Assert.InRange(g.transform.localScale.x, 0.7f, 1f));
        Host.Seconds(1f);
        Host.Down(Play.At(o[9]));
        foreach (GameObject g in o[..9])
        {
            Assert.True(Host.RunUntil(() => g.activeSelf && g.GetComponent<BoxCollider2D>().enabled, 5f));
            Host.Move(Play.At(g));
            Host.Move(Play.At(g));
            Host.Seconds(0.8f);
        }
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void ImmuneIgnoresEarlyOrMissedGrabsAndPulsesTheGrabbedCell()
    {
        GameObject[] o = null;
        Play.NewRun("ImmuneGame", () => o = Immune());
        GameObject hero = o[9], punch = hero.transform.Find("gm09_wbc_punch").gameObject;
        // A grab before the first second has passed does not show the punch.
        Host.Down(Play.At(hero));
        Assert.False(punch.activeSelf);
        Host.Up();
        Host.Seconds(1f);
        // A grab at a screen point away from the hero does not show it either.
        Host.Down(new Vector2(300f, 300f));
        Assert.False(punch.activeSelf);
        Host.Up();
        Host.Down(Play.At(hero));
        Host.Frame(5);
        // A valid grab shows the punch and pulses the scale above 1.01 within 5 frames; after a
        // cancel, a fresh grab and lift hide it and reset the scale to one.
        Assert.True(punch.activeSelf && hero.transform.localScale.x > 1.01f);
        Host.Cancel();
        Host.Down(Play.At(hero));
        Host.Frame(5);
        Host.Up();
        Host.Frame(5);
        Assert.True(!punch.activeSelf && hero.transform.localScale == Vector3.one);
    }
}
