/*
 * Runs the scene manager in the test host, with helpers that build each scene as it loads. A
 * framework subclass records every touch callback together with the positions the manager reports.
 * The tests cover dragging a picked object inside bounds and gliding it after release, jumps that
 * pass through the loading scene, the next-scene order that skips locked activities for free
 * users, and language, stamp and sticker values that survive a restart.
 */
using System;
using System.Collections.Generic;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Build;

public class SceneManagerTests
{
    /// <summary>
    /// Logs each touch event with the last, current and delta positions. It picks the touched 2D
    /// object on begin and drags that object on every move.
    /// </summary>
    public class Fw : Sc_BaseFW
    {
        public List<string> calls = new List<string>();
        public GameObject held;
        /// <summary>
        /// These two vectors bound the drag. In the first test a move to 1900,50 leaves the ball at
        /// 1000,100, so x is held to at most 1000 and y to at least 100.
        /// </summary>
        public override void Init() { Sc_SceneManager.Instance.inputManager.SetScreenSize(new Vector2(100f, 100f), new Vector2(1000f, 800f)); }
        public override void TouchBeganEvent() { Log("Began"); held = Sc_SceneManager.Instance.inputManager.OnClickObj2D(); }
        public override void TouchMovedEvent() { Log("Moved"); Sc_SceneManager.Instance.inputManager.EventDragMove(ref held); }
        public override void TouchStayEvent() { Log("Stay"); }
        public override void TouchEndedEvent() { Log("Ended"); }
        public override void TouchCancleEvent() { Log("Cancle"); }
        void Log(string e)
        {
            // Delta is current minus last. A move from 960,540 to 1200,600 logs delta 240,60, and
            // events outside a move log a delta of 0,0.
            Sc_SceneManager.Instance.GetTouchPos(out Vector2 l, out Vector2 c, out Vector2 d);
            calls.Add($"{e} {l.x},{l.y} {c.x},{c.y} {d.x},{d.y}");
        }
    }

    /// <summary>Sets no bounds, and glides the held object vertically on release.</summary>
    public class Glide : Fw
    {
        /// <summary>
        /// Leaves the drag unbounded, so the second test's drag to y 700 is kept as it is.
        /// </summary>
        public override void Init() { }
        /// <summary>
        /// Records the start position so the release can work out a velocity from it.
        /// </summary>
        public override void TouchBeganEvent() { base.TouchBeganEvent(); Sm.inputManager.OnTouchBeginPos(); }
        /// <summary>
        /// Passing true makes the held object keep gliding after release. The test sees an upward
        /// release carry y above 800 within half a second.
        /// </summary>
        public override void TouchEndedEvent() { Sm.inputManager.OnTouchScreen(); Sm.inputManager.DragVelocity(ref held, true); }
    }

    static Sc_SceneManager Sm { get { return Sc_SceneManager.Instance; } }

    /// <summary>
    /// Builds a base scene with the animation event controller and the logging framework. Run uses
    /// it for every scene other than the first and the loading scene.
    /// </summary>
    static GameObject Game(string name)
    {
        GameObject fw = BaseScene(name, 0);
        fw.Add<Sc_AnimationEventController>();
        fw.Add<Fw>();
        return fw;
    }

    static void Home()
    {
        PlayerPrefs.SetInt("PushCheck", 1);
        Scenes.BuildHome();
    }

    /// <summary>A new run in the first scene; loading and every other scene are built when loaded.</summary>
    static void Run(string first, Action build)
    {
        Play.NewRun(first, build);
        // Registered after NewRun, so the first scene comes only from the build callback. The
        // loading scene gets its own layout, and every later scene gets a game layout.
        SceneManager.sceneLoaded += (s, m) =>
        {
            if (s.name == Scenes.Loading)
            {
                Scenes.BuildLoading();
            }
            else if (s.name != first)
            {
                Game(s.name);
            }
        };
    }

    static void Lands(string scene)
    {
        // Waits up to 3 seconds of host time and uses the actual scene name as the failure
        // message.
        Assert.True(Host.RunUntil(() => Host.ActiveScene == scene, 3f), Host.ActiveScene);
    }

    [Fact]
    public void TouchesReachTheFrameworkAndDragThePickedObjectWithinBounds()
    {
        GameObject ball = null;
        Play.NewRun("BandGame", () => { Game("BandGame"); ball = Obj("Ball"); Box(ball); });
        Fw fw = (Fw)Sm.framework;
        Host.Down(new Vector2(960f, 540f));
        Host.Move(new Vector2(1200f, 600f));
        Host.Move(new Vector2(1900f, 50f));
        // Both moves fall within one frame and each logs its own Moved. The frame itself then logs
        // Stay while the finger stays down.
        Host.Frame();
        Host.Up();
        Host.Down(new Vector2(300f, 300f));
        Host.Cancel();
        Host.Frame();
        Assert.Equal(new[] { "Began 960,540 960,540 0,0", "Moved 960,540 1200,600 240,60", "Moved 1200,600 1900,50 700,-550",
            "Stay 1900,50 1900,50 0,0", "Ended 1900,50 1900,50 0,0", "Began 300,300 300,300 0,0", "Cancle 300,300 300,300 0,0" }, fw.calls);
        // The drag ends clamped to the bounds set in Init: x 1900 becomes 1000 and y 50 becomes
        // 100.
        Assert.Equal(1000f, Play.At(ball).x, 2);
        Assert.Equal(100f, Play.At(ball).y, 2);
    }

