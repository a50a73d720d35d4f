/*
 * Tests the home scene and the event popups. Home starts a run whose scene callback sets the
 * network and language settings, optionally writes an events file, and builds the home; a second
 * sceneLoaded handler builds any other scene reached later. Event tests write version_data.json
 * into the app data folder, run ShowEventPopup directly through Show, and read event_history.json
 * back for expose counts and next times. Later moves every next time into the past, so every event
 * is due again.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZaldeVik.Util.Patcher;

/// <summary>Home: the strip, opening activities, the title, reminders and event popups.</summary>
public class HomeTests
{
    /// <summary>
    /// Start and end fields whose window covers the present, in the yyyyMMddHHmmss form that Hours
    /// also parses.
    /// </summary>
    const string Now = "\"start_date\":\"20000101000000\",\"end_date\":\"20990101000000\"";

    static string Dir { get { return Path.Combine(Application.persistentDataPath, "my_app_data"); } }

    /// <summary>
    /// With no proxy the network setting is "none"; otherwise HTTP_PROXY routes requests to the
    /// fixture server. Events are written inside the scene callback, before BuildHome reads them.
    /// </summary>
    static GameObject Home(bool newInstall = true, string lang = null, string events = null, string proxy = null)
    {
        Play.NewRun(Scenes.Home, () =>
        {
            Host.Setting(proxy == null ? "STANDIN_NETWORK" : "HTTP_PROXY", proxy ?? "none");
            Host.Setting("STANDIN_LANGUAGE", lang);
            if (events != null)
            {
                Write(events);
            }
            Scenes.BuildHome();
        }, newInstall);
        // This handler is added after NewRun and skips the home scene, so it only builds the
        // scenes that Go jumps to.
        SceneManager.sceneLoaded += (s, m) => { if (s.name != Scenes.Home) Scenes.BuildScene(s.name); };
        return GameObject.Find("MainObjectGroup");
    }

    static void Go(string scene)
    {
        if (scene == Scenes.Home) Sc_SceneManager.Instance.JumpToHomeScene(); else Sc_SceneManager.Instance.JumpToScene(scene);
        // A jump must pass through the loading scene within 1 second and reach the target within 5
        // more seconds; two frames then let the new scene start.
        Assert.True(Host.RunUntil(() => Host.ActiveScene == Scenes.Loading, 1f) && Host.RunUntil(() => Host.ActiveScene == scene, 5f));
        Host.Frame(2);
    }

    static float X(GameObject go) { return go.transform.localPosition.x; }

    /// <summary>
    /// Starts at screen (1000, 900) and moves step × i for i = 1..steps; with lift, it releases and
    /// waits 1.5 seconds for the glide. For example, (-30, 5) moves the finger 150 pixels left.
    /// </summary>
    static void Swipe(float step, int steps, bool lift = true)
    {
        Vector2 p = new Vector2(1000f, 900f);
        Host.Down(p);
        for (int i = 1; i <= steps; i++) Host.Move(p + new Vector2(step * i, 0f));
        if (lift) { Host.Up(); Host.Seconds(1.5f); }
    }

    static bool ClickSound()
    {
        // Detects the click by a playing clip named SoundManager_5.
        return GameObject.Find("SoundManager").GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip.name == "SoundManager_5");
    }

    [Fact]
    public void StripFollowsTheFingerTwiceGlidesOnReleaseWithinItsEndsAndStartsByFront()
    {
        GameObject strip = Home();
        // The strip starts at -1300. A 150-pixel drag left moves it 300 to -1600, then it glides
        // to between -3000 and -2500 after release. A 3000-pixel drag right stops it at -960, and
        // it stays there.
        Assert.Equal(-1300f, X(strip));
        Swipe(-30f, 5, false);
        Assert.Equal(-1600f, X(strip));
        Host.Up();
        Host.Seconds(1.5f);
        Assert.InRange(X(strip), -3000f, -2500f);
        Swipe(100f, 30, false);
        Assert.Equal(-960f, X(strip));
        Host.Up();
        Host.Seconds(1.5f);
        Assert.Equal(-960f, X(strip));

        Go("ImmuneGame");
        Go(Scenes.Home);
        strip = GameObject.Find("MainObjectGroup");
        // Coming back from ImmuneGame, the strip starts at -8050 and does not move further left;
        // coming back from BrainGame, it starts at -6277.5.
        Assert.Equal(-8050f, X(strip));
        Swipe(-100f, 5);
        Assert.Equal(-8050f, X(strip));
        Go("BrainGame");
        Go(Scenes.Home);
        Assert.Equal(-6277.5f, X(GameObject.Find("MainObjectGroup")));
    }

    [Fact]
    public void TapOpensTheActivityAfterHalfASecondAndALockedOneTheBuyPopupForFreeUsers()
    {
        Home();
        GameObject band = GameObject.Find("BandGame");
        Host.Down(Play.At(band));
        // A 300-pixel vertical drag over the activity opens nothing and plays no click.
        for (int i = 1; i <= 20; i++) Host.Move(Play.At(band) + new Vector2(0f, 15f * i));
        Host.Up();
        Host.Seconds(1f);
        Assert.False(ClickSound());
        Assert.Equal(Scenes.Home, Host.ActiveScene);

        Host.Tap(Play.At(band));
        Assert.True(ClickSound());
        // The tap plays the click at once, and the scene is still home at 0.45 seconds; it changes
        // within 2 seconds.
        Host.Seconds(0.45f);
        Assert.Equal(Scenes.Home, Host.ActiveScene);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "BandGame", 2f));

        Go(Scenes.Home);
        GameObject circle = GameObject.Find("CircleBoardGame");
        // For a free user the first child of CircleBoardGame is shown; the swipe brings it into
        // view, and tapping it opens PopupBuy and stays home.
        Assert.True(circle.transform.GetChild(0).gameObject.activeSelf);
        Swipe(-85f, 10);
        Host.Tap(Play.At(circle));
        Assert.True(Play.UntilOpen("PopupBuy", 1f));
        Host.Seconds(1f);
        Assert.Equal(Scenes.Home, Host.ActiveScene);

        // After Purchasing, the child is hidden and the same tap opens the activity.
        Sc_SceneManager.Instance.Purchasing();
        Go(Scenes.Home);
        circle = GameObject.Find("CircleBoardGame");
        Assert.False(circle.transform.GetChild(0).gameObject.activeSelf);
        Swipe(-85f, 10);
        Host.Tap(Play.At(circle));
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "CircleBoardGame", 2f));
    }

    [Fact]
    public void TitleFollowsTheLanguageChosenAndSaved()
    {
        Home();
        UISprite title = GameObject.Find("TitleName").GetComponent<UISprite>();
        Assert.Equal("main_title_en", title.spriteName);
        Host.Click(GameObject.Find("Korea"));
        Assert.Equal("main_title_ko", title.spriteName);
        // A new run that is not a fresh install keeps the chosen ko title.
        Home(false);
        Assert.Equal("main_title_ko", GameObject.Find("TitleName").GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void FirstRunSchedulesFiveRemindersInTheDeviceLanguageAndLogsUbidOnce()
    {
        // The first run happens under the Thai calendar; the reminder delays are 1, 2, 3, 7 and 14
        // days, and the logged year must still be the Gregorian DateTime.Now.Year.
        OnThaiCalendar(() =>
        {
            Home(lang: "Korean");
            Host.Seconds(0.6f);
        });
        Assert.Equal(new[] { 1, 2, 3, 7, 14 }, Host.Notifications.Select(n => (int)Math.Round(n.Delay.TotalDays)));
        Assert.Equal("후~ 후~ 풍선을 크게 불 수 있게 도와주세요!", Host.Notifications[1].Message);
        Assert.Contains("\"ubid\"", File.ReadAllText(Path.Combine(Dir, "send_failed_event.json")));
        Assert.Contains("\"" + DateTime.Now.Year + "-", File.ReadAllText(Path.Combine(Dir, "send_failed_event.json")));
        // A second run of the same install schedules no reminders.
        Home(false, "Korean");
        Host.Seconds(1f);
        Assert.Empty(Host.Notifications);
    }

    /// <summary>Runs a step on a phone whose calendar is the Thai Buddhist one (543 years ahead).</summary>
    static void OnThaiCalendar(Action step)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        // The finally block restores the culture even when the step throws.
        try { step(); } finally { CultureInfo.CurrentCulture = culture; }
    }

    static void Write(string events)
    {
        Directory.CreateDirectory(Dir);
        // Wraps the comma-joined events in an "event" array.
        File.WriteAllText(Path.Combine(Dir, "version_data.json"), "{\"event\":[" + events + "]}");
    }

    static string Ev(string id, string more = "", string type = "times", int value = 1, string dates = Now, string dialog = null)
    {
        // The more text is added after the dialog and must start with a comma. For example,
        // Ev("a") gives an alert dialog titled "a" with times expose value 1.
        return "{\"event_id\":\"" + id + "\"," + dates + ",\"expose\":{\"type\":\"" + type + "\",\"value\":" + value + "},\"dialog\":" + (dialog ?? "{\"type\":\"alert\",\"title\":\"" + id + "\"}") + more + "}";
    }

    static JToken[] History() { return JObject.Parse(File.ReadAllText(Path.Combine(Dir, "event_history.json")))["event_history"].ToArray(); }

    static double Hours(string id)
    {
        string next = (string)History().First(h => (string)h["event_id"] == id)["next_time"];
        // Parses with the invariant culture, so the Thai calendar does not change the hours.
        return (DateTime.ParseExact(next, "yyyyMMddHHmmss", CultureInfo.InvariantCulture) - DateTime.Now).TotalHours;
    }

    /// <summary>Time passes: every event is due again.</summary>
    static void Later()
    {
        string file = Path.Combine(Dir, "event_history.json");
        // The pattern needs the space after the colon, as written in the history file.
        File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "\"next_time\": \"\\d+\"", "\"next_time\": \"20000101000000\""));
    }

    /// <summary>A new run of the app that reaches ShowEventPopup; answers its dialog and returns its title.</summary>
    static string Show(bool ok = true)
    {
        Host.Reset(false);
        Host.Setting("STANDIN_INSTALLED", "yes://");
        IEnumerator e = EventPopupManager.ShowEventPopup();
        // Drains the coroutine in one go; any dialog it raised is answered, and null is returned
        // when nothing was shown.
        while (e.MoveNext()) { }
        string[] d = Host.Dialog;
        if (d != null) Host.Answer(ok);
        return d?[0];
    }

    [Fact]
    public void DueEventShowsOncePerRunAsAlertOrServedImageAndOkFollowsItsLink()
    {
        using ServerFixture server = new ServerFixture();
        // The image is served from the fixture's content folder under the image host's name,
        // through the proxy.
        string png = Path.Combine(server.dir, "content", "img.example", "e.png");
        Directory.CreateDirectory(Path.GetDirectoryName(png));
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
        Home(events: string.Join(",", Ev("a", ",\"url\":\"http://www.example/a\""),
            Ev("b", ",\"url\":\"http://www.example/api?action=purchaseopen\"", dialog: "{\"type\":\"image\",\"image\":{\"url\":\"http://img.example/e.png\"},\"ok_rect\":[0,0,1,1],\"close_rect\":[0,0,1,1]}")), proxy: server.proxy);
        Host.Seconds(0.6f);
        // Only event a shows on the first run, its OK opens its URL, and a later visit home in the
        // same run shows nothing, although b is still counted at 1.
        Assert.Equal("a", Host.Dialog[0]);
        Host.Answer(true);
        Assert.Equal(new[] { "http://www.example/a" }, Host.OpenedUrls);
        Assert.Equal(new[] { 0, 1 }, History().Select(h => (int)h["expose_value"]));
        Go(Scenes.Home);
        Host.Seconds(1f);
        Assert.True(Host.Dialog == null && GameObject.Find("PopupCanvas") == null);

        // The next run shows b as an image canvas; its OK on the purchaseopen link opens PopupBuy
        // instead of a URL.
        Home(false, proxy: server.proxy);
        Assert.True(Host.RunUntil(() => GameObject.Find("PopupCanvas") != null, 5f));
        Host.Click(GameObject.Find("ok"));
        Assert.True(Play.UntilOpen("PopupBuy", 1f));
        Assert.True(GameObject.Find("PopupCanvas") == null);
        Assert.Empty(Host.OpenedUrls);
        Assert.Equal(new[] { 0, 0 }, History().Select(h => (int)h["expose_value"]));
    }

    [Fact]
    public void EventFiltersKeepCurrentEventsForThisLanguageCountryBuyerAndInstalledApps()
    {
        Host.Reset();
        Write(string.Join(",", Ev("a"), Ev("ended", dates: "\"start_date\":\"20000101000000\",\"end_date\":\"20200101000000\""),
            Ev("early", dates: "\"start_date\":\"20980101000000\",\"end_date\":\"20990101000000\""),
            Ev("ko", ",\"language\":[\"ko_KR\"]"), Ev("en", ",\"language\":[\"ko\",\"en_US\"]"),
            Ev("kr", ",\"condition\":{\"allowed_country\":[\"KR\"]}"), Ev("us", ",\"condition\":{\"allowed_country\":[\"KR\",\"US\"]}"),
            Ev("free", ",\"condition\":{\"paid\":\"free\"}"), Ev("paid", ",\"condition\":{\"paid\":\"paid\"}"),
            Ev("has", ",\"condition\":{\"installed\":\"installed\",\"check_scheme\":\"yes://x\"}"),
            Ev("hasnt", ",\"condition\":{\"installed\":\"installed\",\"check_scheme\":\"no://x\"}"),
            Ev("not", ",\"condition\":{\"installed\":\"not\",\"check_scheme\":\"no://x\"}"),
            Ev("bare", ",\"condition\":{\"installed\":\"installed\"}"), "{" + Now + "}"));
        // Kept for a free user: a, en, us, free, has, not. Dropped: ended, early, ko, kr, paid,
        // hasnt, bare and the event without an id.
        Assert.Equal("a", Show());
        Assert.Equal("a en us free has not", string.Join(" ", History().Select(h => (string)h["event_id"])));
        Sc_SceneManager.Instance.Purchasing();
        // After a purchase, paid replaces free, and en shows because a has used its one showing.
        Assert.Equal("en", Show());
        Assert.Equal("a en us paid has not", string.Join(" ", History().Select(h => (string)h["event_id"])));
    }

    [Fact]
    public void ExposeTypesCountShowsUntilOkOrReturnAfterTheirPeriodOnAnyCalendar()
    {
        Host.Reset();
        Write(string.Join(",", Ev("t", value: 2), Ev("u", type: "until_ok"), Ev("p", type: "period", value: 0)));
        // t (times 2) is declined under the Thai calendar and comes back about 1 hour later; u
        // (until_ok) is declined; p (period) is accepted and comes back about 3 hours later; then
        // nothing is due.
        OnThaiCalendar(() => Assert.Equal("t", Show(false)));
        Assert.InRange(Hours("t"), 0.98, 1.0);
        Assert.Equal("u", Show(false));
        Assert.Equal("p", Show());
        Assert.InRange(Hours("p"), 2.98, 3.0);
        Assert.Null(Show());
        Later();
        Assert.Equal("t", Show());
        Assert.Equal("u", Show());
        Assert.Equal("p", Show());
        Assert.Null(Show());
        Later();
        Assert.Equal("p", Show());
        // After two rounds of Later, the expose values read 0 for t, 0 for u and 3 for p.
        Assert.Equal(new[] { 0, 0, 3 }, History().Select(h => (int)h["expose_value"]));
    }

    [Fact]
    public void RunInstalledAppLaunchesTheAppOrElseOpensTheUrlOnce()
    {
        Host.Reset();
        string run = ",\"url\":\"http://www.example/get\",\"condition\":{\"run_installed_app\":true},\"check_scheme\":";
        Write(string.Join(",", Ev("i", run + "\"yes://app\""), Ev("j", run + "\"no://app\"")));
        Assert.Equal("i", Show());
        Assert.Equal(new[] { "yes://app" }, Host.LaunchedApps);
        Assert.Empty(Host.OpenedUrls);
        Assert.Equal("j", Show());
        Assert.Empty(Host.LaunchedApps);
        Assert.Equal(new[] { "http://www.example/get" }, Host.OpenedUrls);
    }
}
