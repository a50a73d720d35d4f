/*
 * The animation event controller forwards indexed play, pause and stop calls to a sound manager,
 * which can be swapped for another. The calls ending in Self use the caller's own AudioSource
 * instead. A main BGM object persists across scene loads, and a plain sound player reuses pooled
 * sources and controls music on a separate object.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Build;

public class SoundTests
{
    /// <summary>
    /// Setting language 1 makes language clips come out under ko_ names.
    /// </summary>
    static Sc_SoundManager Scene()
    {
        Play.NewRun("BandGame", () =>
        {
            GameObject fw = BaseScene("BandGame", 3, 2);
            Button("HomeButton", GameObject.Find("BaseUI"));
            fw.Add<Sc_AnimationEventController>();
            fw.Add<Sc_BaseFW>();
        });
        Sc_SceneManager.Instance.SetLanguage(1);
        return GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>();
    }

    /// <summary>
    /// Returns the manager's AudioSource that holds the named clip, or null when none does.
    /// </summary>
    static AudioSource Src(Component c, string clip)
    {
        return c.GetComponents<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == clip);
    }

    /// <summary>
    /// Clip names of all the component's sources, sorted; every source is expected to have a clip.
    /// </summary>
    static string[] Played(Component c)
    {
        return c.GetComponents<AudioSource>().Select(a => a.clip.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void AnimationEventsReachTheSoundManagerAndSelfCallsNeedAnAudioSource()
    {
        Sc_SoundManager sm = Scene();
        Sc_SoundManager popup = GameObject.Find("PopupSoundManager").GetComponent<Sc_SoundManager>();
        Host.Click(GameObject.Find("HomeButton"));
        // The home button plays clip 10 on the popup sound manager, not on the scene's own
        // manager.
        Assert.True(Src(popup, "PopupSoundManager_10").isPlaying);
        Sc_AnimationEventController ctrl = GameObject.Find("BandGame").GetComponent<Sc_AnimationEventController>();
        for (int i = 0; i < 30; i++)
        {
            // Played lists only SoundManager_1 and _2 and ko_0 and _1. So the random calls draw
            // only from their inclusive ranges, and thirty rounds make it very likely that every
            // index appears.
            ctrl.PlayRandomAudio(1, 2);
            ctrl.PlayRandomLanguageAudio(0, 1);
        }
        // The scene object has no AudioSource of its own, so these self calls add nothing to the
        // manager.
        ctrl.PlayAudioSelf(0);
        ctrl.PlayLanguageAudioSelf(0);
        Assert.Equal(new[] { "ko_0", "ko_1", "SoundManager_1", "SoundManager_2" }, Played(sm));
        ctrl.StopAudio(1);
        ctrl.PlayAudio(0);
        ctrl.PauseAudio(2);
        // After stopping 1, playing 0 and pausing 2, only clip 0 is playing.
        Assert.Equal(new[] { true, false, false }, new[] { 0, 1, 2 }.Select(i => Src(sm, "SoundManager_" + i).isPlaying));

        GameObject band = Obj("Band");
        AudioSource own = band.Add<AudioSource>();
        Sc_AnimationEventController bandCtrl = band.Add<Sc_AnimationEventController>();
        // With its own AudioSource, each self call loads the requested clip into that source.
        bandCtrl.PlayLanguageAudioSelf(1);
        Assert.Equal("ko_1", own.clip.name);
        bandCtrl.PlayAudioSelf(2);
        Assert.Equal("SoundManager_2", own.clip.name);
        bandCtrl.PauseAudioSelf(2);
        Assert.False(own.isPlaying);
        bandCtrl.PlayAudioSelf(2);
        bandCtrl.StopAudioSelf(2);
        Assert.False(own.isPlaying);

        // Later indexed calls go to the popup manager instead.
        ctrl.SetSoundManager(popup);
        ctrl.PlayAudio(15);
        Assert.True(Src(popup, "PopupSoundManager_15").isPlaying);
        ctrl.PlayBGM();
        Host.Seconds(0.5f);
        Assert.True(ctrl.isPlayBGM());
        ctrl.PauseBGM();
        Assert.False(ctrl.isPlayBGM());
        ctrl.PlayBGM();
        // Pausing keeps the position, so the next PlayBGM resumes from at least 0.5 s.
        Assert.True(Sc_MainBGM.Instance.GetComponent<AudioSource>().time >= 0.5f);
        ctrl.StopBGM();
        Assert.False(Sc_MainBGM.Instance.IsPlayBGM());
    }

    [Fact]
    public void MainBgmKeepsPlayingAcrossLoadsAndACopyDestroysItself()
    {
        GameObject copy = null;
        Play.NewRun("TitleScene", () => { });
        Sc_MainBGM bgm = Sc_MainBGM.Instance;
        bgm.PlayBGM();
        SceneManager.sceneLoaded += (s, m) =>
        {
            copy = Obj("MainBGM");
            copy.Add<AudioSource>().clip = Clip("copy", 30f);
            copy.Add<Sc_MainBGM>();
        };
        Host.LoadScene("MyBodyMainScene");
        Host.Frame(30);
        // The copy that arrives with the new scene destroys itself, and the original instance
        // carries on playing.
        Assert.True(copy == null);
        Assert.Same(bgm, Sc_MainBGM.Instance);
        Assert.True(bgm.IsPlayBGM());
        Assert.True(bgm.GetComponent<AudioSource>().time >= 0.5f);
    }

    [Fact]
    public void PlainSoundPlayerPoolsItsSourcesAndControlsTheMusic()
    {
        Host.Reset();
        ZaldeVik.Util.SoundManager snd = ZaldeVik.Util.SoundManager.Instance;
        snd.PlaySound("KidsLock/Sounds/button");
        Host.Frame();
        // The first sound creates a single pooled source.
        AudioSource pooled = Assert.Single(snd.GetComponents<AudioSource>());
        Assert.True(pooled.isPlaying);
        Assert.Equal("button", pooled.clip.name);
        Host.Seconds(0.2f);
        Assert.False(pooled.enabled);
        // After the short clip ends, the source is disabled and its clip cleared. The next sound
        // then reuses that same source.
        Assert.Null(pooled.clip);
        snd.PlaySound("MoreApps/Sounds/Click");
        Assert.Same(pooled, Assert.Single(snd.GetComponents<AudioSource>()));
        Assert.Equal("Click", pooled.clip.name);

        AudioSource bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
        snd.PlayBGM("KidsLock/Sounds/button");
        Host.Seconds(0.5f);
        Assert.True(bgm.isPlaying);
        snd.PauseBGM();
        Assert.False(bgm.isPlaying);
        snd.ResumeBGM();
        Assert.True(bgm.isPlaying);
        snd.MuteAllSound(true);
        // Muting reaches existing sources, and the two later sounds also start muted.
        Assert.True(bgm.mute && pooled.mute);
        snd.PlaySound("KidsLock/Sounds/button");
        snd.PlaySound("KidsLock/Sounds/button");
        Assert.All(snd.GetComponents<AudioSource>(), a => Assert.True(a.mute));
        snd.StopAllSound();
        Assert.False(bgm.isPlaying || snd.GetComponents<AudioSource>().Any(a => a.isPlaying));
        snd.StopBGM();
        // StopBGM also clears the music clip.
        Assert.Null(bgm.clip);
    }
}
