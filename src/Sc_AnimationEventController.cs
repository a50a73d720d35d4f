using UnityEngine;

/// <summary>
/// Forwards animation events to the sound manager so clips can call sound and effect methods by
/// name; it also spawns a one-shot effect at this object's position.
/// </summary>
public class Sc_AnimationEventController : MonoBehaviour
{
    public Sc_SoundManager soundManager;
    public GameObject effectObj;
    AudioSource selfAudioSource = null;

    void Awake()
    {
        // An inspector-assigned manager wins; otherwise an object named "SoundManager" must exist
        // in the scene at Awake, or the lookup throws.
        if (soundManager == null)
        {
            soundManager = GameObject.Find("SoundManager").GetComponent<Sc_SoundManager>();
        }
        selfAudioSource = GetComponent<AudioSource>();
    }

    public void SetSoundManager(Sc_SoundManager manager)
    {
        soundManager = manager;
    }

    public bool isPlayBGM()
    {
        return soundManager.IsPlayBGM();
    }

    public void PlayBGM()
    {
        soundManager.PlayBGM();
    }

    public void PauseBGM()
    {
        soundManager.PauseBGM();
    }

    public void StopBGM()
    {
        soundManager.StopBGM();
    }

    /*
     * 랜덤으로 음성을 재생한다.
     */
    public void PlayRandomAudio(int min, int max)
    {
        // Random.Range with ints excludes the upper bound, so max + 1 makes max itself selectable,
        // e.g. (3, 5) picks 3, 4 or 5.
        int audioIndex = Random.Range(min, max + 1);
        soundManager.PlayAudio(audioIndex);
    }

    /*
     * 지정한 번호의 음성을 재생한다
     */
    public void PlayAudio(int clipIndex)
    {
        soundManager.PlayAudio(clipIndex);
    }

    /*
     * 지정한 번호의 음성을 일시정지한다. 
     */
    public void PauseAudio(int clipIndex)
    {
        soundManager.PauseAudio(clipIndex);
    }

    /*
     * 지정한 번호의 음성을 정지한다.
     */
    public void StopAudio(int clipIndex)
    {
        soundManager.StopAudio(clipIndex);
    }

    /*
     * 지정한 번호의 음성을 재생한다. (애니메이션의 소유 객체가 설정된 스크립트를 지정한 경우)
     */
    public void PlayAudioSelf(int clipIndex)
    {
        // The Self variants need an AudioSource on this object; without one they do nothing
        // instead of falling back to the shared source.
        if (selfAudioSource == null)
            return;

        soundManager.PlayAudioSelf(selfAudioSource, clipIndex, false);
    }

    /*
     * 지정한 번호의 음성을 일시정지한다. (애니메이션의 소유 객체가 설정된 스크립트를 지정한 경우)
     */
    public void PauseAudioSelf(int clipIndex)
    {
        if (selfAudioSource == null)
            return;

        soundManager.PauseAudioSelf(selfAudioSource, clipIndex);
    }

    /*
     * 지정한 번호의 음성을 정지한다. (애니메이션의 소유 객체가 설정된 스크립트를 지정한 경우)
     */
    public void StopAudioSelf(int clipIndex)
    {
        if (selfAudioSource == null)
            return;

        soundManager.StopAudioSelf(selfAudioSource, clipIndex);
    }

    /*
     * 랜덤으로 현재 언어의 음성을 재생한다.
     */
    public void PlayRandomLanguageAudio(int min, int max)
    {
        int audioIndex = Random.Range(min, max + 1);
        soundManager.PlayLanguageAudio(audioIndex);
    }

    /*
     * 지정한 번호의 음성을 재생한다. (애니메이션의 소유 객체가 설정된 스크립트를 지정한 경우)
     */
    public void PlayLanguageAudioSelf(int clipIndex)
    {
        if (selfAudioSource == null)
            return;

        // Same call as PlayAudioSelf, but the true flag selects the current-language clip set.
        soundManager.PlayAudioSelf(selfAudioSource, clipIndex, true);
    }

    /*
     * 지정한 번호의 음성을 재생한다.
     */
    public void PlayLanguageAudio(int clipIndex)
    {
        soundManager.PlayLanguageAudio(clipIndex);
    }

    public void ActiveEffect()
    {
        if (!effectObj)
            return;

        GameObject effect = Instantiate(effectObj);
        effect.transform.position = this.gameObject.transform.position;
        // The copy is forced to a tenth of unit scale whatever the prefab's own scale is.
        effect.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        StartCoroutine(AniCorEffect(effect));
    }

    System.Collections.IEnumerator AniCorEffect(GameObject effect)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        Animator effectAni = effect.GetComponent<Animator>();
        // Rebind restarts the animator so normalizedTime counts from zero for this copy.
        effectAni.Rebind();
        // The copy also goes after one pass when this object is disabled or destroyed first and
        // the loop below stops with it.
        Destroy(effect, effectAni.GetCurrentAnimatorStateInfo(0).length);

        while (true)
        {
            // The effect is destroyed once layer 0 finishes one pass; a looping state passes 1 as
            // well, so it also ends after its first loop.
            if (effectAni.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                break;

            yield return wait;
        }

        Destroy(effect);
    }


}
