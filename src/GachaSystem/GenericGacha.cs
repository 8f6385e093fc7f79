/*
 * Models a gacha result. GenericGacha keeps the "gachaDrop" list from a server response and leaves
 * generating, dequeuing and collecting to subclasses. GenericGachaItem classifies one dropped ID,
 * builds a hidden visual for it, later shows that visual under a parent, and grants the item to
 * the player profile. Generate must run before Collect, because Collect relies on the type and
 * gacha that Generate stores.
 */
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace GachaSystem
{
    public abstract class GenericGacha
    {
        public Dictionary<string, GenericGachaItem> GachaItems;
        public Queue<GenericGachaItem> ItemQueue;
        public List<GSData> data;
        public string gachaID;

        public abstract void GenerateItems();
        public abstract GenericGachaItem DequeueItem();
        public abstract void CollectItems();

        /// <summary>
        /// Only "gachaDrop" is kept from the response; the dictionary and queue start empty for
        /// GenerateItems to fill.
        /// </summary>
        public GenericGacha(GSData response,string id)
        {
            GachaItems = new Dictionary<string, GenericGachaItem>();
            ItemQueue = new Queue<GenericGachaItem>();
            data = response.GetGSDataList("gachaDrop");
            gachaID = id;
        }
    }

    public class GenericGachaItem
    {
        public string ID;
        public GameObject VisualElement;
        public int Qty;
        GachaItemType _type;

        GenericGacha _gacha;

        /// <summary>
        /// Classification order matters. An ID found in the staff database is a card; if not found,
        /// "soft_currency" and "hard_currency" are checked next. Any other ID becomes eOther and
        /// gets the placeholder visual.
        /// </summary>
        public virtual void Generate(GenericGacha box, bool forceFigurine = false)
        {
            _gacha = box;

            StaffSystem.StaffMemberDatabase.StaffCard item;
            Singleton<StaffSystem.StaffManager>.Instance.MainDataBase.DB.TryGetValue(ID, out item);

            if (item != null)
            {
                _type = GachaItemType.eCard;
            }
            else if (ID == "soft_currency")
            {
                _type = GachaItemType.eSoftCurrency;
            }
            else if (ID == "hard_currency")
            {
                _type = GachaItemType.eHardCurrency;
            }
            else
            {
                _type = GachaItemType.eOther;
            }

            // Stays empty, so the duplicate label shows the bare quantity.
            var tally = string.Empty;
            switch (_type)
            {
                case GachaItemType.eCard:
                    // With Qty 1, the card is built with the last flag true and the figurine is
                    // shown. With Qty 3, the figurine appears only when forceFigurine is set.
                    VisualElement = Singleton<StaffCardBuilder>.Instance.BuildGachaCard(item, Qty, Qty == 1);

                    if (Qty == 1 || forceFigurine)
                    {
                        VisualElement.GetComponent<GachaStaffCardController>().ShowFigurine();
                    }
                    break;
                case GachaItemType.eSoftCurrency:
                    VisualElement = Object.Instantiate(Singleton<GachaFactory>.Instance.SoftCurrencyPrefab);
                    break;
                case GachaItemType.eHardCurrency:
                    VisualElement = Object.Instantiate(Singleton<GachaFactory>.Instance.HardCurrencyPrefab);
                    break;
                default:
                case GachaItemType.eOther:
                    VisualElement = Object.Instantiate(Singleton<GachaFactory>.Instance.PlaceholderPrefab);
                    break;
            }

            // Every prefab built above must carry a MultiplierUIPresenter; its count badge appears
            // only when Qty is above 1.
            MultiplierUIPresenter multiplierUIPresenter = VisualElement.GetComponent<MultiplierUIPresenter>();
            multiplierUIPresenter.SetDuplicates(Qty, tally);
            // The visual stays inactive until ShowVisualElement reveals it.
            VisualElement.SetActive(false);
        }

        public virtual void ShowVisualElement(Transform parent = null)
        {
            // Passing false keeps local transform values; a null parent places the visual at the
            // scene root.
            VisualElement.transform.SetParent(parent, false);
            VisualElement.SetActive(true);
        }

        public virtual void Collect()
        {
            switch (_type)
            {
                case GachaItemType.eCard:
                    Singleton<PlayerProfile>.Instance.AddStaffToRoster(ID, Qty, false);
                    break;
                case GachaItemType.eSoftCurrency:
                    // Currency grants pick their analytics source by this gacha's ID; eOther items
                    // grant nothing.
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, (float)Qty, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.AnalyticsIDs.GachaCashSources[_gacha.gachaID], AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                    break;
                case GachaItemType.eHardCurrency:
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency, (float)Qty, false, AnalyticsSystem.AnalyticsIDs.GachaGoldSources[_gacha.gachaID], AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                    break;
                default:
                case GachaItemType.eOther:
                    break;
            }
        }
    }
}
