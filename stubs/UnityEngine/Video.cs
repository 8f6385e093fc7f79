// Stand-in for the Unity engine: VideoPlayer and VideoClip; a video plays to its end at once and shows nothing.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>Blank placeholder: a clip of length 0.</summary>
        internal VideoClip() { }

        public double length { get; internal set; }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double time { get; set; }

        /// <summary>Plays the whole clip at once: afterwards time is the clip's length and nothing plays.</summary>
        public void Play()
        {
            isPaused = false;
            isPlaying = false;
            time = clip != null ? clip.length : 0.0;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }
    }
}
