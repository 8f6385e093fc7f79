using UnityEngine;

public static class TransformHelpers
{
    /// <summary>
    /// Destroys every child of parent. The children are detached first, so lookups made in the
    /// same frame no longer find them.
    /// </summary>
    public static void DestroyChilds(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            child.transform.SetParent(null);
            Object.Destroy(child);
        }
    }
}
