// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): UI_InfiniteScroll; without rendering there is no layout to recycle.
namespace UnityEngine.UI.Extensions
{
    /// <summary>Recycles a scroll view's items endlessly as it scrolls.</summary>
    public class UI_InfiniteScroll : MonoBehaviour
    {
        /// <summary>Sets the scroll up; nothing is laid out in the stand-in engine, so there is nothing to do.</summary>
        public void Init()
        {
        }
    }
}
