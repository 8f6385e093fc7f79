using NarrativesSystem;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void J1_BootTakesTheFirstRunRouteOnceAndFindsTheSaveAgain()
	{
		Boot();

		Assert.True(Singleton<GlobalConfigManager>.Instance.IsReady);
		Assert.True(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Player.InitialEnergy, Singleton<PlayerProfile>.Instance.CurrentEnergy);
		Assert.Equal(Singleton<FTUEManager>.Instance.startNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		string user = Singleton<GameSparksManager>.Instance.UserID;

		Singleton<PlayerProfile>.Instance.StaffRoster.Remove("STAFF_100");
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
		EngineLoop.Frame();
		EngineLoop.Reset();
		FirstSceneLoaded = null;
		Boot();

		Assert.Equal(user, Singleton<GameSparksManager>.Instance.UserID);
		Assert.False(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
	}

	[Fact]
	public void J1_AnOlderAppVersionThanTheConfigShowsTheForceUpdatePopup()
	{
		string version = Application.StandInVersion;
		Application.StandInVersion = "0.9.0";
		try
		{
			Boot();
		}
		finally
		{
			Application.StandInVersion = version;
		}

		Assert.True(FirstScene.ErrorPopup.gameObject.activeSelf);
		Assert.Null(FirstSceneLoaded);
	}
}
