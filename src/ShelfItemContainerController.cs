/*
 * Parents figurines and cards under their holders, keeping local transforms; figurines also take
 * this object's layer, set on their root object only.
 */
using UnityEngine;

public class ShelfItemContainerController : MonoBehaviour
{
    [SerializeField]
    Transform _figurineHolder;

    [SerializeField]
    Transform _cardHolder;

    public void AddFigurine(GameObject figurine)
    {
        figurine.layer = gameObject.layer;
        figurine.transform.SetParent(_figurineHolder, false);
    }

    public void AddCard(GameObject card)
    {
        card.transform.SetParent(_cardHolder, false);
    }
}
