using System.Collections.Generic;

/// <summary>
/// Front for the game's sound: sound events by name, the music playlist and the mute switches.
/// No audio is played in this build; the manager keeps what would be playing, so callers and
/// settings see a consistent state.
/// </summary>
public class MAAudioManager : Singleton<MAAudioManager>
{
    private bool _muteMusic;
    private bool _muteSFX;
    private bool _muteAll;
    private string _currentPlaylist;
    private readonly Dictionary<string, float> _playingSounds = new Dictionary<string, float>();

    public bool MuteMusic
    {
        get { return _muteMusic; }
        set { _muteMusic = value; }
    }

    /// <summary>
    /// Muting sound effects also stops the ones playing.
    /// </summary>
    public bool MuteSFX
    {
        get { return _muteSFX; }
        set
        {
            _muteSFX = value;
            if (_muteSFX)
            {
                _playingSounds.Clear();
            }
        }
    }

    /// <summary>
    /// Plays the sound event at the given pitch. A sound already playing is restarted at the new
    /// pitch, unless restartIfPlaying is false. Nothing plays while sound effects are muted.
    /// </summary>
    public void PlaySound(string soundName, float pitch = 1f, bool restartIfPlaying = true)
    {
        if (string.IsNullOrEmpty(soundName) || _muteSFX || _muteAll)
        {
            return;
        }

        if (restartIfPlaying || !_playingSounds.ContainsKey(soundName))
        {
            _playingSounds[soundName] = pitch;
        }
    }

    public void StopSound(string soundName)
    {
        if (!string.IsNullOrEmpty(soundName))
        {
            _playingSounds.Remove(soundName);
        }
    }

    /// <summary>
    /// Switches the music to the named playlist; an empty name keeps the current one.
    /// </summary>
    public void ChangePlaylist(string playlistName)
    {
        if (!string.IsNullOrEmpty(playlistName))
        {
            _currentPlaylist = playlistName;
        }
    }

    /// <summary>
    /// Silences music and sound effects together, for example while a full-screen ad plays,
    /// without touching the player's own mute settings.
    /// </summary>
    public void MuteAll(bool mute)
    {
        _muteAll = mute;
        if (_muteAll)
        {
            _playingSounds.Clear();
        }
    }
}
