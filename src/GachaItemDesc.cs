/*
 * Shows the odds and reward ranges of a gacha item in an info popup. Init hides the popup and
 * shows the info button only for gacha items. It then asks the GameSparks server for the config of
 * this gacha at the player's police station level. The reply callback fills each text row from the
 * returned "gachaInfo" data, or hides the row when it has no value.
 */
using UnityEngine;
using StoreSystem;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using ApplangaSDK.Unity;

public class GachaItemDesc : MonoBehaviour {
    [SerializeField] Button _infoButton;
    [SerializeField] GameObject _infoPopup;

    [Header("Info Entries")]
    [SerializeField] Text _newStaffEntry; 
    [SerializeField] Text _rareStaffEntry; 
    [SerializeField] Text _duplicatesEntry; 
    [SerializeField] Text _softCurrencyEntry; 
    [SerializeField] Text _hardCurrencyEntry;

    GameObject _newStaffObject;
    GameObject _rareStaffObject;
    GameObject _duplicatesObject;
    GameObject _softCurrencyObject;
    GameObject _hardCurrencyObject;
    
    string _gachaID;

    /// <summary>
    /// Caches the parent of each text entry so that OnGachaInfoRetrieved can hide a whole row
    /// (label and value) rather than only the text.
    /// </summary>
    void Awake() 
    {
        _newStaffObject = _newStaffEntry.transform.parent.gameObject;
        _rareStaffObject = _rareStaffEntry.transform.parent.gameObject;
        _duplicatesObject = _duplicatesEntry.transform.parent.gameObject;
        _softCurrencyObject = _softCurrencyEntry.transform.parent.gameObject;
        _hardCurrencyObject = _hardCurrencyEntry.transform.parent.gameObject;
    }

    public void Init(bool isGacha, string gachaID)
    {
        _infoButton.gameObject.SetActive (isGacha);
        _infoPopup.SetActive (false);
        
        // Non-gacha items stop here, so no server request is sent and _gachaID keeps whatever it
        // held before.
        if (!isGacha) {
            return;
        }

		// The station level is clamped to at least 1, so a district whose level is 0 still maps to
		// an existing config.
		int policeStationLevel = Mathf.Max (1, Singleton<PoliceStationManager>.Instance.GetStationData (Singleton<PlayerProfile>.Instance.LatestActiveDistrict).Level);
        // For example, gachaID "basic" at station level 3 becomes "basic_ps3".
        _gachaID = gachaID + "_ps" + policeStationLevel;
		// The reply arrives asynchronously through the callback, so the rows show their prefab
		// text until it comes back.
		new LogEventRequest()
			.SetEventKey("getGachaConfig")
			.SetEventAttribute("gachaID", _gachaID)
			.Send((response) => {
				OnGachaInfoRetrieved(response);
			});        
    }

    void OnGachaInfoRetrieved(LogEventResponse response)
    {
        // On an error reply nothing is changed, and every row keeps its current text and
        // visibility.
        if(!response.HasErrors) {
           
            GSData data = response.ScriptData.GetGSData("gachaInfo");

            // A missing value becomes 0 and hides the row. A chance of exactly 1 switches to the
            // GoldStaff text, and any other positive value uses the NewStaff text.
            float? newDropChance = data.GetFloat("newDropChance") ?? 0f; 
            if(newDropChance > 0)
            {
                string key = (newDropChance == 1) ? "Store.GachaInfo.GoldStaff" : "Store.GachaInfo.NewStaff";
                _newStaffEntry.text = Applanga.GetString(key, key, newDropChance);
            }
            else
            {
                _newStaffObject.SetActive(false);
            }
            
            float? rareChance = data.GetFloat("rareChance") ?? 0f; 
            if(rareChance > 0)
            {
                _rareStaffEntry.text = Applanga.GetString("Store.GachaInfo.RareStaff", "Store.GachaInfo.RareStaff", rareChance);
            }
            else
            {
                _rareStaffObject.SetActive(false);
            }

            // These nullable values are not defaulted. If "maxCards" is missing, the lifted
            // comparison null > 0 is false and the row is hidden.
            float? minCards = data.GetFloat("minCards");
            float? maxCards = data.GetFloat("maxCards");
            if(maxCards > 0)
            {
                _duplicatesEntry.text = Applanga.GetString("Store.GachaInfo.Duplicates", "Store.GachaInfo.Duplicates", minCards, maxCards);
            }
            else
            {
                _duplicatesObject.SetActive(false);
            }          

            float? minSC = data.GetFloat("minSC");
            float? maxSC = data.GetFloat("maxSC");
            float? minHC = data.GetFloat("minHC");
            float? maxHC = data.GetFloat("maxHC");

            // Both currency rows are hidden first, so at most one is shown. Soft currency wins
            // whenever maxSC > 0, and hard currency is shown only when soft has no positive
            // maximum.
            _softCurrencyObject.SetActive(false);
            _hardCurrencyObject.SetActive(false);

            if(maxSC > 0)
            {
                _softCurrencyObject.SetActive(true);
                _softCurrencyEntry.text = Applanga.GetString("Store.GachaInfo.Currency", "Store.GachaInfo.Currency", minSC, maxSC);
            }
            else if(maxHC > 0)
            {
                _hardCurrencyEntry.text = Applanga.GetString("Store.GachaInfo.Currency", "Store.GachaInfo.Currency", minHC, maxHC);
                _hardCurrencyObject.SetActive(true);
            }
        }
    }
}
