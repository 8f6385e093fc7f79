/*
 * Returns a random count from the minimum to the maximum, both included; the +1 offsets
 * Random.Range's exclusive integer upper bound.
 */
using UnityEngine;

[RequireComponent(typeof(MGHiddenObject))]
public class HOMaxAmountOverride : MonoBehaviour
{
    [SerializeField]
    private int _newMinAmount = 6;
    [SerializeField]
    private int _newMaxAmount = 6;

    public int GetOverrideValue()
    {
        return Random.Range(_newMinAmount, _newMaxAmount + 1);
    }
}
