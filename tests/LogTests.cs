using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using ZaldeVik.Util;
using ZaldeVik.Util.Patcher;

public class LogTests : ServerFixture
{
    const string Push = "push.service.example/mybody_android_googlemarket/subscribe";

    /// <summary>
    /// Each log post body starts with "data=", which is cut off before the JSON is parsed.
    /// </summary>
    JObject[] Logs() { return Posts("log.example/q.php").Select(p => JObject.Parse(p.Substring("data=".Length))).ToArray(); }

    static string[] Values(JToken o, params string[] keys) { return keys.Select(k => o[k].ToString()).ToArray(); }

    [Fact]
    public void AnEventLogPostsOneBatchWithTheDeviceFieldsAndTheEventUnlessMuted()
    {
        NewRun();
        // The country is set as KR but appears lower case in the batch.
        Host.Setting("STANDIN_COUNTRY", "KR");
        Runner.Run(LogSender.SendEventLog("play", new Dictionary<string, object> { { "stage", 3 } }));
        JObject batch = Logs().Single();
        Assert.Equal(new[] { "mybody_android_googlemarket", "en", "kr", "android", "10", "standin-device-0001", "StandIn Phone", "1.0.0", "kr.co.zaldevik.mybody", "gals" },
            Values(batch, "cms_id", "lang", "country", "os", "os_ver", "id", "device", "app_ver", "app_id", "variant"));
        JToken e = batch["log"].Single();
        Assert.Equal(new[] { "play", "3" }, Values(e, "event", "stage"));
        Assert.True(DateTime.TryParse(e["time"].ToString(), out _));

        SettingInspector.Instance.MuteEventLog = true;
        Runner.Run(LogSender.SendEventLog("muted"));
        Assert.Single(Logs());
    }

    [Fact]
    public void AFailedBatchIsKeptAndSentWithTheNextEvent()
    {
        // With the server stopped, a and b fail and are saved; after Up, the next run sends c with
        // them, newest first, and deletes the file.
        Server.StandInServer.Stop();
        NewRun();
        Runner.Run(LogSender.SendEventLog("a"));
        string failed = Path.Combine(PatchManager.localFolderPath, "send_failed_event.json");
        Assert.Contains("\"a\"", File.ReadAllText(failed));
        Runner.Run(LogSender.SendEventLog("b"));

        Up();
        NewRun(false);
        Runner.Run(LogSender.SendEventLog("c"));
        Assert.Equal(new[] { "c", "b", "a" }, Logs().Single()["log"].Select(l => l["event"].ToString()));
        Assert.False(File.Exists(failed));
    }

    [Fact]
    public void PlayTimeLessPausesIsSentOnceAsTtsByTheNextRun()
    {
        NewRun();
        Assert.NotNull(TimeChecker.Instance);
        // 10.5 seconds in focus plus 5 more after the pause gives 15.5 seconds, logged as stime
        // "15"; the 5 paused seconds are left out, and two later runs send it only once.
        Host.Seconds(10.5f);
        Host.Focus(false);
        Host.Seconds(5f);
        Host.Focus(true);
        Host.Seconds(5f);
        Host.Focus(false);
        for (int run = 0; run < 2; run++)
        {
            NewRun(false);
            Assert.NotNull(TimeChecker.Instance);
            Host.Frame(2);
        }
        Assert.Equal(new[] { "tts", "15" }, Values(Logs().Single()["log"].Single(), "event", "stime"));
    }

    void PushRun(bool newInstall, string language, int posts)
    {
        NewRun(newInstall);
        Host.Setting("STANDIN_LANGUAGE", language);
        Host.RunStartupMethods();
        Assert.True(Host.RunUntil(() => Posts(Push).Length == posts, 5f));
    }

