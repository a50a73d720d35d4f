/*
 * Keeps a single music player alive across scene loads: the first instance registers itself and
 * takes the AudioSource from the object named MainBGM, while later copies destroy themselves in
 * Awake.
 */
using UnityEngine;

public class Sc_MainBGM : MonoBehaviour {
    static Sc_MainBGM _instance = null;
    public static Sc_MainBGM Instance { get { return _instance; } }
    AudioSource bgmSource;

    void Awake()
    {
        if (Instance)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        _instance = this;
        bgmSource = GameObject.Find("MainBGM").GetComponent<AudioSource>();
        DontDestroyOnLoad(this.gameObject);
    }

    public void PlayBGM()
    {
        bgmSource.Play();
    }

    public void StopBGM()
    {
        bgmSource.Stop();
    }

    public bool IsPlayBGM()
    {
        return bgmSource.isPlaying;
    }
}
