using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the variant of an object (such as a logo) made for the player's country and hides the
/// others. The country is the one the backend reported; with no variant for it, the default
/// object shows.
/// </summary>
public class GameObjectLocalizationHandler : MonoBehaviour
{
    [System.Serializable]
    public class CountryObject
    {
        [Tooltip("Country code as the backend reports it, e.g. US")]
        public string Country;
        public GameObject Target;
    }

    [SerializeField]
    private List<CountryObject> _countryObjects = new List<CountryObject>();
    [SerializeField]
    private GameObject _defaultObject;

    public void DoObjectLocalization()
    {
        string country = Singleton<GameSparksManager>.Instance.Country;
        bool found = false;

        foreach (CountryObject entry in _countryObjects)
        {
            bool matches = !found && !string.IsNullOrEmpty(country)
                && string.Equals(entry.Country, country, System.StringComparison.OrdinalIgnoreCase);
            found |= matches;

            if (entry.Target != null)
            {
                entry.Target.SetActive(matches);
            }
        }

        if (_defaultObject != null)
        {
            _defaultObject.SetActive(!found);
        }
    }
}
