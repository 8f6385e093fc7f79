/// <summary>
/// A minigame component that MinigameBlock initializes when its block starts.
/// </summary>
public interface MGInitializable
{
    void Initialize();
}
