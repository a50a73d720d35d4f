using System;
using StandIn;
using UnityEngine;
using Xunit;
using static Example.Build;

/// <summary>Bandages, the five-senses wheel and the balloon, played with touches to the stamp.</summary>
public class Games1Tests
{
    /// <summary>
    /// These fields are reassigned by every builder, so each one refers to objects from the scene
    /// that was built most recently.
    /// </summary>
    static GameObject band, kid, board, balloon;
    static GameObject[] targets, spots, items, results;

    static Animator Anim(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        return Obj(name, parent, x, y).Add<Animator>();
    }

    static bool Is(GameObject go, string state)
    {
        return go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    /// <summary>
    /// Reads the name of the clip currently assigned to the object's AudioSource, not whether it is
    /// playing.
    /// </summary>
    static string Heard(GameObject go)
    {
        return go.GetComponent<AudioSource>().clip.name;
    }

    static void Bands()
    {
        GameObject fw = BaseScene("BandGame", 5, 8);
        GameObject group = Obj("BandGroup");
        Anim("BandBoard", group);
        band = Anim("Band0", group, -5f, -2f).gameObject;
        band.tag = "Piece";
        Box(band);
        band.Add<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        band.Add<AudioSource>();
        band.Add<Sc_AnimationEventController>();
        Obj("Shadow", band);
        GameObject lines = Obj("BandLineGroup");
        string[] parts = { "shdlR", "belly", "legL", "handL" };
        targets = new GameObject[4];
        spots = new GameObject[4];
        // Four body-part targets are laid out in a row at y 2, with x = 2i - 3: -3, -1, 1 and 3
        // (for example, i = 2 gives 1). Each has a hidden sprite spot with the same name directly
        // below it at y -3.
        for (int i = 0; i < 4; i++)
        {
            targets[i] = Obj(parts[i], lines, i * 2f - 3f, 2f);
            targets[i].tag = "Target";
            Box(targets[i], 1f, 1f, true);
            spots[i] = Obj(parts[i], null, i * 2f - 3f, -3f);
            spots[i].tag = "Path";
            spots[i].Add<SpriteRenderer>().enabled = false;
        }
        kid = Anim("Kid").gameObject;
        kid.Add<AudioSource>();
        kid.Add<Sc_AnimationEventController>();
        GameObject player = Obj("Player", null, 6f, -3f);
        player.tag = "Player";
        Box(player, 0.5f, 0.5f, true);
        player.Add<Sc_CollisionDetect>();
        Anim("Fx", Obj("Effect"));
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_BandGame>();
    }

    /// <summary>Waits for the band's intro, grabs it and moves it twice to a world point (contact, then check).</summary>
    static int GrabAndMove(Vector3 offset)
    {
        Assert.True(Host.RunUntil(() => band.activeSelf, 5f));
        Host.Seconds(0.2f);
        // Exactly one target is shown at a time, and its index is the body part being asked for.
        int t = Array.FindIndex(targets, g => g.activeSelf);
        Host.Down(Play.At(band));
        Host.Seconds(0.3f);
        Host.Move(Host.ScreenPoint(targets[t].transform.position + offset));
        Host.Move(Host.ScreenPoint(targets[t].transform.position + offset));
        Host.Up();
        return t;
    }

    [Fact]
    public void BandDroppedOnItsTargetGoesOnTheBodyAndTheLastOneOpensTheStampAlsoInAReplay()
    {
        Play.NewRun("BandGame", Bands);
        Sc_SceneManager.Instance.SetStampCount(4);
        Assert.Single(targets, g => g.activeSelf);
        int t = GrabAndMove(Vector3.zero);

        // A correct drop hides both the target and the band, and shows that target's spot with the
        // band's sprite. The kid hears "en_" plus the index (index 2 gives "en_2") and plays the
        // drop animation, then the stop animation once the stamp opens.
        Assert.False(targets[t].activeSelf);
        Assert.False(band.activeSelf);
        SpriteRenderer spot = spots[t].GetComponent<SpriteRenderer>();
        Assert.True(spot.enabled);
        Assert.Same(band.GetComponent<SpriteRenderer>().sprite, spot.sprite);
        Assert.Equal("en_" + t, Heard(kid));
        Assert.True(Is(kid, "gm01_ch_drop"));
        Assert.True(Play.UntilOpen("PopupStamp"));
        Assert.True(Is(kid, "gm01_ch_stop"));

        // A replay clears every spot sprite, and a single correct drop opens the stamp again.
        Play.Replay();
        Assert.DoesNotContain(spots, s => s.GetComponent<SpriteRenderer>().enabled);
        GrabAndMove(Vector3.zero);
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void BandReleasedOffItsTargetSlidesBackUncounted()
    {
        Play.NewRun("BandGame", Bands);
        Vector3 rest = new Vector3(-5f, -2f, 0f);
        // An offset of 0.3 along x misses the target. Within 0.5 s the band is back at its rest
        // point (-5, -2) with its Shadow child shown and SoundManager_4 assigned, and the target
        // and spot are unchanged.
        int t = GrabAndMove(new Vector3(0.3f, 0f, 0f));
        Host.Seconds(0.5f);

        Assert.True(Vector3.Distance(rest, band.transform.position) < 0.01f);
        Assert.True(band.activeSelf && band.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("SoundManager_4", Heard(band));
        Assert.True(targets[t].activeSelf);
        Assert.False(spots[t].GetComponent<SpriteRenderer>().enabled);
        Assert.False(Is(kid, "gm01_ch_drop"));
    }

    static void Wheel()
    {
        GameObject fw = BaseScene("RandomCircleBoard", 11, 5);
        // Ten items are created: L0 to L4 under the left group and R0 to R4 under the right group.
        // The second character of each name is the part index, so i = 7 gives "R2".
        GameObject l = Obj("ItemLGroup", null, -3f, -2f), r = Obj("ItemRGroup", null, 3f, -2f), res = Obj("AnswerResultGroup");
        string[] parts = { "hands", "nose", "eyes", "ears", "mouth" };
        items = new GameObject[10];
        results = new GameObject[5];
        for (int i = 0; i < 10; i++)
        {
            items[i] = Anim((i < 5 ? "L" : "R") + i % 5, i < 5 ? l : r).gameObject;
            items[i].tag = "Target";
            Box(items[i]);
        }
        for (int i = 0; i < 5; i++)
        {
            results[i] = Anim("Result" + i, res).gameObject;
            Anim("gm02_" + parts[i]);
        }
        board = Obj("CircleBoard", Obj("Wheel"), 0f, 2f);
        board.tag = "RotationObj";
        Box(board, 2f, 2f);
        Anim("Bar");
        Anim("Fx", Obj("Effect"));
        Anim("TargetBar");
        Anim("GuideHand");
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_RandomCircleBoard>();
    }

    /// <summary>Taps the wheel, waits for the tray and reads the part the wheel stopped at.</summary>
    static int Spin(out GameObject right, out GameObject wrong)
    {
        Host.Tap(Play.At(board));
        // After a spin, the test waits up to 15 s for exactly two items to show: one right and one
        // wrong.
        Assert.True(Host.RunUntil(() => Array.FindAll(items, i => i.activeSelf).Length == 2, 15f));
        Host.Seconds(1.1f);
        Vector3 up = new Vector3(0f, 1f, 0f);
        // The pointer is the board's local up vector. Part k matches when up, rotated 72·k degrees
        // about -z, lands within 0.01 of it. For example, k = 1 gives about (0.951, 0.309). If no
        // part matches, t is -1 and the Single checks fail.
        Vector3 pointer = board.transform.rotation * up;
        int t = Array.FindIndex(new[] { 0, 1, 2, 3, 4 }, k => Vector3.Distance(Quaternion.AngleAxis(72f * k, new Vector3(0f, 0f, -1f)) * up, pointer) < 0.01f);
        GameObject[] shown = Array.FindAll(items, i => i.activeSelf);
        // Subtracting '0' from the second name character gives the item's part index, which is
        // compared with the part the wheel stopped at.
        right = Assert.Single(shown, i => i.name[1] - '0' == t);
        wrong = Assert.Single(shown, i => i.name[1] - '0' != t);
        return t;
    }

    [Fact]
    public void WheelAsksThreeNewPartsOfAPaidUserAndOpensTheStampInEachSession()
    {
        Play.NewRun("RandomCircleBoard", Wheel);
        // Marks the user as paid. The free-user test shows that taps on the wheel are ignored
        // before this call.
        Sc_SceneManager.Instance.Purchasing();
        Sc_SceneManager.Instance.SetStampCount(4);
        for (int session = 0; session < 2; session++)
        {
            if (session == 1)
            {
                Play.Replay();
            }
            // The asked flags are reset for each session, so a part may repeat across sessions but
            // never within the three rounds of one session.
            bool[] asked = new bool[5];
            for (int round = 0; round < 3; round++)
            {
                int t = Spin(out GameObject right, out _);
                Assert.False(asked[t]);
                asked[t] = true;
                Host.Tap(Play.At(right));
                // A correct tap plays the item's "_o" state, for example "L3_o". The matching
                // result then appears, and the item hides within 10 s each.
                Assert.True(Is(right, right.name + "_o"));
                Assert.True(Host.RunUntil(() => results[t].activeSelf, 10f));
                Assert.True(Host.RunUntil(() => !right.activeSelf, 10f));
            }
            Assert.True(Play.UntilOpen("PopupStamp"));
        }
    }

    [Fact]
    public void WheelIgnoresAFreeUserAndWaitsAfterAWrongPicture()
    {
        Play.NewRun("RandomCircleBoard", Wheel);
        // Before Purchasing, a tap must not start the arrow's rotate animation.
        Host.Tap(Play.At(board));
        Host.Seconds(1f);
        Assert.False(Is(GameObject.Find("TargetBar"), "gm02_wheel_arrow_rotate"));

        Sc_SceneManager.Instance.Purchasing();
        int t = Spin(out GameObject right, out GameObject wrong);
        // A wrong tap plays "_x". Five seconds later both items are still shown and no result has
        // appeared, so the round waits for the correct picture.
        Host.Tap(Play.At(wrong));
        Assert.True(Is(wrong, wrong.name + "_x"));
        Host.Seconds(5f);
        Assert.True(right.activeSelf && wrong.activeSelf);
        Assert.False(results[t].activeSelf);
        Host.Tap(Play.At(right));
        Assert.True(Is(right, right.name + "_o"));
    }

    static void Balloon()
    {
        GameObject fw = BaseScene("LungBalloon", 7);
        Anim("GuideHand");
        Obj("GuidLine");
        kid = Anim("Kid").gameObject;
        Obj("ConfettiParticleSystem").Add<ParticleSystem>();
        foreach (string g in new[] { "BalloonSprites", "BalloonESprites" })
        {
            GameObject group = Obj(g);
            for (int i = 0; i < 3; i++)
            {
                Obj(g + i, group).Add<SpriteRenderer>();
            }
        }
        balloon = Obj("gm03_balloon_pink", null, 0f, 1f);
        balloon.Add<SpriteRenderer>();
        balloon.tag = "Target";
        Box(balloon, 2f, 2f);
        Obj("gm03_balFr").Add<SpriteRenderer>();
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Sc_LungBalloon>();
    }

    /// <summary>
    /// Waits, taps an empty point at (5, -3) away from the balloon, and waits again before any blow
    /// is counted.
    /// </summary>
    static void StartBalloon()
    {
        Play.NewRun("LungBalloon", Balloon);
        Host.Seconds(1.1f);
        Host.Tap(Host.ScreenPoint(new Vector3(5f, -3f, 0f)));
        Host.Seconds(1.1f);
    }

    [Fact]
    public void EveryFifthBlowGrowsTheBalloonAndTheFourthStagePopsItAlsoInAReplay()
    {
        StartBalloon();
        Sc_SceneManager.Instance.SetStampCount(4);
        string[] stages = { "1st", "2nd", "3rd", "4th" };
        // Twenty blows spaced 0.8 s apart. The stage is i / 5, and the fifth blow of each stage (i
        // % 5 == 4) plays "_up", while the others play "_t". For example, i = 9 expects
        // "gm03_ch_2nd_up".
        for (int i = 0; i < 20; i++)
        {
            Host.Tap(Play.At(balloon));
            Assert.True(Is(kid, "gm03_ch_" + stages[i / 5] + (i % 5 == 4 ? "_up" : "_t")));
            Host.Seconds(0.8f);
        }
        Assert.True(Play.UntilOpen("PopupStamp"));
        // Popping the balloon on the fourth stage should also set the confetti playing.
        GameObject confetti = GameObject.Find("ConfettiParticleSystem");
        Assert.True(confetti.GetComponent<ParticleSystem>().isPlaying);

        Play.Replay();
        // After Replay, at least one SoundManager source is playing before the start tap is
        // repeated.
        Assert.Contains(GameObject.Find("SoundManager").GetComponents<AudioSource>(), a => a.isPlaying);
        Host.Seconds(1.1f);
        Host.Tap(Host.ScreenPoint(new Vector3(5f, -3f, 0f)));
        Host.Seconds(1.1f);
        for (int i = 0; i < 20; i++)
        {
            Host.Tap(Play.At(balloon));
            Assert.True(Is(kid, "gm03_ch_" + stages[i / 5] + (i % 5 == 4 ? "_up" : "_t")));
            Host.Seconds(0.8f);
        }
        Assert.True(Play.UntilOpen("PopupStamp"));
    }

    [Fact]
    public void BlowsWhileTheKidMovesDoNotCount()
    {
        StartBalloon();
        // Five taps with no time between them count as a single blow. Four more taps spaced 0.8 s
        // apart bring the count to five, so only the last one shows "gm03_ch_1st_up".
        for (int i = 0; i < 5; i++)
        {
            Host.Tap(Play.At(balloon));
        }
        Assert.True(Is(kid, "gm03_ch_1st_t"));
        for (int i = 0; i < 4; i++)
        {
            Host.Seconds(0.8f);
            Host.Tap(Play.At(balloon));
            Assert.True(Is(kid, i < 3 ? "gm03_ch_1st_t" : "gm03_ch_1st_up"));
        }
    }
}
