/*
 * Maps a requested gacha ID to the pack actually sent to the backend, then fires the gacha event
 * with the player's staff roster keys. The common gacha uses fixed FTUE packs for the first three
 * openings. After that, the common gacha and every other gacha except the starter one get the
 * police station level appended.
 */
using GameSparks.Api.Responses;
using System.Linq;
using UnityEngine;

public class GachaFactory : Singleton<GachaFactory>
{
	public GameObject SoftCurrencyPrefab;
	public GameObject HardCurrencyPrefab;
	public GameObject PlaceholderPrefab;


	public void RequestGacha(string gachaID, System.Action<LogEventResponse> callback)
	{
		if (gachaID == GameSparksManager.s_commonGacha)
		{
			if (Singleton<PlayerProfile>.Instance.Wallet.CommonGachaOpened == 0)
			{
				gachaID = "FTUEPack1";
			}
			else if (Singleton<PlayerProfile>.Instance.Wallet.CommonGachaOpened == 1)
			{
				gachaID = "FTUEPack2";
			}
			else if (Singleton<PlayerProfile>.Instance.Wallet.CommonGachaOpened == 2)
			{
				gachaID = "FTUEPack3";
			}
			else
			{
				int policeStationLevel = Mathf.Max (1, Singleton<PoliceStationManager>.Instance.GetStationData (Singleton<PlayerProfile>.Instance.LatestActiveDistrict).Level);
				// Mathf.Max keeps the level at least 1, so a station level of 0 at the latest
				// district yields the ID plus "_ps1".
				gachaID += "_ps" + policeStationLevel;
			}
		}
		else if (gachaID == GameSparksManager.s_starterGacha)
		{
			gachaID = GameSparksManager.s_starterGacha;
		}
		else
		{
			int policeStationLevel = Mathf.Max(1, Singleton<PoliceStationManager>.Instance.GetStationData(Singleton<PlayerProfile>.Instance.LatestActiveDistrict).Level);
			gachaID += "_ps" + policeStationLevel;
		}

		GameSparksManager.TriggerGachaEvent(gachaID, Singleton<PlayerProfile>.Instance.StaffRoster.Keys.ToList(), callback);
	}

	[ContextMenu("Ask for gacha")]
	public void GetGacha()
	{
		RequestGacha(GameSparksManager.s_commonGacha, (LogEventResponse response) =>
		{

		});
	}
}
