/*
 * Exercises the more-apps data loader, its scrolling screen and its icon button against JSON
 * served from this test's own content folder. The constructor writes a version file whose list url
 * points at a list file, builds that list from the Img, Entry and Link helpers, and writes PNG
 * files for some of the image names. Open and Start begin a fresh run and drive
 * MoreAppsDataManager.SetData to completion before any screen exists, so every screen test starts
 * with the data already fetched. A sceneLoaded handler builds the screen's manager and both
 * canvases each time the scene loads.
 */
using System.IO;
using System.Linq;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZaldeVik.Util;
using ZaldeVik.Util.MoreApps;
using static Example.Build;

/// <summary>The more-apps screen and icon button on the servers stand-in's more-apps data.</summary>
public class MoreAppsTests : ServerFixture
{
    /// <summary>
    /// Url is a JSON fragment in single quotes, left open so that Img can close the quote after the
    /// file name; Scene is the name that the loader hook and the ActiveScene checks compare
    /// against.
    /// </summary>
    const string Scene = "MoreAppsScene", Url = "'url':'http://fs.moreapps.example/";

    /// <summary>
    /// Joins the url, checksum and size fields, leaving out any field whose text contains drop; for
    /// example Img("u.png", "url") keeps only checksum and size. With the default drop all three
    /// fields are kept.
    /// </summary>
    static string Img(string file, string drop = "") => string.Join(",", new[] { Url + file + "'", "'checksum':'x'", "'size':24" }.Where(f => drop == "" || !f.Contains(drop)));

    /// <summary>
    /// The doubled braces are literal braces. The cond.lang block is added only when lang is given,
    /// so Entry("k", "banner", Img("k.png"), "ko") gives an entry limited to "ko" whose img_banner
    /// object holds the image fields.
    /// </summary>
    static string Entry(string id, string kind, string img, string lang = null) => $"{{'id':'{id}',{(lang == null ? "" : $"'cond':{{'lang':'{lang}'}},")}'img_{kind}':{{{img}}}}}";

    /// <summary>
    /// Gives urlscheme "&lt;id&gt;://" and, only when store is true, store_id "st.&lt;id&gt;";
    /// Link("i", false) has no store_id.
    /// </summary>
    static string Link(string id, bool store = true) => $"{{'id':'{id}','urlscheme':'{id}://'{(store ? $",'store_id':'st.{id}'" : "")}}}";

    public MoreAppsTests()
    {
        // The listdata url names the list path that is served a few lines below, so the loader
        // fetches the list from there.
        Serve("fs.moreapps.example/app/version/simplemoreapps_android_googlemarket_phone", "{'app_info':{'force_update':0,'version':1},'listdata':{'localpath':'l.json','checksum':'c','url':'http://fs.moreapps.example/l'}}");
        // a, b and c are complete, and a also carries a color; k is limited to Korean; u, s and z
        // each lack one image field; i reuses a.png, but its link is built without a store id.
        string banners = string.Join(",", Entry("a", "banner", Img("a.png") + ",'color':'#FF0000'"), Entry("b", "banner", Img("b.png")), Entry("c", "banner", Img("c.png")),
            Entry("k", "banner", Img("k.png"), "ko"), Entry("u", "banner", Img("u.png", "url")), Entry("s", "banner", Img("s.png", "checksum")),
            Entry("z", "banner", Img("z.png", "size")), Entry("i", "banner", Img("a.png")));
        // Every id in "abckusz" gets a link with a store id, and i gets one without.
        string links = string.Join(",", "abckusz".Select(c => Link(c.ToString())).Append(Link("i", false)));
        // Icons: a is complete, k is Korean-only, u lacks its url and z lacks its size.
        string icons = string.Join(",", Entry("a", "icon", Img("n.png")), Entry("k", "icon", Img("k.png"), "ko"), Entry("u", "icon", Img("n.png", "url")), Entry("z", "icon", Img("n.png", "size")));
        Serve("fs.moreapps.example/l", $"{{'banners':[{banners}],'linkinfo':[{links}],'icons':[{icons}]}}");
        // Only a.png, k.png and n.png exist, with widths 7, 8 and 5, so a sprite's width shows
        // which file it came from; b.png and c.png are never written.
        Png("a.png", 7);
        Png("k.png", 8);
        Png("n.png", 5);
    }

    /// <summary>A 24-byte PNG header of the given width, the size the data gives.</summary>
    void Png(string file, byte width)
    {
        // 24 bytes matches the 'size':24 that Img declares. The target folder must already exist,
        // because WriteAllBytes creates no directories; the constructor's Serve calls create it
        // first.
        byte[] b = new byte[24];
        b[0] = 0x89; b[1] = (byte)'P'; b[2] = (byte)'N'; b[3] = (byte)'G'; b[19] = width; b[23] = 1;
        File.WriteAllBytes(Path.Combine(dir, "content", "fs.moreapps.example", file), b);
    }

