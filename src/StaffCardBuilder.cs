/*
 * Instantiates staff card prefabs and serves per-rarity colours and per-type icons. Each Build
 * method instantiates its prefab under the given parent and initialises the card controller on it;
 * the gacha variant also supplies the player's roster entry and a duplicate count. The icon
 * dictionary is rebuilt from the serialized list each time Unity deserializes the object.
 */
using UnityEngine;
using System.Collections.Generic;
using StaffSystem;

public class StaffCardBuilder : Singleton<StaffCardBuilder>, ISerializationCallbackReceiver
{
    [SerializeField]
    GameObject _cardBigPrefab;

    [SerializeField]
    GameObject _cardMediumPrefab;

    [SerializeField]
    GameObject _cardMinimalPrefab;

    [SerializeField]
    GameObject _trayCardMinimalPrefab;

    [SerializeField]
    GameObject _collectionCardPrefab;

    public GameObject GachaCardPrefab;

    [SerializeField]
    private Color[] _rarityColors;

    [SerializeField]
    private List<TypeIconHash> _icons;

    private Dictionary<EStaffType, Sprite> _iconDictionary;

    public GameObject BuildMinimalCard(StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        return BuildCard(_cardMinimalPrefab, card, parent);
    }

    public GameObject BuildMinimalTrayCard(StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        return BuildCard(_trayCardMinimalPrefab, card, parent);
    }

    public GameObject BuildCollectionCard(StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        return BuildCard(_collectionCardPrefab, card, parent);
    }

    public GameObject BuildMediumCard(StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        return BuildCard(_cardMediumPrefab, card, parent);
    }

    public GameObject BuildBigCard(StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        return BuildCard(_cardBigPrefab, card, parent);
    }

    /// <summary>
    /// The prefab must carry a StaffCardController on its root; passing false keeps the prefab's
    /// local transform under the parent.
    /// </summary>
    private GameObject BuildCard(GameObject prefab, StaffMemberDatabase.StaffCard card, Transform parent = null)
    {
        var obj = Instantiate(prefab, parent, false);

        var controller = obj.GetComponent<StaffCardController>();
        controller.Init(card);

        return obj;
    }

    public GameObject BuildGachaCard(StaffMemberDatabase.StaffCard card, int amount, bool IsUnique, Transform parent = null)
    {
        RosterItem item;
        // Cards the player doesn't own yet get a fresh RosterItem with only the UID, so the
        // controller always gets a roster entry.
        if (!Singleton<PlayerProfile>.Instance.StaffRoster.TryGetValue(card.UID, out item))
        {
            item = new RosterItem() { UID = card.UID };
        }

        var obj = Instantiate<GameObject>(GachaCardPrefab, parent, false);
        var controller = obj.GetComponent<GachaStaffCardController>();
        controller.Init(card, item, amount);

        var multiplierPresenter = controller.GetComponent<MultiplierUIPresenter>();
        multiplierPresenter.SetDuplicates(amount, string.Empty);
        // Uniqueness is shown in addition to the duplicate count, not instead of it.
        if (IsUnique) multiplierPresenter.ShowUniqueness();
        return obj;
    }

    public Color GetRarityColor(EStaffRarity rarity)
    {
        // Indexes by the enum's integer value, so _rarityColors must be ordered like EStaffRarity;
        // a value past its end throws IndexOutOfRangeException.
        return _rarityColors[(int)rarity];
    }

    public Sprite GetTypeIcon(EStaffType type)
    {
        // A type with no entry in _icons throws KeyNotFoundException.
        return _iconDictionary[type];
    }

    #region SerializationCallbackReceiver
    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // A fresh dictionary each time; two _icons entries with the same type make Add throw
        // ArgumentException.
        _iconDictionary = new Dictionary<EStaffType, Sprite>();
        foreach (var list in _icons)
        {
            _iconDictionary.Add(list.type, list.asset);
        }
    }
    #endregion SerializationCallbackReceiver

    [System.Serializable]
    private class TypeIconHash
    {
        public EStaffType type;
        public Sprite asset;
    }
}