    [Fact]
    public void PushRegistersTheDeviceAndSubscribesToAllItsLanguageAndCountry()
    {
        // Italian becomes language "it" with country "us"; country topics use upper case, as in
        // ss_topic_US.
        PushRun(true, "Italian", 1);
        Assert.Equal(new[] { "fcm", "mybody_android_googlemarket", "fcm-standin-device-0001", "it", "us", "active" },
            Values(JObject.Parse(Posts(Push)[0]), "method", "appname", "devicetoken", "language", "country", "status"));
        Assert.Equal(new[] { "+ss_topic_all", "+ss_topic_it", "+ss_topic_US" }, Host.Topics);
        Assert.Equal("ss_topic_all|ss_topic_it|ss_topic_US|", PlayerPrefs.GetString("subscriptedTopics", ""));
    }

    [Fact]
    public void ALaterRunSwapsAChangedLanguageTopicAndKeepsTheOthers()
    {
        PushRun(true, "English", 1);
        // Switching to Korean adds ko and removes en, keeping all and US; a third run in the same
        // language changes no topics.
        PushRun(false, "Korean", 2);
        Assert.Equal(new[] { "+ss_topic_ko", "-ss_topic_en" }, Host.Topics);
        Assert.Equal("ss_topic_all|ss_topic_US|ss_topic_ko|", PlayerPrefs.GetString("subscriptedTopics", ""));
        PushRun(false, "Korean", 3);
        Assert.Empty(Host.Topics);
    }

    [Fact]
    public void ThePhoneAnswersPermissionsTestModeAndAppsFromItsSettings()
    {
        NewRun();
        SSApplication.IApplication phone = SSApplication.Instance.application;
        // Camera is set to ShouldAsk, so a dialog comes first and no request is made until it is
        // answered; the mic is refused without a dialog.
        Host.Permission("android.permission.CAMERA", AndroidRuntimePermissions.Permission.ShouldAsk, true);
        bool? answer = null;
        phone.PermissionCheck(SSPermissionDefine.Camera, ok => answer = ok);
        Assert.Equal("Our app does not have access to your camera.", Host.Dialog[1]);
        Assert.Empty(Host.PermissionRequests);
        Host.Answer(true);
        Assert.True(answer);
        Assert.True(phone.IsPermission(SSPermissionDefine.Camera));
        phone.PermissionCheck(SSPermissionDefine.Mic, ok => answer = ok);
        Assert.False(answer);
        Assert.False(phone.IsPermission(SSPermissionDefine.Mic));
        typeof(SSApplication).Assembly.GetType("ZaldeVik.Util.PermissionManager").GetMethod("RequestPermissionAndroid").Invoke(null, new object[] { SSPermissionDefine.StorageWrite });
        Assert.Equal(new[] { "android.permission.CAMERA", "android.permission.RECORD_AUDIO", "android.permission.WRITE_EXTERNAL_STORAGE" }, Host.PermissionRequests);

        Assert.False(phone.IsTestMode());
        Host.Setting("STANDIN_TEST_MODE", "1");
        Assert.True(phone.IsTestMode());
        Assert.Equal(new[] { "Test mode for Android." }, Host.Toasts);

        // Installed apps are matched by package name or by scheme prefix, and only found apps are
        // launched.
        Host.Setting("STANDIN_INSTALLED", "com.other.app,otherapp://");
        Host.Setting("STANDIN_COUNTRY", "KR");
        Host.Setting("STANDIN_LANGUAGE", "Korean");
        Host.Setting("STANDIN_OS_VERSION", "13");
        Assert.Equal(new[] { "KR", "ko", "13" }, new[] { NativeManager.GetCountryCodeFromNative(), NativeManager.GetLanguageCodeFromNative(), NativeManager.GetOsVersion() });
        Assert.True(NativeManager.DetectAppInstalled("otherapp://open"));
        Assert.False(NativeManager.DetectAppInstalled("none://"));
        Assert.False(NativeManager.DetectAppInstalledAndOpen("none://") || NativeHelper.DetectAosAppInstalledAndOpen("com.none"));
        Assert.True(NativeManager.DetectAppInstalledAndOpen("otherapp://open") && NativeHelper.DetectAosAppInstalledAndOpen("com.other.app"));
        Assert.Equal(new[] { "otherapp://open", "com.other.app" }, Host.LaunchedApps);
    }
}