    /// <summary>A new run on a phone that has passed home (data fetched at start), then the screen.</summary>
    void Open(string screen = "1920x1080", string language = "English")
    {
        // Start fetches the data before any scene is built, so the screen opens on loaded data.
        Start(language);
        Host.Setting("STANDIN_SCREEN", screen);
        Button("InfoButton");
        Scenes.BuildPopupRoot();
        Host.Frame();
        // The handler stays subscribed, so later loads of the screen, such as JumpToMoreApps or
        // the back button's trip through loading, are built too.
        SceneManager.sceneLoaded += (s, m) =>
        {
            if (s.name == Scenes.Loading) Scenes.BuildLoading();
            if (s.name == Scene) BuildScene();
        };
        Host.LoadScene(Scene);
        Host.Frame();
    }

    void Start(string language = "English")
    {
        NewRun();
        Host.Setting("STANDIN_LANGUAGE", language);
        // Fails the test if SetData has not finished within Runner's default ten seconds.
        Assert.True(Runner.Run(MoreAppsDataManager.Instance.SetData()));
    }

    static void BuildScene()
    {
        GameObject manager = Obj("MoreAppsManager");
        // Adding the component while the object is inactive delays Unity's Awake and OnEnable
        // until SetActive(true), by which point both canvases are assigned.
        manager.SetActive(false);
        MoreAppsSceneManager sm = manager.Add<MoreAppsSceneManager>();
        sm.landscapeCanvas = Canvas("Landscape");
        sm.portraitCanvas = Canvas("Portrait");
        manager.SetActive(true);
    }

    static GameObject Canvas(string name)
    {
        // Builds the hierarchy canvas > Scroll View > Viewport > Content (grid), plus a title bar
        // holding Btn_back and a hidden Loading panel. The canvas starts inactive, so the manager
        // decides which orientation to show.
        GameObject c = Obj(name), view = Obj("Viewport", Obj("Scroll View", c)), bar = Obj("Title Bar", c);
        view.Add<Image>();
        Obj("Content", view).Add<GridLayoutGroup>();
        bar.Add<Image>();
        Obj("Btn_back", bar).Add<Button>();
        Obj("Loading", c).SetActive(false);
        c.SetActive(false);
        return c;
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so this resolves to the Content of whichever
    /// canvas is shown.
    /// </summary>
    static RectTransform Content => (RectTransform)GameObject.Find("Content").transform;

    static GameObject Banner(int i) => Content.GetChild(i).gameObject;

    static Image Picture(int i) => Banner(i).transform.Find("Image").GetComponent<Image>();

    static bool Clicked() => GameObject.Find("SSSoundManager").GetComponents<AudioSource>().Any(a => a.isPlaying && a.clip.name == "Click");

    static bool GateOpen => KidsLock.instance && KidsLock.instance.gameObject.activeSelf;

    /// <summary>
    /// Each request recorded under the log path is stored as its own file, so the result holds one
    /// body per logged event.
    /// </summary>
    string[] Logs() => Directory.GetFiles(Path.Combine(dir, "record", "log.example", "q.php")).Select(File.ReadAllText).ToArray();

    [Fact]
    public void ScreenLaysOutTheLanguagesBannersHidesUnfetchedOnesAndGoesBackHome()
    {
        Open();
        Assert.Null(GameObject.Find("Portrait"));
        GameObject loading = GameObject.Find("Landscape").transform.Find("Loading").gameObject;
        Assert.True(loading.activeSelf);
        // The loading panel is shown first and must hide within ten seconds.
        Assert.True(Host.RunUntil(() => !loading.activeSelf, 10f));
        Host.Seconds(0.6f);
        // In English, k is dropped by language, u, s and z by their missing fields, and i by its
        // missing store id, which leaves a, b and c.
        Assert.Equal(3, Content.childCount);
        // Only a is active, since the b and c images are never served.
        Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => Banner(i).activeSelf));
        Assert.Equal(7, Picture(0).sprite.texture.width);
        Color mask = Banner(0).GetComponent<Image>().color;
        // Comes from a's '#FF0000' color.
        Assert.Equal((1f, 0f, 0f), (mask.r, mask.g, mask.b));
        Assert.True(mask.a >= 1f && Picture(0).color.a >= 1f);
        Assert.Equal(550f + 2 * 50f, Content.sizeDelta.x);

