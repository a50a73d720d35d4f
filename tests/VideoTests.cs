/*
 * Scene builds ten episode buttons, a play target, hidden noise images, a video player whose board
 * buttons and slider call the scene's handlers, and a download manager. Enter serves each episode
 * and writes a local version file and a content list that gives each episode's address, MD5
 * checksum and size. It then starts a run, optionally as a paying user, with the chosen network
 * state. The tests follow fetching and the moving highlight, playback controls and wraparound,
 * locked episodes, reuse or refetch of files on disk, and network prompts.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;
using ZaldeVik.Util.Patcher;
using static Example.Build;

/// <summary>The video screen: episodes fetched from the servers stand-in, then chosen and played with touches.</summary>
public class VideoTests : ServerFixture
{
    /// <summary>
    /// Scene fills these static fields, so helpers can reach the objects after the run starts;
    /// every Enter replaces them.
    /// </summary>
    static GameObject[] btns;
    static GameObject play, board;
    static VideoPlayer player;
    static UISlider slider;

    static string Ep(int id) { return "episode " + id; }
    /// <summary>
    /// The path where episode files are expected. Got returns that file's text, or null when the
    /// file is absent.
    /// </summary>
    static string Dlc(int id) { return Application.persistentDataPath + "/DLC/gals/en_video" + id + ".mp4"; }
    static string Got(int id) { return File.Exists(Dlc(id)) ? File.ReadAllText(Dlc(id)) : null; }
    static string Sprite(GameObject go) { return go.GetComponent<UISprite>().spriteName; }
    /// <summary>
    /// The play target becomes active when the selected episode is ready.
    /// </summary>
    static bool Ready() { return Host.RunUntil(() => play.activeSelf, 5f); }

    static void Scene()
    {
        GameObject fw = BaseScene("VideoScene", 3);
        Obj("VideoScreen").Add<UISprite>();
        GameObject group = Obj("VideoButtonGroup");
        btns = new GameObject[10];
        for (int i = 0; i < 10; i++)
        {
            // Buttons sit one unit apart, from x -4.5 to 4.5 at y -3.
            btns[i] = Obj("v" + i, group, i - 4.5f, -3f);
            btns[i].Add<UISprite>();
            Box(btns[i], 0.9f, 0.9f);
            // Only v0 and v1 are tagged as free.
            btns[i].tag = i < 2 ? "FreeContents" : "NonFreeContents";
            Obj("Lock", btns[i]);
        }
        GameObject noise = Obj("NoiseGroup");
        Obj("N0", noise).SetActive(false);
        Obj("N1", noise).SetActive(false);
        play = Obj("Play", null, 0f, 1f);
        play.tag = "Player";
        Box(play, 2f, 2f);
        play.Add<Animator>();
        player = Obj("VideoPlayer").Add<VideoPlayer>();
        GameObject ui = Obj("RootPlayUI");
        ui.Add<UIPanel>();
        board = Obj("PlayBoard", ui);
        slider = Obj("Slider", ui).Add<UISlider>();
        fw.Add<Sc_AnimationEventController>();
        Sc_VideoScene scene = fw.Add<Sc_VideoScene>();
        slider.onChange.Add(new EventDelegate(scene, "SlidePlay"));
        foreach (string b in new[] { "PlayBtn", "PauseBtn", "NextBtn", "PrevBtn" })
        {
            GameObject go = Button(b, board);
            // Next and Prev share MoveVideoBtn, and Play and Pause share PlayBtn. When the handler
            // takes a parameter, the button object is passed so the handler can tell which one was
            // pressed.
            EventDelegate d = new EventDelegate(scene, b == "NextBtn" || b == "PrevBtn" ? "MoveVideoBtn" : "PlayBtn");
            if (d.parameters != null)
            {
                d.parameters[0].value = go;
            }
            go.GetComponent<UIButton>().onClick.Add(d);
        }
        fw.Add<Sc_DownloadManager>().downProgress = Obj("DownProgress").Add<UISlider>().gameObject;
    }

    /// <summary>Serves the episodes, leaves the patch's content list (EN) naming them, and enters the screen.</summary>
    void Enter(string network, bool paid, params int[] ids)
    {
        string list = string.Join(",", ids.Select(i =>
        {
            Serve("fs.live.example/v" + i, Ep(i));
            // The checksum is the uppercase hex MD5 of the served text's UTF-8 bytes. The size is
            // the text length, which equals the byte count for this ASCII text.
            string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Ep(i))));
            return $"{{'lang':'EN','album_item_id':{i},'data':{{'url':'http://fs.live.example/v{i}','checksum':'{md5}','size':{Ep(i).Length}}}}}";
        }));
        Play.NewRun("VideoScene", () =>
        {
            if (paid)
            {
                // Purchasing inside the build makes this a paying run.
                Sc_SceneManager.Instance.Purchasing();
            }
            Scene();
        });
        SceneManager.sceneLoaded += (s, mode) => { if (s.name == Scenes.Loading) Scenes.BuildLoading(); };
        // The proxy routes the scene's requests to the served replies. The network setting is
        // wifi, mobile or none.
        Host.Setting("HTTP_PROXY", proxy);
        Host.Setting("STANDIN_NETWORK", network);
        Directory.CreateDirectory(PatchManager.localFolderPath);
        // The version file names b.json as the list, and b.json holds the English album entries.
        File.WriteAllText(Path.Combine(PatchManager.localFolderPath, "version_data.json"), "{'listdata':{'localpath':'b.json'}}");
        File.WriteAllText(Path.Combine(PatchManager.localFolderPath, "b.json"), "{'data':{'album_list':[" + list + "]}}");
    }

    [Fact]
    public void AfterTheNoiseIntroTheEpisodesAreFetchedWithTheHighlightMovingThenPlayUnlocks()
    {
        Enter("wifi", false, 1, 2);
        Assert.False(play.activeSelf);
        Assert.Equal("v0_off", Sprite(btns[0]));
        // While fetching, the highlight moves from v0 to v1.
        Assert.True(Host.RunUntil(() => Sprite(btns[1]) == "v1_off", 3f));
        Assert.Equal("v0_on", Sprite(btns[0]));
        Assert.True(GameObject.Find("DownProgress"));
        Assert.True(Ready());
        Assert.Equal(new[] { Ep(1), Ep(2) }, new[] { Got(1), Got(2) });
        Assert.Equal(new[] { "v0_off", "v1_on" }, new[] { Sprite(btns[0]), Sprite(btns[1]) });
        // The progress bar is removed once both files are written.
        Assert.False(GameObject.Find("DownProgress"));
        Assert.Null(Host.Dialog);
    }

    static void Click(string b) { Host.Click(board.transform.Find(b).gameObject); }

    [Fact]
    public void PlayTapPlaysTheEpisodeThenTheNextWithTheBoardAndItsButtons()
    {
        Enter("wifi", true, 1, 2, 10);
        Assert.True(Ready());
        AudioSource bgm = GameObject.Find("MainBGM").GetComponent<AudioSource>();
        bgm.Play();
        Host.Tap(Play.At(play));
        // The tap on play stops the main BGM before playback starts.
        Assert.False(bgm.isPlaying);
        Assert.True(Host.RunUntil(() => player.isPlaying, 2f));
        Assert.Equal(Dlc(1), player.url);
        Assert.True(board.activeSelf);
        Host.Seconds(1f);
        Assert.InRange(slider.value, 0.4f, 0.6f);
        // The slider follows playback as frame / 59, about 0.5 after one second. When episode 1
        // ends, episode 2 starts by itself.
        Assert.Equal(player.frame / 59f, slider.value, 1);
        Assert.True(Host.RunUntil(() => player.url == Dlc(2) && player.isPlaying, 3f));

        Click("PauseBtn");
        Assert.False(player.isPlaying);
        UIPanel ui = GameObject.Find("RootPlayUI").GetComponent<UIPanel>();
        // Pausing hides the play UI.
        Assert.Equal(0f, ui.alpha);
        Host.Tap(Play.At(play));
        // A tap shows the UI again. It stays about 4.5 seconds and then fades out.
        Assert.True(Host.RunUntil(() => ui.alpha == 1f, 1f));
        Host.Seconds(4.5f);
        Assert.Equal(1f, ui.alpha);
        Assert.True(Host.RunUntil(() => ui.alpha == 0f, 1f));
        slider.value = 0.5f;
        // A slider value of 0.5 seeks to frame 30.
        Assert.Equal(30, player.frame);
        Click("PlayBtn");
        Assert.True(player.isPlaying);

        Click("PrevBtn");
        Assert.Equal(Dlc(1), player.url);
        Click("PrevBtn");
        // Prev from episode 1 wraps to the last listed episode, 10, and Next from 10 wraps back to
        // 1.
        Assert.Equal(Dlc(10), player.url);
        Click("NextBtn");
        Assert.Equal(Dlc(1), player.url);
        Assert.True(Host.RunUntil(() => player.isPlaying, 1f));
        Assert.True(Host.RunUntil(() => player.url != Dlc(1), 3f));
        Host.Frame(2);
        // Playback of episode 1 still runs through to episode 2.
        Assert.Equal(Dlc(2), player.url);
    }

    [Fact]
    public void EpisodeTapMovesHighlightAndPictureThroughNoiseAndALockedOneSellsAndLeaves()
    {
        Enter("wifi", false, 1, 2);
        Assert.True(Ready());
        Host.Tap(Play.At(btns[1]));
        Assert.Equal(new[] { "v0_on", "v1_off" }, new[] { Sprite(btns[0]), Sprite(btns[1]) });
        // Picking an episode shows its picture and hides play while a noise image shows, until the
        // episode is ready again.
        Assert.Equal("lungs", Sprite(GameObject.Find("VideoScreen")));
        Assert.False(play.activeSelf);
        Assert.True(GameObject.Find("N0"));
        Assert.True(Ready());
        Host.Tap(Play.At(btns[2]));
        Assert.Equal("fivesenses", Sprite(GameObject.Find("VideoScreen")));
        Assert.True(Ready());
        Host.Tap(Play.At(play));
        // Play on a locked episode opens the buy popup, and the scene then goes home.
        Assert.True(Play.UntilOpen("PopupBuy", 2f));
        Assert.True(Home());
    }

    static bool Home() { return Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 5f); }

    [Fact]
    public void FreeUserGetsEpisodesOneAndTwoOnlyAFileOfTheListedSizeIsNotFetchedAgainNorWatchedAfter()
    {
        Enter("wifi", false, 1, 2, 3);
        Directory.CreateDirectory(Path.GetDirectoryName(Dlc(1)));
        File.WriteAllText(Dlc(1), Ep(9));
        File.WriteAllText(Dlc(2), "short");
        Assert.True(Ready());
        // A file of the listed size is kept even though its text differs. The short file is
        // fetched again, and episode 3 is not fetched for a free user.
        Assert.Equal(new[] { Ep(9), Ep(2), null }, new[] { Got(1), Got(2), Got(3) });

        Enter("wifi", true, 1, 2, 3);
        Assert.True(Ready());
        // A paying run fetches episode 3.
        Assert.Equal(Ep(3), Got(3));

        Enter("wifi", false, 1);
        Directory.CreateDirectory(Path.GetDirectoryName(Dlc(1)));
        File.WriteAllText(Dlc(1), Ep(1));
        Assert.True(Ready());
        Host.Setting("STANDIN_NETWORK", "none");
        Host.Frame(2);
        // When every file is already present, losing the network later brings no dialog.
        Assert.Null(Host.Dialog);
    }

    [Fact]
    public void AFileFailingItsChecksumIsNotWrittenAndIsFetchedAgain()
    {
        Enter("wifi", false, 1);
        Serve("fs.live.example/v1", Ep(9));
        Host.Seconds(1.5f);
        // The served text fails its checksum, so nothing is written.
        Assert.Null(Got(1));
        Host.Tap(Play.At(btns[1]));
        // Tapping an episode that is still missing shows the downloading dialog. After the right
        // text is served, the file is fetched again.
        Assert.Equal("Downloading...", Host.Dialog[1]);
        Host.Answer(true);
        Serve("fs.live.example/v1", Ep(1));
        Assert.True(Ready());
        Assert.Equal(Ep(1), Got(1));
    }

    [Fact]
    public void OnMobileDataOkFetchesAndCancelGoesHomeWithoutNetworkTheAlertGoesHome()
    {
        Enter("mobile", false, 1);
        Assert.True(Host.RunUntil(() => Host.Dialog != null, 2f));
        Assert.StartsWith("No wi-fi connection.", Host.Dialog[1]);
        Host.Frame(10);
        // On mobile data nothing is fetched until the prompt is accepted.
        Assert.Null(Got(1));
        Host.Answer(true);
        Assert.True(Ready());
        Assert.Equal(Ep(1), Got(1));

        Enter("mobile", false, 1);
        Assert.True(Host.RunUntil(() => Host.Dialog != null, 2f));
        Host.Answer(false);
        // Cancelling the mobile-data prompt goes home without fetching.
        Assert.True(Home());
        Assert.Null(Got(1));

        Enter("none", false, 1);
        Assert.True(Host.RunUntil(() => Host.Dialog != null, 2f));
        // With no network the alert has only a confirm path, and confirming goes home.
        Assert.StartsWith("Unable to get proper network", Host.Dialog[1]);
        Host.Answer(true);
        Assert.True(Home());
    }
}
