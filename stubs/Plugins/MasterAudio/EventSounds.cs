// Stand-in for the MasterAudio plugin (DarkTonic.MasterAudio): the EventSounds component, which plays no sound here.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class EventSounds : MonoBehaviour
    {
        /// <summary>When true the component's sounds are not played (none are played in the stand-in anyway).</summary>
        public bool disableSounds;
    }
}
