// Stand-in for Unity's video player (a renderer, not rebuilt): no decoding. A clip or file plays
// for a fixed 60 frames at 30 frames per second, so isPrepared, isPlaying, frame and frameCount
// move as the scripts poll them; a new clip or url stops the player and must be prepared again, and
// a clip that ends stays on its last frame, frameCount - 1. A url must name an existing file.
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
    }

    public sealed class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        private const float fps = 30f;
        [System.NonSerialized] private bool prepared;
        [System.NonSerialized] private bool preparing;
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float position;

        [System.NonSerialized] private VideoClip videoClip;
        [System.NonSerialized] private string videoUrl;

        /// <summary>Setting a clip or a url also sets the source and stops the player, as in Unity.</summary>
        public VideoClip clip { get { return videoClip; } set { videoClip = value; source = VideoSource.VideoClip; Stop(); } }
        public string url { get { return videoUrl; } set { videoUrl = value; source = VideoSource.Url; Stop(); } }
        public VideoSource source { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool isPrepared { get { return prepared; } }
        public bool isPlaying { get { return playing; } }
        public ulong frameCount { get { return 60; } }

        public long frame
        {
            get { return (long)position; }
            set { position = value; }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        private bool HasMedia
        {
            get { return source == VideoSource.VideoClip ? clip != null : !string.IsNullOrEmpty(url) && File.Exists(url); }
        }

        public void Prepare()
        {
            if (!HasMedia)
            {
                Debug.LogError("VideoPlayer cannot play " + (source == VideoSource.VideoClip ? "a missing clip" : url));
                return;
            }
            preparing = true;
        }

        public void Play()
        {
            if (!HasMedia)
            {
                Debug.LogError("VideoPlayer cannot play " + (source == VideoSource.VideoClip ? "a missing clip" : url));
                return;
            }
            prepared = true;
            playing = true;
        }

        public void Pause() { playing = false; }

        public void Stop()
        {
            playing = false;
            prepared = false;
            position = 0f;
        }

        internal override void OnEngineFrame()
        {
            if (preparing)
            {
                preparing = false;
                prepared = true;
            }
            if (!playing)
            {
                return;
            }
            position += fps * Engine.step;
            if (position >= frameCount)
            {
                position = frameCount - 1;
                playing = false;
            }
        }
    }
}
