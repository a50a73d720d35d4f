/*
 * Plays music and one-shot sounds through a persistent singleton object. Music uses one looping
 * AudioSource on a child named BGM, while effects borrow AudioSources from a queue pool on the
 * root object, which grows on demand and takes each source back when its clip ends. Clips loaded
 * by path are cached by path until UnLoadSound removes them. Stop and mute calls act on the BGM
 * source and on every source on the root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeVik.Util {
    public class SoundManager : MonoBehaviour {
        Dictionary<string, AudioClip> memorizedClip;

        private static GameObject soundObj = null;
        private static SoundManager instane = null;

        private AudioSource audioBGM;

        private Queue<AudioSource> audiosPool;

        public static SoundManager Instance {
            get {
                // Keyed on soundObj, so the hierarchy, BGM source and pool are built once
                // together; DontDestroyOnLoad keeps them across scenes.
                if (soundObj == null) {
                    soundObj = new GameObject("SSSoundManager");
                    var bgmObj = new GameObject("BGM");
                    bgmObj.transform.SetParent(soundObj.transform);
                    DontDestroyOnLoad(soundObj);

                    instane = soundObj.AddComponent<SoundManager>();
                    instane.audioBGM = bgmObj.AddComponent<AudioSource>();
                    instane.audioBGM.loop = true;
                    instane.audioBGM.playOnAwake = false;
                    instane.audiosPool = new Queue<AudioSource>();
                }

                return instane;
            }
        }

        /// <summary>
        /// An empty pool adds a new source to the root and copies the BGM mute state, so sounds
        /// created after MuteAllSound stay muted.
        /// </summary>
        private AudioSource PopFromPool() {
            if (audiosPool.Count == 0) {
                var audio = soundObj.AddComponent<AudioSource>();
                audio.playOnAwake = false;
                audio.mute = audioBGM.mute;
                return audio;
            }
            var audioSource = audiosPool.Dequeue();
            audioSource.enabled = true;
            return audioSource;
        }

        private void PushToPool(AudioSource audio) {
            audio.clip = null;
            audio.enabled = false;
            audiosPool.Enqueue(audio);
        }

        public void PlaySound(AudioClip clip) {
            StartCoroutine(PlaySoundOnce(clip));
        }

        public IEnumerator PlaySoundASync(AudioClip clip) {
            yield return PlaySoundOnce(clip);
        }

        public IEnumerator PlaySoundASync (string path) {
            // The cache is created on first use; each path is loaded once and later calls reuse
            // the stored clip.
            if (memorizedClip == null) {
                memorizedClip = new Dictionary<string, AudioClip>();
            }

            AudioClip clip;
            if (memorizedClip.ContainsKey(path)) {
                clip = memorizedClip[path];
            } else {
                clip = ResourceLoader.Load<AudioClip>(path);
                memorizedClip.Add(path, clip);
            }
            yield return PlaySoundOnce(clip);
        }

        public void PlaySound(string path) {
            if (memorizedClip == null) {
                memorizedClip = new Dictionary<string, AudioClip>();
            }

            AudioClip clip;
            if (memorizedClip.ContainsKey(path)) {
                clip = memorizedClip[path];
            } else {
                clip = ResourceLoader.Load<AudioClip>(path);
                memorizedClip.Add(path, clip);
            }
            StartCoroutine(PlaySoundOnce(clip));
        }

        public void UnLoadSound(string path) {
            if (memorizedClip != null) {
                memorizedClip.Remove(path);
            }
        }

        IEnumerator PlaySoundOnce(AudioClip clip) {
            var audio = PopFromPool();
            audio.clip = clip;
            audio.Play();

            // Waits frame by frame until the clip ends or the source is disabled. StopAllSound
            // disables sources by pooling them, so the enabled check below keeps the same source
            // from being queued twice.
            while (audio.isPlaying && audio.enabled) {
                yield return null;
            }

            if (audio.enabled) {
                PushToPool(audio);
            }

            yield return null;
        }

        public void PlayBGM(string path) {
            audioBGM.Stop();
            if (memorizedClip == null) {
                memorizedClip = new Dictionary<string, AudioClip>();
            }

            AudioClip clip;
            if (memorizedClip.ContainsKey(path)) {
                clip = memorizedClip[path];
            } else {
                clip = ResourceLoader.Load<AudioClip>(path);
                memorizedClip.Add(path, clip);
            }
            audioBGM.clip = clip;
            audioBGM.Play();
        }

        public void PlayBGM(AudioClip clip) {
            audioBGM.Stop();
            audioBGM.clip = clip;
            audioBGM.Play();
        }

        public void PauseBGM() {
            audioBGM.Pause();
        }

        public void ResumeBGM() {
            audioBGM.UnPause();
        }

        public void StopBGM() {
            audioBGM.Stop();
            audioBGM.clip = null;
        }

        public void StopAllSound() {
            audioBGM.Stop();

            // Only components on the root are found; the BGM source lives on the child, so it is
            // stopped separately above. Idle sources already in the pool are skipped because they
            // are not playing.
            var audios = gameObject.GetComponents<AudioSource>();

            foreach (var audio in audios) {
                if (audio.isPlaying) {
                    audio.Stop();
                    PushToPool(audio);
                }
            }
        }

        public void MuteAllSound(bool isMute) {
            var audios = gameObject.GetComponents<AudioSource>();

            // Pooled sources are muted too, and new ones copy this BGM flag in PopFromPool.
            audioBGM.mute = isMute;

            foreach (var audio in audios) {
                audio.mute = isMute;
            }
        }
    }
}
