using System.Collections;
using System.Collections.Generic;
using ApplangaSDK.Unity;
using DG.Tweening;
using SceneManagement;
using StaffSystem;
using UnityEngine;
using UnityEngine.UI;

public class StaffCollectionSceneController : SceneController
{
    // Reference to prefabs
    [SerializeField]
    private GameObject _shelfPrefab = null;

    [SerializeField]
    private GameObject _shelfItemPrefab = null;

    [SerializeField]
    private Transform _shelfHolder = null;

    // Reference to PopUpHandler
    [SerializeField]
    private PopupHandler _popUp = null;

    [SerializeField]
    private Button _popUpButton = null;

    // References to StaffCards
    private List<StaffCardController> _cards = new List<StaffCardController>();

    [SerializeField]
    private string _popUpMessageKey = "Shelf_Locked_Police_Station_Level_Up";

    [SerializeField]
    private int _ftueStepShowButton = 22;

    private void Awake()
    {
        // Starts hidden; OnPostLoading shows it and OnDispose hides it again.
        gameObject.SetActive(false);
    }

    ///<summary>Initializes all the sequences particular to the Staff Collection Scene</summary>
    public override IEnumerator InitSequence(SceneModel model)
    {
        // Building runs once. Later calls skip it so shelves and cards are not duplicated.
        if (!_isInitialized)
        {
            _sceneModel = model;

            // Get current district data
            DistrictData currentDistrictData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
            DistrictInfo districtInfo = Singleton<DistrictsManager>.Instance.QuickAccessDB[currentDistrictData.DistrictID];

            // Get police level
            PoliceStationData policeStaData = Singleton<PoliceStationManager>.Instance.GetStationData(districtInfo.Id);

            Singleton<StaffTrayWindowHandler>.Instance.HideWindow();

            // Construct cards Database
            StaffMemberDatabase.StaffCard[,] staffGrouped = districtInfo.GetStaffGrouped(
                Singleton<DistrictsManager>.Instance.MainDatabase
                , Singleton<StaffManager>.Instance.MainDataBase);

            // Create the structures
            for (int i = 0; i < districtInfo.MaxShelvesAmount; i++)
            {
                GameObject newShelf = Instantiate(_shelfPrefab, _shelfHolder, false);
                var shelfController = newShelf.GetComponent<ShelfContainerController>();

                for (int x = 0; x < districtInfo.StaffPerShelf; x++)
                {
                    GameObject newShelfItem = Instantiate(_shelfItemPrefab);
                    shelfController.AddElement(newShelfItem);
                    ShelfItemContainerController shelfItemController = newShelfItem.GetComponent<ShelfItemContainerController>();

                    // Get the corresponding card
                    var card = staffGrouped[i, x];

                    // Add Figurine
                    GameObject figurine = Instantiate(card.FigurinePrefab);
                    shelfItemController.AddFigurine(figurine);

                    // Try get the rostered card
                    StaffMemberDatabase.StaffCard rosteredCard = Singleton<PlayerProfile>.Instance
                        .GetStaff(card.UID);

                    // If the card is rostered build the staff holder and set the corresponding button detail screen event
                    if (rosteredCard != null)
                    {
                        GameObject cardObj = Singleton<StaffCardBuilder>.Instance.BuildCollectionCard(
                            rosteredCard
                            , null);

                        // rosteredCard is declared inside the loop, so each click handler opens
                        // its own card.
                        cardObj.AddComponent<DragEventForwarder>().onClick = () =>
                        {
                            var staffCardSceneModel = new StaffDetailWindowSceneModel
                            {
                                staffCard = rosteredCard,
                                sceneIndex = SceneIndexEnum.StaffDetailScreen
                            };
                            Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StaffDetailScreen
                                , staffCardSceneModel);
                        };

                        // Add card controller to cards list (for updating the buttons when enabling the object)
                        _cards.Add(cardObj.GetComponent<StaffCardController>());

                        // Card to slot
                        shelfItemController.AddCard(cardObj);
                    }
                    else // Change figurine material to locked state
                    {
                        figurine.GetComponent<FigurineController>().ChangeMaterial(locked: true);
                    }
                }

                // Show banner if shelf is locked
                // Checking restricted level
                if (i != 0 && i >= policeStaData.Level)
                {
                    shelfController.Block(i + 1, gameObject);
                }
            }

            // Paired with ToggleActiveManager.TurnOn in OnDispose.
            ToggleActiveManager.TurnOff(gameObject);
            _isInitialized = true;
        }

        yield break;
    }

    /// <summary>
    /// Runs on every activation, so returning from the detail screen refreshes the cards. Before
    /// initialization the list is empty and nothing happens.
    /// </summary>
    private void OnEnable()
    {
        // Update all the cards on the scene, only updates the station shifts buttons
        // needed to refresh when the all the staff cards need to be refreshed. ex: when a screen overlapping needs to be closed.
        foreach (var staffCard in _cards)
        {
            staffCard.UpdateCard();
        }
    }

    /// <summary>
    /// Opens the pop up indicating the level required to unlock the shelf.
    /// </summary>
    public void OpenPopUp(int levelRequired)
    {
        // The key doubles as fallback text. The level is placed into {0}, so text without it just
        // omits the level.
        string result = Applanga.GetString(_popUpMessageKey, _popUpMessageKey);
        result = string.Format(result, levelRequired.ToString());

        _popUp.Show(result, PopUpConfirmCallback);
        // The confirm button becomes usable only once the FTUE step reaches _ftueStepShowButton,
        // 22 by default.
        _popUpButton.interactable = Singleton<FTUEManager>.Instance.FtueStep >= _ftueStepShowButton;
    }

    private void PopUpConfirmCallback()
    {
        // Loads headquarters with the police station popup flag set, replacing this scene rather
        // than adding on top of it.
        var model = new HeadquartersSystem.HeadquartersSceneModel
        {
            sceneIndex = SceneIndexEnum.HeadquartersMain,
            showPoliceStationPopup = true
        };

        Singleton<SceneTransitionManager>.Instance.LoadScene(
            SceneIndexEnum.HeadquartersMain
            , model);
    }

    public override IEnumerator OnPostLoading()
    {
        gameObject.SetActive(true);
        return base.OnPostLoading();
    }

    public override IEnumerator OnDispose()
    {
        gameObject.SetActive(false);
        ToggleActiveManager.TurnOn();
        return base.OnDispose();
    }
}
