using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scene's sound player: a common clip list addressed by index and one clip list per language
/// (index from Sc_SceneManager.GetLanguage). Each index plays on its own source, so it can be
/// paused or stopped alone; the Self calls play on the caller's source. The BGM calls act on the
/// persistent background music of Sc_MainBGM.
/// </summary>
public class Sc_SoundManager : MonoBehaviour
{
    #region Variable
    public List<AudioClip> lstAudio = new List<AudioClip>();
    public List<AudioClip> lstEnglishAudio = new List<AudioClip>();
    public List<AudioClip> lstKoreanAudio = new List<AudioClip>();
    public List<AudioClip> lstChineseAudio = new List<AudioClip>();
    public List<AudioClip> lstJapaneseAudio = new List<AudioClip>();
    public List<AudioClip> lstSpanishAudio = new List<AudioClip>();

    private Dictionary<int, AudioSource> diAudioSource = new Dictionary<int, AudioSource>();
    private Dictionary<int, AudioSource> diLanguageSource = new Dictionary<int, AudioSource>();
    #endregion

    #region BGM
    public bool IsPlayBGM()
    {
        return Sc_MainBGM.Instance.IsPlayBGM();
    }

    public void PlayBGM()
    {
        Sc_MainBGM.Instance.PlayBGM();
    }

    /// <summary>
    /// Sc_MainBGM has no pause, so the source it plays on is paused directly.
    /// </summary>
    public void PauseBGM()
    {
        Sc_MainBGM.Instance.GetComponent<AudioSource>().Pause();
    }

    public void StopBGM()
    {
        Sc_MainBGM.Instance.StopBGM();
    }
    #endregion

    #region Audio
    /// <summary>
    /// The only method of this name: NGUI buttons bind it by name with one int parameter.
    /// </summary>
    public void PlayAudio(int index)
    {
        Play(lstAudio, diAudioSource, index);
    }

    public void PauseAudio(int index)
    {
        if (diAudioSource.ContainsKey(index))
        {
            diAudioSource[index].Pause();
        }
    }

    public void StopAudio(int index)
    {
        if (diAudioSource.ContainsKey(index))
        {
            diAudioSource[index].Stop();
        }
    }

    public void PlayLanguageAudio(int index)
    {
        Play(GetLanguageAudio(), diLanguageSource, index);
    }

    public void PlayAudioSelf(AudioSource source, int index, bool isLanguage)
    {
        List<AudioClip> lstClip = isLanguage ? GetLanguageAudio() : lstAudio;
        source.clip = lstClip[index];
        source.Play();
    }

    public void PauseAudioSelf(AudioSource source, int index)
    {
        source.Pause();
    }

    public void StopAudioSelf(AudioSource source, int index)
    {
        source.Stop();
    }

    private void Play(List<AudioClip> lstClip, Dictionary<int, AudioSource> diSource, int index)
    {
        if (!diSource.ContainsKey(index))
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            diSource.Add(index, source);
        }
        diSource[index].clip = lstClip[index];
        diSource[index].Play();
    }

    private List<AudioClip> GetLanguageAudio()
    {
        switch (Sc_SceneManager.Instance.GetLanguage())
        {
            case (int)Language.KOREAN:
                return lstKoreanAudio;
            case (int)Language.CHINESE:
                return lstChineseAudio;
            case (int)Language.JAPANESE:
                return lstJapaneseAudio;
            case (int)Language.SPANISH:
                return lstSpanishAudio;
            default:
                return lstEnglishAudio;
        }
    }
    #endregion
}
