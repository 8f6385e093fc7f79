// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): TextPic, a Text that can show inline icons (plain Text here).
namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text
    {
    }
}
