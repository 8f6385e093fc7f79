/*
 * Switches on the first N serialized timegate objects in array order and leaves the rest
 * untouched.
 */
using UnityEngine;

public class AssignmentTimegateHelper : MonoBehaviour {
    [SerializeField]
    private GameObject[] _timegateElements;

	public void TurnOnUntil(int untilIndex)
    {
        // Counts from 0 to Size() are accepted: 0 activates nothing and Size() activates every
        // object.
        if(untilIndex < 0 || untilIndex > Size())
        {
            return;
        }
        for (int i = 0; i < untilIndex; i++)
        {
            _timegateElements[i].SetActive(true);
        }
    }

    public int Size()
    {
        return _timegateElements.Length;
    }
}
