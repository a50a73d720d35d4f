/*
 * Provides the harness shared by the server-backed tests, then tests PatchManager's version check.
 * Runner drives a coroutine to its end on a new GameObject. ServerFixture starts a server over a
 * per-test temporary folder: files under its content subfolder are served by host and path, posted
 * bodies are recorded under its record subfolder, and NewRun resets the host with the proxy
 * pointed at that server. PatchTests serves a live version file and list, runs Patch, and checks
 * the files written to PatchManager.localFolderPath, the dialogs raised and the urls opened.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using ZaldeVik.Util.Patcher;

/// <summary>Runs the scripts' coroutines, as a scene script would.</summary>
public class Runner : MonoBehaviour
{
    /// <summary>
    /// Returns whether the routine finished within seconds of host time; the flag flips only after
    /// the routine's last step.
    /// </summary>
    public static bool Run(IEnumerator routine, float seconds = 10f)
    {
        bool done = false;
        new GameObject("Runner").AddComponent<Runner>().StartCoroutine(Then(routine, () => done = true));
        return Host.RunUntil(() => done, seconds);
    }

    static IEnumerator Then(IEnumerator routine, Action end)
    {
        // Yielding the IEnumerator makes Unity run it as a nested coroutine and resume here only
        // when it is done.
        yield return routine;
        end();
    }
}

/// <summary>The servers stand-in on a test's own content, reached through HTTP_PROXY.</summary>
public class ServerFixture : IDisposable
{
    /// <summary>
    /// xUnit creates a new test-class instance for each test, so each test gets its own folder.
    /// </summary>
    public readonly string dir = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
    public string proxy;

    public ServerFixture() { Up(); }

    /// <summary>
    /// The returned proxy address is what NewRun hands to the app as HTTP_PROXY.
    /// </summary>
    public void Up() { proxy = Server.StandInServer.Start(Path.Combine(dir, "content"), Path.Combine(dir, "record")); }

    public void Dispose()
    {
        // The server is stopped before its folder is deleted.
        Server.StandInServer.Stop();
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    public void Serve(string path, string text)
    {
        // The path is relative to the content folder, with the host as its first directory; the
        // directory is created because WriteAllText would not create it.
        path = Path.Combine(dir, "content", path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>The bodies posted to http://path, oldest first.</summary>
    public string[] Posts(string path)
    {
        string d = Path.Combine(dir, "record", path);
        // Orders by name length, then by name, so numeric names sort by value: "2" comes before
        // "10", which a plain string sort would reverse.
        return Directory.Exists(d) ? Directory.GetFiles(d).OrderBy(f => f.Length).ThenBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
    }

    /// <summary>A new run (on the same install unless newInstall) reaching the server.</summary>
    public void NewRun(bool newInstall = true, string network = "wifi")
    {
        Host.Reset(newInstall);
        // Applied after Reset, so they take effect for the new run.
        Host.Setting("HTTP_PROXY", proxy);
        Host.Setting("STANDIN_NETWORK", network);
    }
}

public class PatchTests : ServerFixture
{
    /// <summary>
    /// The dialog text expected when neither the server nor a cached copy gives a usable version.
    /// </summary>
    const string Fatal = "Could not connect to the server. The app will close.";

    public PatchTests()
    {
        Serve("fs.moreapps.example/app/version/simplemoreapps_android_googlemarket_phone", Version(0, 0, "m", "booklist.json", "http://fs.moreapps.example/l"));
        Serve("fs.moreapps.example/l", "{}");
    }

    /// <summary>
    /// checksum is what the patch compares to decide whether to fetch the list again; localpath is
    /// where the list is saved under the data folder.
    /// </summary>
    static string Version(int force, int version, string checksum, string localpath = "booklist.json", string url = "http://fs.live.example/l")
    {
        return $"{{'app_info':{{'force_update':{force},'version':{version},'notice':'Update'}},'listdata':{{'localpath':'{localpath}','checksum':'{checksum}','url':'{url}'}}}}";
    }

    void Live(string version, string list)
    {
        Serve("fs.live.example/app/version/mybody_android_googlemarket_tablet", version);
        Serve("fs.live.example/l", list);
    }

    bool Patch(bool newInstall = true, string network = "wifi")
    {
        NewRun(newInstall, network);
        return Runner.Run(PatchManager.Patch());
    }

    static string Data(string file) { return File.ReadAllText(Path.Combine(PatchManager.localFolderPath, file)); }

    [Fact]
    public void PatchWritesVersionAndListAndReplacesTheListOnlyWhenItsChecksumChanges()
    {
        // A first install writes both the version file and the list.
        Live(Version(0, 1, "a"), "{'n':1}");
        Assert.True(Patch());
        Assert.Contains("'a'", Data("version_data.json"));
        Assert.Equal("{'n':1}", Data("booklist.json"));

        // Same checksum "a", so the changed list is not fetched.
        Live(Version(0, 1, "a"), "{'n':2}");
        Assert.True(Patch(false));
        Assert.Equal("{'n':1}", Data("booklist.json"));

        // A new checksum replaces the list.
        Live(Version(0, 1, "b"), "{'n':2}");
        Assert.True(Patch(false));
        Assert.Contains("'b'", Data("version_data.json"));
        Assert.Equal("{'n':2}", Data("booklist.json"));
        Assert.Null(Host.Dialog);

        // With checksum "c" and a url that serves nothing, the old list stays; the next patch with
        // "c" and a working url still replaces it, so the failed download did not record "c" as
        // current.
        Live(Version(0, 1, "c", url: "http://fs.live.example/gone"), "{'n':3}");
        Assert.True(Patch(false));
        Assert.Equal("{'n':2}", Data("booklist.json"));
        Live(Version(0, 1, "c"), "{'n':3}");
        Assert.True(Patch(false));
        Assert.Equal("{'n':3}", Data("booklist.json"));
        Assert.Null(Host.Dialog);
    }

    [Fact]
    public void OfflineOrAnUnreadableAnswerTakesTheCachedVersionElseTheFatalPopupQuits()
    {
        Live(Version(0, 1, "a"), "{}");
        Patch();
        // The version cached by the first patch covers an offline start and a non-JSON answer
        // alike, without any dialog.
        Assert.True(Patch(false, "none"));
        Assert.Null(Host.Dialog);
        Live("<html>502 Bad Gateway</html>", "{}");
        Assert.True(Patch(false));
        Assert.Null(Host.Dialog);

        // A new install that is offline has no cache, so the fatal popup appears, and the app
        // quits only after it is answered.
        Patch(true, "none");
        Assert.Equal(Fatal, Host.Dialog[1]);
        Assert.False(Host.Quit);
        Host.Answer(true);
        Assert.True(Host.Quit);
    }

    [Fact]
    public void ForcedUpdateToAnotherVersionOpensTheStorePageAndQuits()
    {
        // Version 1 with force_update passes without a dialog, while version 2 raises the update
        // notice.
        Live(Version(1, 1, "a"), "{}");
        Patch();
        Assert.Null(Host.Dialog);

        Live(Version(1, 2, "a"), "{}");
        Patch();
        Assert.Equal(new[] { "Notice", "Update" }, Host.Dialog[..2]);
        Host.Answer(true);
        Assert.Equal(new[] { "market://details?id=kr.co.zaldevik.mybody" }, Host.OpenedUrls);
        Assert.True(Host.Quit);
    }

    [Fact]
    public void AContentPathLeavingTheDataFolderIsRefused()
    {
        // A localpath climbing out of the data folder writes neither the escaped file nor
        // version_data.json, and ends in the fatal popup.
        Live(Version(0, 1, "a", "../escaped.json"), "{}");
        Patch();
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "escaped.json")));
        Assert.False(File.Exists(Path.Combine(PatchManager.localFolderPath, "version_data.json")));
        Assert.Equal(Fatal, Host.Dialog[1]);
    }
}
