/*
 * Headquarters-scene variant of the station handler, which starts itself from Start. Its Init only
 * loads the data, resumes a stored upgrade and sets the highlights. It skips the level-0 setup,
 * visuals, missions and timer coroutine. OpenStationScreen opens the station popup with a scene
 * model that points back here, and keeps that model so OnDoLevelUp can close it.
 */
using TimeManagement;
using HeadquartersSystem;
using UnityEngine;
using UnityEngine.UI;

public class PoliceStationHeadquartersHandler : PoliceStationHandler
{
	private void Start() {
		Init();
	}

	public override void Init()
	{
		DistrictID = PlayerProfile.Instance.LatestActiveDistrict;
		Data = PoliceStationManager.Instance.GetStationData(DistrictID);
		_upgradeTask = TimeManager.Instance.GetTaskWithId(c_taskIDPrefix + DistrictID);

		if (_upgradeTask != null)
			StartCoroutine(_upgradeTask.ResumeTask(OnLvlUpComplete));

		CheckIfCanShowRoomUpgradeHighlight();
        CheckForPoliceStationUpgradeHighlight();
	}

	public void OnDisable() {
	}

	public override void UpdateVisuals()
	{
		CheckForPoliceStationUpgradeHighlight();	
	}

	public override void OpenStationScreen()
	{
		var ftueBlocker = GetComponent<FTUEBlocker>();
		if (ftueBlocker != null && !ftueBlocker.CanClick())
		{
			if (ftueBlocker.showNarrative)
			{
				FTUEManager.Instance.ShowBlockNarrative();
			}
			return;
		}

		PoliceStationSceneModel sceneModel = new PoliceStationSceneModel();
		sceneModel.policeStationHandler = this;
		_psSceneModel = sceneModel;
		SceneManagement.SceneTransitionManager.Instance.AddScene(SceneManagement.SceneIndexEnum.PoliceStationPopUp, sceneModel, false, false, true);
	}

	protected override void OnLvlUpComplete()
	{
		// The base version also calls UpdateVisuals; only the level-up itself runs here.
		OnDoLevelUp();
	}
}
