/// <summary>
/// Plays the tool sounds of the autopsy and scan minigames through MAAudioManager; each SfxType
/// is a sound event of the same name.
/// </summary>
public static class SfxHelper
{
    public enum SfxType
    {
        Scarpel = 0,
        Retractor,
        Pincer,
        Cleaner,
        Camera
    }

    public static void PlaySfx(SfxType type, float pitch = 1f)
    {
        Singleton<MAAudioManager>.Instance.PlaySound(type.ToString(), pitch);
    }

    public static void StopSfx(SfxType type)
    {
        Singleton<MAAudioManager>.Instance.StopSound(type.ToString());
    }
}
