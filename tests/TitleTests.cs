/*
 * Title sets the screen, country and test-mode settings, builds every loaded scene except Home,
 * then loads the title and runs the startup methods. The flow needs a version reply, which test
 * mode reads from a separate server path. A first run in KR stops at a permission notice, and the
 * screen aspect chooses the background layout, the UI root size and the intro video folder.
 */
using System.Linq;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;
using ZaldeVik.Util;

public class TitleTests : ServerFixture
{
    /// <summary>
    /// Version reply with no forced update and an empty notice. Its list data points at a URL the
    /// constructor serves.
    /// </summary>
    const string V = "{'app_info':{'force_update':0,'version':1,'notice':''},'listdata':{'localpath':'booklist.json','checksum':'a','url':'http://fs.live.example/l'}}";
    const string App = "/mybody_android_googlemarket_tablet";

    /// <summary>
    /// Every test serves the content list, plus a version and list for a second app path. That
    /// second version reply is built by host replacement.
    /// </summary>
    public TitleTests()
    {
        Serve("fs.live.example/l", "{}");
        Serve("fs.moreapps.example/app/version/simplemoreapps_android_googlemarket_phone", V.Replace("live", "moreapps"));
        Serve("fs.moreapps.example/l", "{}");
    }

    static void Title(string screen = null, string country = null, string testMode = null)
    {
        Host.Setting("STANDIN_SCREEN", screen);
        Host.Setting("STANDIN_COUNTRY", country);
        Host.Setting("STANDIN_TEST_MODE", testMode);
        SceneManager.sceneLoaded += (s, m) => { if (s.name != Scenes.Home) Scenes.BuildScene(s.name); };
        Host.LoadScene(Scenes.Title);
        Host.RunStartupMethods();
    }

    static bool Home() { return Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 15f); }

    [Fact]
    public void StartedInTestModeTheTitlePlaysPatchesFromTheTestServerAndGoesHomeOnceTheNoticeWasConfirmed()
    {
        Serve("app.test.example/version" + App, V);
        NewRun();
        // Marks the notice as already confirmed and stores language 1, so no dialog appears.
        PlayerPrefs.SetInt("PermissionNotice", 1);
        PlayerPrefs.SetInt("Lang", 1);
        Title(testMode: "1");
        Assert.IsType<AndroidApplication>(GameObject.Find("ZaldeVik.Util.SSApplication").GetComponent<SSApplication>().application);
        Host.Frame();
        // Stored language 1 selects the _kr idle animation and the ko intro clip.
        Assert.True(GameObject.Find("title").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("title_idle_kr"));
        Assert.Equal(1, Sc_SceneManager.Instance.GetLanguage());
        GameObject video = GameObject.Find("VideoPlayer"), box = GameObject.Find("LetterBox");
        Host.Seconds(1.1f);
        Assert.Same(Resources.Load<VideoClip>("Video/Intro1920/ko"), video.GetComponent<VideoPlayer>().clip);
        // The video and letterbox hide when the intro ends, and the main BGM starts.
        Assert.True(Host.RunUntil(() => !video.activeSelf, 10f));
        Assert.False(box.activeSelf);
        Assert.True(Sc_MainBGM.Instance.IsPlayBGM());
        float t = Time.time;
        Assert.True(Home());
        // Home follows the end of the intro after 2 to 3.5 seconds.
        Assert.InRange(Time.time - t, 2f, 3.5f);
        Assert.Null(Host.Dialog);
        Assert.Contains("Test mode for Android.", Host.Toasts);
    }

    [Fact]
    public void AFirstRunShowsTheNoticeOnlyInKoreaAndItsButtonLeadsHome()
    {
        Serve("fs.live.example/app/version" + App, V);
        NewRun();
        Title();
        Assert.True(Home());
        // Without a country the notice is skipped and its preference key is never written.
        Assert.Null(Host.Dialog);
        Assert.False(PlayerPrefs.HasKey("PermissionNotice"));

        NewRun();
        Title(country: "KR");
        Assert.True(Host.RunUntil(() => GameObject.Find("PermissionCanvas(Clone)") != null, 15f));
        PermissionNotice notice = GameObject.Find("PermissionCanvas(Clone)").GetComponent<PermissionNotice>();
        Host.Seconds(5f);
        Assert.Equal(Scenes.Title, Host.ActiveScene);
        // The notice freezes time, so the title stays put for 5 seconds.
        Assert.Equal(0f, Time.timeScale);
        // Only the two network permissions are listed as required, and the optional list is empty.
        Assert.Equal(new[] { "sspermission_internet", "sspermission_network_state" }, notice.requiredList.Cast<Transform>().Select(c => c.GetComponent<UnityEngine.UI.Image>().sprite.name));
        Assert.Equal(0, notice.optionalList.childCount);
        Host.Click(notice.button.gameObject);
        // The button restores time, stores the confirmation and lets the title continue home.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("PermissionNotice"));
        Assert.True(Home());
    }

    [Fact]
    public void NarrowerThanTwoToOneScreensGetTheLayoutOfTheirWidthAndTwoToOneTheWidest()
    {
        // Each tuple holds the screen size, the expected layout width and height, and the intro
        // folder. For example, 2160x1080 is 2:1 and gets 3326x1536 with Intro2436.
        foreach (var (screen, w, h, video) in new[] { ("1024x768", 1136, 640, "Intro1920"), ("1920x1080", 2048, 1536, "Intro1920"), ("2160x1080", 3326, 1536, "Intro2436") })
        {
            NewRun();
            Title(screen);
            Host.Frame();
            Transform other = GameObject.Find("TitleBgGroup").transform.Find("other");
            // Exactly one layout under "other" is active, named by width then height, for example
            // "1136640".
            Assert.Equal(new[] { $"{w}{h}" }, other.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
            UIRoot root = GameObject.Find("UI Root").GetComponent<UIRoot>();
            Assert.Equal((w, h), (root.manualWidth, root.manualHeight));
            Host.Seconds(1.1f);
            Assert.Same(Resources.Load<VideoClip>($"Video/{video}/en"), GameObject.Find("VideoPlayer").GetComponent<VideoPlayer>().clip);
        }
    }
}
