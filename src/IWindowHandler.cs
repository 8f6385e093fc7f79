/// <summary>
/// A window shown by a window scene. ShowWindow takes what the scene model carries for it.
/// </summary>
public interface IWindowHandler
{
    void ShowWindow(params object[] args);

    void HideWindow();
}
