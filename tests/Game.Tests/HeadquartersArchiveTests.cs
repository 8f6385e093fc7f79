using System.Linq;
using CasesSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HeadquartersArchiveTests : GameTest
{
	static T Ui<T>(GameObject parent = null, string name = "ui") where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	// J42: the consultant briefing window of a special case, as its scene holds it.
	static T Briefing<T>() where T : ConsultantBriefingWindowHandler
	{
		GameObject window = new GameObject("Briefing");
		window.SetActive(false);
		new GameObject("Root").transform.SetParent(window.transform);
		T handler = window.AddComponent<T>();
		FirstScene.Set(handler, "_victimPresenter", Person());
		FirstScene.Set(handler, "_suspectPresenter", Person());
		FirstScene.Set(handler, "_causeOfDeath", Ui<Text>());
		FirstScene.Set(handler, "_location", Ui<Text>());
		FirstScene.Set(handler, "_briefingNarrative", new ConsultantBriefingWindowHandler.NarrativePresenter
		{
			OriginatorImage = Ui<Image>(), OriginatorName = Ui<Text>(), OriginatorJobDesc = Ui<Text>(), NarrativeText = Ui<Text>()
		});
		window.SetActive(true);
		return handler;
	}

	static ConsultantBriefingWindowHandler.PersonPresenter Person()
	{
		return new ConsultantBriefingWindowHandler.PersonPresenter { Surname = Ui<Text>(), Lastname = Ui<Text>(), Age = Ui<Text>(), Gender = Ui<Text>() };
	}

	[Fact]
	public void J42_SpecialConsultantBriefingShowsTheBundledCaseAndLoadsItsBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		Assert.Equal("SCC_Townsend_00", scc.ID);

		ConsultantBriefingWindowHandler window = Briefing<ConsultantBriefingWindowHandler>();
		window.ShowWindow(scc, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		ConsultantBriefingWindowHandler.NarrativePresenter narrative = FirstScene.Get<ConsultantBriefingWindowHandler.NarrativePresenter>(window, "_briefingNarrative");
		Assert.Equal("Character.HomicideDet.Name", narrative.OriginatorName.text);
		Assert.Contains("Walter Hale was shot", narrative.NarrativeText.text);
		Assert.Contains("Irene Moss was the last", narrative.NarrativeText.text);
		Assert.True(DistrictSceneController.IsAnyWindowOpen());

		window.LoadCase();
		Assert.False(DistrictSceneController.IsAnyWindowOpen() || window.transform.GetChild(0).gameObject.activeSelf);
		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}

	[Fact]
	public void J42_AnUnknownPreCaseboardNarrativeStillLoadsTheSpecialBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		SpecialConsultantCase other = new SpecialConsultantCase
		{
			ID = "SCC_Townsend_01", CaseMapType = GameCase.CaseType.SpecialConsultant, SceneToLoad = SceneIndexEnum.SCC_Townsend_01_Caseboard_00,
			Victim = scc.Suspect, Suspect = scc.Victim, Originator = scc.Originator, StartNarrativeID = scc.StartNarrativeID, PreCaseboardNarrativeId = "SCC_NoSuchNarrative"
		};

		SpecialConsultantBriefingWindowHandler window = Briefing<SpecialConsultantBriefingWindowHandler>();
		window.ShowWindow(other, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		Assert.Equal("Irene", FirstScene.Get<ConsultantBriefingWindowHandler.PersonPresenter>(window, "_victimPresenter").Surname.text);
		window.LoadCase();

		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_01_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_01"));
		Assert.False(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}
}
