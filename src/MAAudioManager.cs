using SaveSystem;

/// <summary>
/// Front for the game's sound: sound events by name, the music playlist and the mute switches.
/// No audio is played in this build, so the sound calls do nothing; the mute switches keep what
/// the settings set, saved as the game's other settings are.
/// </summary>
public class MAAudioManager : Singleton<MAAudioManager>
{
    [SaveData]
    private bool _muteMusic;

    [SaveData]
    private bool _muteSFX;

    public bool MuteMusic
    {
        get { return _muteMusic; }
        set
        {
            _muteMusic = value;
            Singleton<SaveDataManager>.Instance.PartialSave(this);
        }
    }

    public bool MuteSFX
    {
        get { return _muteSFX; }
        set
        {
            _muteSFX = value;
            Singleton<SaveDataManager>.Instance.PartialSave(this);
        }
    }

    /// <summary>
    /// Plays the sound event at the given pitch; a sound already playing is restarted unless
    /// restartIfPlaying is false.
    /// </summary>
    public void PlaySound(string soundName, float pitch = 1f, bool restartIfPlaying = true)
    {
    }

    public void StopSound(string soundName)
    {
    }

    /// <summary>
    /// Switches the music to the named playlist.
    /// </summary>
    public void ChangePlaylist(string playlistName)
    {
    }

    /// <summary>
    /// Silences music and sound effects together, for example while a full-screen ad plays,
    /// without touching the player's own mute settings.
    /// </summary>
    public void MuteAll(bool mute)
    {
    }
}
