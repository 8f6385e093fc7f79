using System.Collections.Generic;
using GameSparks.Api.Responses;
using StoreSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store window: one StoreItem tile per virtual good the server lists, in the store order of the
/// config. ShowWindow takes the purchaser and the tab to open on ("sc", "hc", "staff" or null).
/// </summary>
public class StoreWindowHandler : Singleton<StoreWindowHandler>, IWindowHandler
{
    [SerializeField]
    private GameObject _storeItemPrefab;
    [SerializeField]
    private ScrollRect _itemsScroll;

    private List<StoreItem> _items = new List<StoreItem>();
    private GameObject _root;

    protected override void onAwake()
    {
        // The first child holds the visible content, so the window can be hidden while this object
        // keeps running.
        _root = transform.GetChild(0).gameObject;
    }

    public void ShowWindow(params object[] args)
    {
        Purchaser purchaser = (Purchaser)args[0];
        string tab = args.Length > 1 ? args[1] as string : null;

        ClearItems();

        GameSparksManager gameSparks = Singleton<GameSparksManager>.Instance;
        foreach (ListVirtualGoodsResponse._VirtualGood good in gameSparks.StoreAllInGameItemsSorted)
        {
            // The starter pack is sold only while its time-limited offer runs.
            if (good.ShortCode == GameSparksManager.s_starterGacha && !IsStarterPackOnOffer())
            {
                continue;
            }

            GameObject itemObj = Instantiate(_storeItemPrefab, _itemsScroll.content, false);
            StoreItem item = itemObj.GetComponent<StoreItem>();
            item.Init(good, gameSparks.StoreIAPItemsTable.ContainsKey(good.ShortCode), purchaser);
            _items.Add(item);
        }

        _root.SetActive(true);
        OpenTab(tab);
    }

    public void HideWindow()
    {
        _root.SetActive(false);
        ClearItems();
    }

    /// <summary>
    /// Takes the starter pack tile out once it is bought; nothing happens when it is not listed.
    /// </summary>
    public void RemoveStarterPack()
    {
        StoreItem starterPack = _items.Find(i => i.ShortCode == GameSparksManager.s_starterGacha);
        if (starterPack != null)
        {
            _items.Remove(starterPack);
            Destroy(starterPack.gameObject);
        }
    }

    private bool IsStarterPackOnOffer()
    {
        return !Singleton<TimeOfferManager>.Instance.StarterPackBought && Singleton<TimeOfferManager>.Instance.GetStarterPackTask() != null;
    }

    /// <summary>
    /// A tab names a tag of the goods; the list scrolls to the first good that carries it. No tab,
    /// or a tag no good carries, leaves the list at its start.
    /// </summary>
    private void OpenTab(string tab)
    {
        int index = string.IsNullOrEmpty(tab) ? -1 : _items.FindIndex(i => i.ItemInfo.Tags != null && i.ItemInfo.Tags.Contains(tab));
        _itemsScroll.horizontalNormalizedPosition = index > 0 && _items.Count > 1 ? (float)index / (_items.Count - 1) : 0f;
    }

    private void ClearItems()
    {
        foreach (StoreItem item in _items)
        {
            Destroy(item.gameObject);
        }
        _items.Clear();
    }
}