        // Escape first closes the gate that the banner tap opened and leaves the screen in place;
        // only the second Escape plays the click and returns home.
        Host.Click(Banner(0));
        Host.Seconds(0.3f);
        Host.Key(KeyCode.Escape);
        Host.Seconds(0.6f);
        Assert.False(GateOpen);
        Assert.Equal(Scene, Host.ActiveScene);
        Host.Key(KeyCode.Escape);
        Assert.True(Clicked());
        Assert.True(Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 5f));

        // a.png is rewritten with width 6, yet the reopened screen still shows width 7, so the
        // test expects the image loaded earlier rather than a fresh read of the file.
        Png("a.png", 6);
        Sc_SceneManager.Instance.JumpToMoreApps();
        Host.Seconds(1f);
        Assert.Equal(7, Picture(0).sprite.texture.width);
        Host.Click(GameObject.Find("Btn_back"));
        Assert.True(Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 5f));

        // A portrait Korean run: only the Portrait canvas is active, and k, as the fourth kept
        // banner (a, b, c, k), sits at index 3 with k.png's width 8.
        Open("1080x1920", "Korean");
        Host.Seconds(1f);
        Assert.Null(GameObject.Find("Landscape"));
        Assert.Equal(8, Picture(3).sprite.texture.width);
        Assert.Equal(693f + 2 * 50f, Content.sizeDelta.y);
        // The viewport's height is the 1920-pixel screen height less 286.
        Assert.Equal(1920f - 286f, GameObject.Find("Viewport").GetComponent<RectTransform>().sizeDelta.y);
    }

    [Fact]
    public void PassedGateOpensTheInstalledAppElseItsStorePageAndLogsOnce()
    {
        Open(language: "Afrikaans"); // the gate's language before it first opens
        Host.Seconds(1f);
        Host.Click(Banner(0));
        Assert.True(GateOpen);
        Assert.True(Clicked());
        // Tapping the shown digits in order passes the gate; with nothing installed, a's store id
        // goes into the store url.
        PopupTests.EnterDigits(d => d);
        Host.Seconds(0.5f);
        Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=st.a" }, Host.OpenedUrls);

        // Setting a's urlscheme as installed makes the next pass launch the app; the store url
        // list still holds only the first entry.
        Host.Setting("STANDIN_INSTALLED", "a://");
        Host.Click(Banner(0));
        PopupTests.EnterDigits(d => d);
        Host.Seconds(0.5f);
        Assert.Equal(new[] { "a://" }, Host.LaunchedApps);
        Assert.Single(Host.OpenedUrls);
        Host.Seconds(1f);
        // One "moreapps_btn" event is expected per pass, so two passes give two.
        Assert.Equal(2, Logs().Count(l => l.Contains("\"moreapps_btn\"")));
    }

    [Fact]
    public void IconButtonLoadsTheDataShowsAnAppIconAndOpensTheScreenOnlyOnline()
    {
        NewRun();
        GameObject icon = Obj("MoreAppsIcon");
        // Inactive while the fields are assigned, so its start-up code sees them.
        icon.SetActive(false);
        MoreAppsButtonManager bm = icon.Add<MoreAppsButtonManager>();
        bm.iconImage = icon.Add<Image>();
        bm.iconButton = icon.Add<Button>();
        icon.SetActive(true);
        // The button is enabled only once data and icon are ready; width 5 is n.png, a's icon,
        // since u and z are incomplete and k is Korean-only.
        Assert.True(Host.RunUntil(() => bm.iconButton.enabled, 10f));
        Assert.Equal(5, bm.iconImage.sprite.texture.width);

        // Offline, the tap does nothing at all: not even the sound manager is created.
        Host.Setting("STANDIN_NETWORK", "none");
        Host.Click(icon);
        Assert.Null(GameObject.Find("SSSoundManager"));
        Host.Setting("STANDIN_NETWORK", "wifi");
        Host.Click(icon);
        Assert.True(Clicked());
        Assert.Equal(Scene, Host.ActiveScene);
    }

    [Fact]
    public void DataKeepsCompleteEntriesForTheDeviceLanguage()
    {
        foreach (string language in new[] { "English", "Korean" })
        {
            // Start makes a new run for each language, so the two passes share no state.
            Start(language);
            MoreAppsDataManager data = MoreAppsDataManager.Instance;
            string extra = language == "Korean" ? "k" : "";
            // Keys are expected in list order, with k added only for Korean.
            Assert.Equal(("abc" + extra).Select(c => c.ToString()), data.m_bannerData.Keys);
            Assert.Equal(("a" + extra).Select(c => c.ToString()), data.m_iconData.Keys);
            Assert.Equal("st.a", data.m_bannerData["a"].stordId);
        }
    }
}
