using UnityEngine;

public class Sc_SoundManager : MonoBehaviour
{
    public bool IsPlayBGM() { return false; }
    public void PlayBGM() { }
    public void PauseBGM() { }
    public void StopBGM() { }
    public void PlayAudio(int index) { }
    public void PauseAudio(int index) { }
    public void StopAudio(int index) { }
    public void PlayLanguageAudio(int index) { }
    public void PlayAudioSelf(AudioSource source, int index, bool isLanguage) { }
    public void PauseAudioSelf(AudioSource source, int index) { }
    public void StopAudioSelf(AudioSource source, int index) { }
}
