// Stand-in for the Unity engine: VideoPlayer and VideoClip; nothing is shown or heard.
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

        /// <summary>Nothing is shown or heard, so playing and pausing change nothing.</summary>
        public void Play() { }
        public void Pause() { }
    }
}
