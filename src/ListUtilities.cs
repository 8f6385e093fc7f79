using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-place helpers for lists. They draw from UnityEngine.Random, so a seeded run repeats.
/// </summary>
public static class ListUtilities
{
    /// <summary>
    /// Fisher-Yates shuffle of the whole list.
    /// </summary>
    public static void Shuffle<T>(ref List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    /// <summary>
    /// Moves the item at index to position 0; the items before it shift one place back and the
    /// rest keep their order.
    /// </summary>
    public static void MoveItemAtIndexToFront<T>(ref List<T> list, int index)
    {
        T item = list[index];
        list.RemoveAt(index);
        list.Insert(0, item);
    }
}
