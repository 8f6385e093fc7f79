using UnityEngine;

/// <summary>
/// Names the sound event an animated object plays and the pitch it reaches, so code that drives
/// the animation can play and stop the same sound.
/// </summary>
public class AudioAnimationEvent : MonoBehaviour
{
    [SerializeField]
    private string _soundEvent;
    [SerializeField]
    private float _pitch = 1f;

    public string SoundEvent
    {
        get { return _soundEvent; }
    }

    public float Pitch
    {
        get { return _pitch; }
    }
}
