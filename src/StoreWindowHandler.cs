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
        // keeps running. A window without a child shows nothing.
        if (transform.childCount > 0)
        {
            _root = transform.GetChild(0).gameObject;
        }
    }

    public void ShowWindow(params object[] args)
    {
        Purchaser purchaser = (Purchaser)args[0];
        string tab = args.Length > 1 ? args[1] as string : null;

        ClearItems();

        GameSparksManager gameSparks = Singleton<GameSparksManager>.Instance;
        Transform itemsParent = _itemsScroll != null ? _itemsScroll.content : transform;
        foreach (ListVirtualGoodsResponse._VirtualGood good in gameSparks.StoreAllInGameItemsSorted)
        {
            // The starter pack is sold only while its time-limited offer runs.
            if (good.ShortCode == GameSparksManager.s_starterGacha && !IsStarterPackOnOffer())
            {
                continue;
            }

            GameObject itemObj = Instantiate(_storeItemPrefab, itemsParent, false);
            StoreItem item = itemObj.GetComponent<StoreItem>();
            item.Init(good, gameSparks.StoreIAPItemsTable.ContainsKey(good.ShortCode), purchaser);
            _items.Add(item);
        }

        SetRootActive(true);
        OpenTab(tab);
    }

    public void HideWindow()
    {
        SetRootActive(false);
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
    /// The list scrolls to the first good of the tab. No tab, or a tab with no goods, leaves the list
    /// at its start.
    /// </summary>
    private void OpenTab(string tab)
    {
        if (_itemsScroll == null)
        {
            return;
        }

        int index = string.IsNullOrEmpty(tab) ? -1 : _items.FindIndex(i => IsInTab(i.ItemInfo, tab));
        _itemsScroll.horizontalNormalizedPosition = index > 0 && _items.Count > 1 ? (float)index / (_items.Count - 1) : 0f;
    }

    /// <summary>
    /// "sc" and "hc" are the currency bundles of cash and gold (a bundle's CurrencyCosts names the
    /// currency it gives); any other tab is a tag of the goods, as "staff" is for StoreItem.
    /// </summary>
    private static bool IsInTab(ListVirtualGoodsResponse._VirtualGood good, string tab)
    {
        switch (tab)
        {
            case "sc":
                return IsCurrencyBundleOf(good, ECurrencyTypes.eSoftCurrency);
            case "hc":
                return IsCurrencyBundleOf(good, ECurrencyTypes.eHardCurrency);
            default:
                return good.Tags != null && good.Tags.Contains(tab);
        }
    }

    private static bool IsCurrencyBundleOf(ListVirtualGoodsResponse._VirtualGood good, ECurrencyTypes type)
    {
        return good.Type == "CURRENCY" && good.CurrencyCosts != null
            && good.CurrencyCosts.BaseData.ContainsKey(GameSparksManager.s_currencyIDs[type]);
    }

    private void SetRootActive(bool active)
    {
        if (_root != null)
        {
            _root.SetActive(active);
        }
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
