// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip); the Unity engine can't be had here. Nothing is shown.
namespace UnityEngine.Video
{
    public partial class VideoClip : Object
    {
        /// <summary>Seconds; set by the host for a placeholder clip.</summary>
        public double length { get; set; }
    }

    public partial class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public double length => clip != null ? clip.length : 0.0;
        public void Stop() { }
    }
}