    [Fact]
    public void WithoutBoundsADragKeepsToTheScreenAndAnUpwardReleaseGlidesUpUntilATouch()
    {
        GameObject ball = null;
        Play.NewRun("BandGame", () => { BaseScene("BandGame", 0).Add<Glide>(); ball = Obj("Ball"); Box(ball); });
        Host.Down(new Vector2(960f, 540f));
        Host.Move(new Vector2(1200f, 700f));
        Assert.Equal(700f, Play.At(ball).y, 2);
        Host.Up();
        Host.Seconds(0.5f);
        Assert.Equal(1200f, Play.At(ball).x, 2);
        Assert.True(Play.At(ball).y > 800f);
        Host.Down(new Vector2(100f, 100f));
        // The new touch ends the glide, which also clears the drag flag.
        Assert.False(Sm.inputManager.isDragMove);
    }

    [Fact]
    public void JumpsGoThroughTheLoadingSceneToTheirScenes()
    {
        Run(Scenes.Home, Home);
        Host.Tap(Play.At(GameObject.Find("BandGame")));
        Lands(Scenes.Loading);
        Host.Frame();
        // The loading scene shows a preview texture before the target scene arrives.
        Assert.NotNull(GameObject.Find("PreScene").GetComponent<UITexture>().mainTexture);
        Lands("BandGame");
        Assert.Equal(0, Sm.GetFront());

        Sc_PopupController.Instance.ActivePopupByName("PopupInfo");
        // While a popup is open, a plain jump does not leave the scene within 2 seconds. The
        // forced jump still moves on, to LungGame.
        Sm.JumpToNextScene();
        Host.Seconds(2f);
        Assert.Equal("BandGame", Host.ActiveScene);
        Sm.JumpToNextSceneForce();
        Lands("LungGame");
    }

    [Fact]
    public void NextSceneSkipsLockedActivitiesForFreeUsersAndEndsAtHome()
    {
        Run(Scenes.Home, Home);
        Sm.JumpToScene("LungGame");
        Lands("LungGame");
        // For a free user, the next scene after LungGame is Home.
        Sm.JumpToNextScene();
        Lands(Scenes.Home);
        Sm.JumpToScene("LungGame");
        Lands("LungGame");
        // Purchasing does not change the scene. After it, the next scene from LungGame is
        // CircleBoardGame.
        Sm.Purchasing();
        Host.Seconds(1f);
        Assert.Equal("LungGame", Host.ActiveScene);
        Sm.JumpToNextScene();
        Lands("CircleBoardGame");
        Assert.Equal(0, Sm.GetFront());
        Sm.JumpToScene("SkeletonGame");
        Lands("SkeletonGame");
        // GetFront reads 0 for CircleBoardGame, 1 for SkeletonGame and 2 for ImmuneGame. After
        // ImmuneGame, the next scene is Home.
        Assert.Equal(1, Sm.GetFront());
        Sm.JumpToScene("ImmuneGame");
        Lands("ImmuneGame");
        Assert.Equal(2, Sm.GetFront());
        Sm.JumpToNextScene();
        Lands(Scenes.Home);
    }

    [Fact]
    public void DeviceLanguagePicksTheDefaultAndSetLanguageIsKeptForTheNextRun()
    {
        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "German");
        // On a fresh install the device language only picks the default (German gives 0). A value
        // stored with SetLanguage wins on the next run, even when the device now reports Korean.
        Assert.Equal(0, Sm.GetLanguage());
        Sm.SetLanguage(3);
        Host.Reset(false);
        Host.Setting("STANDIN_LANGUAGE", "Korean");
        Assert.Equal(3, Sm.GetLanguage());
    }

    [Fact]
    public void StampsAndStickersAreKeptAcrossRunsAndASavedFifthStampReadsZero()
    {
        Host.Reset();
        Sm.ActiveSticker("Toy", 2);
        PlayerPrefs.SetInt("StampCount", 4);
        Host.Reset(false);
        Assert.Equal(4, Sm.GetStampCount());
        // The sticker activated before the restart is still counted after it.
        Assert.Equal(1, Sm.GetStickerCount());
        PlayerPrefs.SetInt("StampCount", 5);
        Host.Reset(false);
        // A stored stamp count of 4 is read back as 4, but a stored 5 reads as 0.
        Assert.Equal(0, Sm.GetStampCount());
    }
}
