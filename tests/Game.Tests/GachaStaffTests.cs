/*
 * Drives the game's pack, staff, training, timegate, mission, starter-pack and popup flows end to
 * end through the game's own components, each test reading private state through FirstScene.Get
 * and FirstScene.Set. Screens are built by Screen, Prefab and Build on an inactive object: the
 * setup callback runs first, then Wire fills every serialized UI reference still empty with an
 * object of its own, and only then does the object wake. Window and Play run a scene controller on
 * the model the SceneTransitionManager added last, so a window must be built right after the call
 * that asked for its scene. Time passes by EngineLoop frames or RunUntil a condition holds, and
 * state lives in singletons such as PlayerProfile plus the static prefab holder.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using SceneManagement;
using StaffSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GachaStaffTests : GameTest
{
	/// <summary>
	/// Evaluated on every use rather than cached, so it returns whatever instance the singleton
	/// holds at that moment, including the one in place after Restart.
	/// </summary>
	static PlayerProfile Profile => Singleton<PlayerProfile>.Instance;

	[Fact]
	public void J26_PointsEarnAPackThatTheHQButtonOpensIntoCardsAndCash()
	{
		Boot();
		UiKit();
		GrantPacks(2);
		// Button and Animator are added to the object before the controller, and a null setup
		// leaves every reference to Wire.
		var button = Screen<NavigationGachaButtonController>(null, typeof(Button), typeof(Animator));
		// One frame lets the button refresh its counter from the two packs granted above.
		EngineLoop.Frame();
		Assert.Equal("2", FirstScene.Get<Text>(button, "_counterText").text);
		// The click asks for the gacha scene, so the window built next is played with the model
		// that click added.
		button.GetComponent<Button>().onClick.Invoke();
		// Only one pack prefab, "CommonPack", is given, so the container is expected to hold
		// exactly one pack.
		var window = Screen<GachaWindowHandler>(w => FirstScene.Set(w, "_gachaPrefabs", new System.Collections.Generic.List<GachaScreenItem> { Prefab<GachaScreenItem>(i => i.GachaID = "CommonPack") }));
		var scene = Screen<GachaScreenSceneController>(c => c.windowHandlerObject = window.gameObject);
		Play(scene);
		Assert.Equal(1, FirstScene.Get<RectTransform>(window, "_gachaPacksContainer").childCount);

		// Cash is sampled before any pack opens, so the final check sees only what the two
		// openings paid out.
		float cash = Profile.SoftC;
		window.OpenCurrentGacha();
		// The first opening counts as done once one pack remains and the go-back button shows;
		// going back is what lets the second opening start.
		RunUntil(() => Profile.Wallet.GachasAvailableAmount() == 1 && FirstScene.Get<Button>(window, "_goBackButton").gameObject.activeSelf);
		window.ScreenGoBack();
		window.OpenCurrentGacha();
		// After the second opening no pack remains and the close button shows instead of go-back.
		RunUntil(() => Profile.Wallet.GachasAvailableAmount() == 0 && FirstScene.Get<Button>(window, "_closeButton").gameObject.activeSelf);

		// The expected cards and the 100 cash are what the two common packs yield in this setup:
		// STAFF_102 drawn with two duplicates, STAFF_101 with none, STAFF_103 added.
		Assert.Equal(2, Profile.Wallet.CommonGachaOpened);
		Assert.Equal(0, Profile.StaffRoster["STAFF_101"].Duplicates);
		Assert.Equal(2, Profile.StaffRoster["STAFF_102"].Duplicates);
		Assert.True(Profile.StaffRoster.ContainsKey("STAFF_103"));
		Assert.Equal(cash + 100, Profile.SoftC);
	}

	[Fact]
	public void J26_ARefusedDrawOffersARetryThatOpensThePack()
	{
		Boot();
		UiKit();
		GrantPacks(1);
		GachaWindowHandler window = GachaWindow();

		// With the server offline the opening request is refused, so five frames later the pack is
		// still unopened.
		GameSparks.Core.GameSparksServer.Offline = true;
		window.OpenCurrentGacha();
		EngineLoop.Frames(5);
		Assert.Equal(1, Profile.Wallet.GachasAvailableAmount());
		// Back online before the error popup is answered, so the retry it starts can succeed.
		GameSparks.Core.GameSparksServer.Offline = false;
		// The refusal asked for a generic confirmation popup; Window builds and plays it with that
		// model.
		PopupHandler popup = FirstScene.Get<PopupHandler>(Window<GenericConfirmationPopupWindowHandler>(), "_popup");
		Assert.Equal(Constants.KEY_E_GachaOpening, FirstScene.Get<Text>(popup, "_messageText").text);
		// Pressing the popup's close button is what retries the opening, as the wait below shows
		// the pack being consumed.
		FirstScene.Get<Button>(popup, "_closeButton").onClick.Invoke();

		RunUntil(() => Profile.Wallet.GachasAvailableAmount() == 0 && FirstScene.Get<Button>(window, "_closeButton").gameObject.activeSelf);
		Assert.True(Profile.StaffRoster.ContainsKey("STAFF_101"));
	}

	[Fact]
	public void J26_ThePacksOpenedAreKeptSoTheNextStartDrawsTheNextTutorialPack()
	{
		Boot();
		GrantPacks(1);
		// Opens the common pack directly through the profile, with no screen involved.
		Profile.OpenGacha(GameSparksManager.s_commonGacha);
		RunUntil(() => Profile.Wallet.CommonGachaOpened == 1);
		EngineLoop.Frame();
		// The opened count must come back from what the game kept, not from memory held before the
		// restart.
		Restart();

		Assert.Equal(1, Profile.Wallet.CommonGachaOpened);
	}

	[Fact]
	public void J26_APackOpenedOfflineIsConsumedBeforeTheReplayOfTheQueueEnds()
	{
		Boot();
		GrantPacks(1);
		// The opening is made while the server is offline, and the server comes back only
		// afterwards, so the request is left to be replayed.
		GameSparks.Core.GameSparksServer.Offline = true;
		Profile.OpenGacha(GameSparksManager.s_commonGacha);
		EngineLoop.Frames(5);
		GameSparks.Core.GameSparksServer.Offline = false;

		bool replayed = false;
		// Yielding the manager's coroutine runs it as a nested coroutine, so the flag is set only
		// after the whole pending queue has been processed.
		IEnumerator Replay()
		{
			yield return Singleton<GameSparksManager>.Instance.ProcessPendingRequestsInternal();
			replayed = true;
		}
		Singleton<GameSparksManager>.Instance.StartCoroutine(Replay());
		RunUntil(() => replayed, 100);
		// The pack is counted exactly once even though the queued request was replayed.
		Assert.Equal(1, Profile.Wallet.CommonGachaOpened);
	}

	[Fact]
	public void J26_PackInfoShowsTheOddsOfEachPackAndNothingForOtherGoods()
	{
		Boot();
		GachaItemDesc common = Screen<GachaItemDesc>(), premium = Screen<GachaItemDesc>(), cash = Screen<GachaItemDesc>();
		// The first argument is true for the two packs and false for the cash item below, whose
		// info button is expected hidden.
		common.Init(true, "CommonPack");
		premium.Init(true, "PremiumPack");
		cash.Init(false, "cash_case");
		EngineLoop.Frames(5);

		// The new-staff entry text differs by pack: the common pack shows the new-staff key, the
		// premium pack the gold-staff key.
		Assert.Equal("Store.GachaInfo.NewStaff", FirstScene.Get<Text>(common, "_newStaffEntry").text);
		Assert.Equal("Store.GachaInfo.GoldStaff", FirstScene.Get<Text>(premium, "_newStaffEntry").text);
		// A common pack shows the soft-currency row only, and a premium pack the hard-currency row
		// only.
		Assert.True(Row(common, "_softCurrencyEntry") && !Row(common, "_hardCurrencyEntry"));
		Assert.True(!Row(premium, "_softCurrencyEntry") && Row(premium, "_hardCurrencyEntry"));
		Assert.False(FirstScene.Get<Button>(cash, "_infoButton").gameObject.activeSelf);
	}

	[Fact]
	public void J27_ANewAndARepeatedCardShowOnTheGetStaffScreenAndOpenFromTheCollection()
	{
		Boot();
		UiKit();
		// The third argument true makes the profile ask for the get-staff screen, which
		// GetStaffCardsShown then opens and counts.
		Profile.AddStaffToRoster("STAFF_103", 1, true);
		Assert.Equal(1, GetStaffCardsShown());
		// After one copy and then two more of the same staff, one card is still shown and
		// Duplicates reads 2.
		Profile.AddStaffToRoster("STAFF_103", 2, true);
		Assert.Equal(1, GetStaffCardsShown());
		Assert.Equal(2, Profile.StaffRoster["STAFF_103"].Duplicates);

		// Every card in the staff database gets a figurine prefab with a MeshRenderer, and every
		// figurine prefab under the holder gets a two-entry material array before the collection
		// builds its cards.
		foreach (StaffMemberDatabase.StaffCard card in Singleton<StaffManager>.Instance.MainDataBase._cardDB)
			card.FigurinePrefab = Prefab<FigurineController>(null, typeof(MeshRenderer)).gameObject;
		foreach (FigurineController figurine in s_prefabs.GetComponentsInChildren<FigurineController>(true))
			figurine.GetComponent<MeshRenderer>().materials = new Material[2];
		// The tray screen is built before the collection scene.
		Screen<StaffTrayWindowHandler>();
		var collection = Screen<StaffCollectionSceneController>(c =>
		{
			FirstScene.Set(c, "_shelfPrefab", Prefab<ShelfContainerController>().gameObject);
			FirstScene.Set(c, "_shelfItemPrefab", Prefab<ShelfItemContainerController>().gameObject);
		});
		// No scene was asked for here, so a fresh SceneModel is passed instead of Play's default
		// of the last added model.
		Play(collection, new SceneModel());
		var cards = collection.GetComponentsInChildren<CollectionStaffCardController>(true);
		// The collection lists STAFF_100, present before this test added anything, then STAFF_103.
		Assert.Equal(new[] { "STAFF_100", "STAFF_103" }, cards.Select(c => c.Staff.UID));
		// Clicking the second card through its drag forwarder opens the detail window for
		// STAFF_103.
		cards[1].GetComponent<DragEventForwarder>().onClick();

		StaffDetailWindow detail = Window<StaffDetailWindow>();
		// The duplicates text reads as held over needed, "2/2", and the upgrade button shows
		// because the need is met.
		Assert.Equal("2/2", FirstScene.Get<Text>(detail, "_duplicatesText").text);
		Assert.True(FirstScene.Get<Button>(detail, "_upgradeStaffButton").gameObject.activeSelf);
	}

	[Fact]
	public void J28_TrainingSpendsCardsAndCashAndARushWithGoldEndsIt()
	{
		Boot();
		UiKit();
		// Three copies are added so that the level-up has enough cards to spend.
		Profile.AddStaffToRoster("STAFF_100", 3);
		float cash = Profile.SoftC;
		int gold = Profile.HardC;
		StaffDetailWindow detail = Detail("STAFF_100");
		RosterItem staff = Profile.StaffRoster["STAFF_100"];

		detail.UpgradeStaff();
		// Starting training takes a confirmation on the level-up popup.
		Press(Window<LevelUpConfirmPopUpWindowHandler>(), "_confirmButton");
		Assert.Equal(EStaffStatus.Leveling, staff.State);
		Assert.Equal(1, staff.Duplicates);
		Assert.Equal(cash - 100, Profile.SoftC);
		// Training runs two minutes, rounded, and leaves one duplicate after cards are spent; cash
		// drops by 100.
		Assert.Equal(2, Math.Round((staff.UpgradeTask.FinishTime - staff.UpgradeTask.StartTime).TotalMinutes));

		// The rush price is read from the seconds left before rushing, since rushing ends the task
		// and the remaining time changes.
		int rush = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(staff.UpgradeTask.TimeLeft.TotalSeconds);
		detail.RushUpgrade();
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_confirmButton");
		Assert.Equal(2, staff.Level);
		Assert.Equal(EStaffStatus.Inactive, staff.State);
		Assert.Equal(gold - rush, Profile.HardC);
		var leveled = Window<LeveledUpPopUpWindowHandler>();
		Assert.Equal("2", FirstScene.Get<Text>(FirstScene.Get<PopupHandler>(leveled, "_popup"), "_levelAfterText").text);
		// Reaching level 2 is expected to leave the current district with 5 safety points.
		Assert.Equal(5, Profile.GetCurrentDistrictData().SafetyPoints);
	}

	[Fact]
	public void J28_TheTutorialRushIsFreeOnceAndALaterRushCostsGold()
	{
		Boot();
		UiKit();
		// The tutorial step is set one past the card level-up step, the step at which this free
		// rush is expected.
		FTUEManager.Instance.FtueStep = Constants.FTUE_CardLevelUpStep + 1;
		Profile.AddStaffToRoster("STAFF_100", 3);
		Profile.AddStaffToRoster("STAFF_101", 3);
		int gold = Profile.HardC;
		StaffDetailWindow detail = Screen<StaffDetailWindow>();
		// Wire left every FTUETrigger object inactive; these two are given IDs, and the rush
		// trigger is marked empty.
		FTUETrigger rushTrigger = FirstScene.Get<FTUETrigger>(detail, "_rushTrigger");
		rushTrigger.TriggerID = "Rush";
		rushTrigger.emptyTrigger = true;
		FirstScene.Get<FTUETrigger>(detail, "_leveledUpTrigger").TriggerID = "LeveledUp";

		Profile.StaffLevelUp("STAFF_100");
		detail.ShowWindow(Profile.GetStaff("STAFF_100"));
		// The first rush completes at once: level 2 with no gold spent and no confirmation popup.
		detail.RushUpgrade();
		Assert.Equal(2, Profile.StaffRoster["STAFF_100"].Level);
		Assert.Equal(gold, Profile.HardC);

		Profile.StaffLevelUp("STAFF_101");
		detail.ShowWindow(Profile.GetStaff("STAFF_101"));
		detail.RushUpgrade();
		// The second rush no longer passes as the free tutorial rush, so it asks for a
		// hard-currency confirmation and gold drops once confirmed.
		Assert.IsType<HardCurrencyConfirmationPopupModel>(Added());
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_confirmButton");
		Assert.Equal(2, Profile.StaffRoster["STAFF_101"].Level);
		Assert.True(Profile.HardC < gold);
	}

	[Fact]
	public void J28_TrainingEndsOnTheOpenScreenOnlyOnceItsTimeIsUp()
	{
		Boot();
		UiKit();
		Profile.AddStaffToRoster("STAFF_101", 3);
		StaffDetailWindow detail = Detail("STAFF_101");
		Profile.StaffLevelUp("STAFF_101");
		RosterItem staff = Profile.StaffRoster["STAFF_101"];
		// Asking to finish before the finish time leaves the staff at level 1, even 40 frames
		// later.
		Profile.FinishLevelUp(staff);
		EngineLoop.Frames(40);
		Assert.Equal(1, staff.Level);

		// Moving the finish time to now lets the detail screen end the training, add a LeveledUp
		// popup and show "0/3".
		staff.UpgradeTask.FinishTime = TimeManagement.TimeManager.Instance.GetCurrentTime();
		EngineLoop.Frames(40);
		Assert.Equal(2, staff.Level);
		Assert.IsType<LeveledUpPopUpModel>(Added());
		Assert.Equal("0/3", FirstScene.Get<Text>(detail, "_duplicatesText").text);
	}

	[Fact]
	public void J28_TrainingWithoutTheCardsOrCashOrForABusyStaffIsRefused()
	{
		Boot();
		UiKit();
		StaffDetailWindow detail = Detail("STAFF_100");
		// With no extra cards of STAFF_100, the detail window shows the can't-upgrade button
		// instead of the upgrade button.
		Assert.True(FirstScene.Get<Button>(detail, "_cantUpgradeStaffButton").gameObject.activeSelf);
		detail.ShowCantUpgradeStaffMessage();
		// The can't-upgrade message is a plain popup whose description is the insufficient-cards
		// key.
		Assert.Equal("Error.Store.InsufficientCards", Assert.IsType<PopUpWindowSceneModel>(Added()).Description);
		detail.UpgradeStaff();
		// Confirming the level-up without cards leaves the staff inactive.
		Press(Window<LevelUpConfirmPopUpWindowHandler>(), "_confirmButton");
		Assert.Equal(EStaffStatus.Inactive, Profile.StaffRoster["STAFF_100"].State);

		Profile.AddStaffToRoster("STAFF_100", 2);
		// Adds minus the cash plus 50, which leaves exactly 50: with 300 cash the change is -250.
		// That is below the 100 a level-up costs, so the call is refused.
		Profile.ModifyCurrency(ECurrencyTypes.eSoftCurrency, -Profile.SoftC + 50);
		Profile.StaffLevelUp("STAFF_100");
		Assert.Equal(EStaffStatus.Inactive, Profile.StaffRoster["STAFF_100"].State);

		// A staff busy on a task gets a generic alert whose onConfirm is null, so it cannot start
		// training from there.
		Profile.SetStaffState("STAFF_100", EStaffStatus.Busy, EStaffBusyLevel.Task);
		detail.UpgradeStaff();
		var alert = Assert.IsType<GenericConfirmationPopupModel>(Added());
		Assert.Null(alert.onConfirm);
	}

	[Fact]
	public void J28_ARestingStaffRecoversForGoldThatShrinksWithTheRestLeftOrByItself()
	{
		Boot();
		UiKit();
		Profile.SetStaffState("STAFF_100", EStaffStatus.Resting);
		RosterItem staff = Profile.StaffRoster["STAFF_100"];
		StaffDetailWindow detail = Detail("STAFF_100");
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		// Moving the last use 540 seconds back means that much of the rest has passed; the
		// expected cost is computed from the seconds still left.
		staff.LastTimeUsed -= TimeSpan.FromSeconds(540);
		int gold = Profile.HardC, cost = config.GoldNeededToRush(staff.FatigueCooldown - 540);

		detail.RechargeStaff();
		// The confirmation shows exactly that cost, and confirming charges it and makes the staff
		// inactive.
		Assert.Equal(cost, Assert.IsType<HardCurrencyConfirmationPopupModel>(Added()).HardCurrencyAmount);
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_confirmButton");
		Assert.Equal(EStaffStatus.Inactive, staff.State);
		Assert.Equal(gold - cost, Profile.HardC);

		Profile.SetStaffState("STAFF_100", EStaffStatus.Resting);
		// While the rest has time left CheckFatigue returns false; once the last use lies more
		// than the full cooldown back it returns true and the staff is inactive again.
		Assert.False(staff.CheckFatigue());
		staff.LastTimeUsed -= TimeSpan.FromSeconds(staff.FatigueCooldown + 1);
		Assert.True(staff.CheckFatigue());
		Assert.Equal(EStaffStatus.Inactive, staff.State);
	}

	[Fact]
	public void J30_ATimegateStartsWithTwoStaffAndIsRushedAndClaimed()
	{
		Boot();
		UiKit();
		// Together with STAFF_100 this gives the two staff the timegate asks for by default.
		Profile.AddStaffToRoster("STAFF_101");
		CNAssignment node;
		TimedProcessWindowHandler window = TimedProcess(out node);
		int energy = Profile.CurrentEnergy, gold = Profile.HardC;
		// Selecting every tray card fills the node's slots in order.
		foreach (TrayMinimalStaffController card in TrayCards())
			window.SelectStaffMember(card);
		Assert.True(window.AreAllSlotsSelected());

		window.StartTask();
		RunUntil(() => node.IsRunning);
		// Starting spends the node's energy requirement and marks every roster staff busy on a
		// task.
		Assert.Equal(energy - node.Requirements.EnergyRequirement, Profile.CurrentEnergy);
		Assert.All(Profile.StaffRoster.Values, s => Assert.Equal(EStaffBusyLevel.Task, s.BusyLevel));
		Assert.True(FirstScene.Get<GameObject>(window, "_waitingArea").activeSelf);

		// The rush price is taken from the task's seconds left before rushing.
		int rush = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(node.GetTimedTask().TimeLeft.TotalSeconds);
		window.Rush();
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_confirmButton");
		Assert.Equal(gold - rush, Profile.HardC);
		Assert.True(FirstScene.Get<GameObject>(window, "_claimArea").activeSelf);

		window.Claim();
		// Claiming completes the node, leaves every staff resting and adds a tally scene.
		Assert.True(Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(node.GetFullID()));
		Assert.All(Profile.StaffRoster.Values, s => Assert.Equal(EStaffStatus.Resting, s.State));
		Assert.IsType<TallyManagerModel>(Added());
	}

	[Fact]
	public void J30_ATimegateForThreeStaffMakesAllThreeBusy()
	{
		Boot();
		UiKit();
		Profile.AddStaffToRoster("STAFF_101");
		Profile.AddStaffToRoster("STAFF_102");
		CNAssignment node;
		// The node asks for three staff, and the window's three slots take all three roster
		// members.
		TimedProcessWindowHandler window = TimedProcess(out node, 3);
		foreach (TrayMinimalStaffController card in TrayCards())
			window.SelectStaffMember(card);
		window.StartTask();
		RunUntil(() => node.IsRunning);
		Assert.Equal(3, node.GetTimedTask().AssignedStaffs.Count);
		Assert.All(Profile.StaffRoster.Values, s => Assert.Equal(EStaffBusyLevel.Task, s.BusyLevel));
	}

	[Fact]
	public void J29_ACardTappedOrDroppedInTheTrayReachesTheSlotOfTheWindowThatOpenedIt()
	{
		Boot();
		UiKit();
		Profile.AddStaffToRoster("STAFF_101");
		Profile.AddStaffToRoster("STAFF_102", 3);
		// STAFF_102, with three copies, starts training, so its tray card belongs to a staff that
		// cannot be assigned.
		Profile.StaffLevelUp("STAFF_102");
		CNAssignment node;
		TimedProcessWindowHandler window = TimedProcess(out node);
		StaffTrayWindowHandler tray = StaffTrayWindowHandler.Instance;
		StaffSlotHandler[] slots = FirstScene.Get<StaffSlotHandler[]>(window, "_uIStaffSlots");
		// The tray lists its cards in this order, read from its private list on each call.
		TrayMinimalStaffController detective = TrayCards()[0], patrol = TrayCards()[1], training = TrayCards()[2];
		// Clicking the node opened the tray along with the window.
		Assert.True(tray.IsOpen);

		// A tap puts the card in the first empty slot and marks it selected; a second tap empties
		// the slot, and a third puts it back.
		Tap(detective);
		Assert.Same(detective, slots[0].CurrentCard);
		Assert.True(detective.Selected);
		Tap(detective);
		Assert.True(slots[0].IsEmpty);
		Tap(detective);

		// A card in training is refused: its slot stays empty and the tray's status popup names
		// the leveling state.
		Tap(training);
		Assert.True(slots[1].IsEmpty);
		Assert.Contains("Leveling", FirstScene.Get<Text>(FirstScene.Get<StaffStatusPopUpController>(tray, "_statusPopUp"), "_mainText").text);

		// Tab index 2 is PatrolCop in the order Tray builds, so the detective card hides and the
		// patrol card stays shown.
		FirstScene.Get<TrayTabController[]>(tray, "_tabs")[2].OnPointerClick(null);
		Assert.False(detective.gameObject.activeSelf);
		Assert.True(patrol.gameObject.activeSelf);
		// A small horizontal delta and the patrol card as the dragged object make up the drag
		// event.
		var drag = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(5, 0), pointerDrag = patrol.gameObject };
		Transform list = patrol.transform.parent;
		int place = patrol.transform.GetSiblingIndex();
		// Beginning the drag moves the card out of its list, so the list and sibling index are
		// saved to check its return.
		patrol.GetComponent<TrayCardDrag>().OnBeginDrag(drag);
		Assert.NotSame(list, patrol.transform.parent);
		slots[1].OnDrop(drag);
		// After the drop and the end of the drag the card returns to its old place, the slot holds
		// it, every slot is filled and the tray closes.
		patrol.GetComponent<TrayCardDrag>().OnEndDrag(drag);
		EngineLoop.Frame();
		Assert.Same(list, patrol.transform.parent);
		Assert.Equal(place, patrol.transform.GetSiblingIndex());
		Assert.Same(patrol, slots[1].CurrentCard);
		Assert.True(window.AreAllSlotsSelected());
		Assert.False(tray.IsOpen);

		// A card of another type dropped on a slot that asks for a detective leaves its card shown.
		node.Requirements.SlotsRequirements[0].TypeRequirement = detective.Staff.Type;
		// The dragged object is the training card, which does not match the detective type the
		// first slot now asks for.
		slots[0].OnDrop(new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = training.gameObject });
		EngineLoop.Frame();
		Assert.Same(detective, slots[0].CurrentCard);
		// The first slot keeps its selected-card clone in place after the refused drop.
		Assert.True(FirstScene.Get<GameObject>(slots[0], "_staffSelectedClone") != null);
	}

	static void Tap(TrayMinimalStaffController card)
	{
		// A pointer down followed at once by an up with no drag between them is a tap for the
		// card's drag handler.
		var pointer = new UnityEngine.EventSystems.PointerEventData(null);
		card.GetComponent<TrayCardDrag>().OnPointerDown(pointer);
		card.GetComponent<TrayCardDrag>().OnPointerUp(pointer);
	}

	[Fact]
	public void J30_WithoutTheEnergyNothingStartsAndWithoutTheGoldNoRush()
	{
		Boot();
		UiKit();
		Profile.AddStaffToRoster("STAFF_101");
		CNAssignment node;
		TimedProcessWindowHandler window = TimedProcess(out node);
		foreach (TrayMinimalStaffController card in TrayCards())
			window.SelectStaffMember(card);
		// Adds one minus the current energy, leaving exactly 1: with 20 energy the change is -19.
		Profile.ModifyEnergy(1 - Profile.CurrentEnergy, true);
		window.StartTask();
		EngineLoop.Frames(60);
		// With too little energy nothing starts: the energy stays 1, STAFF_100 stays inactive, and
		// a hard-currency popup is offered and closed unused.
		Assert.False(node.IsRunning);
		Assert.Equal(1, Profile.CurrentEnergy);
		Assert.Equal(EStaffStatus.Inactive, Profile.StaffRoster["STAFF_100"].State);
		Assert.IsType<HardCurrencyConfirmationPopupModel>(Added());
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_closeButton");

		// Ten more energy is enough for the start to go through.
		Profile.ModifyEnergy(10, true);
		window.StartTask();
		RunUntil(() => node.IsRunning);
		// Taking away all gold makes the confirmed rush fail.
		Profile.ModifyCurrency(ECurrencyTypes.eHardCurrency, -Profile.HardC);
		window.Rush();
		Press(Window<HardCurrencyConfirmationPopupWindowHandler>(), "_confirmButton");
		// The failure adds a plain popup on top of the timed-process scene, which sits one place
		// below, while the task keeps running in the waiting area.
		Assert.IsType<PopUpWindowSceneModel>(Added());
		Assert.IsType<TimedProcessModel>(Added(1));
		Assert.True(node.GetTimedTask().IsRunning());
		Assert.True(FirstScene.Get<GameObject>(window, "_waitingArea").activeSelf);
	}

	[Fact]
	public void J31_ACompletedMissionIsClaimedForItsPrizesAndReplaced()
	{
		Boot();
		UiKit();
		Map();
		PoliceStationData station = Singleton<PoliceStationManager>.Instance.GetStationData("D0");
		// The district's station starts with three missions.
		Assert.Equal(3, station.CurrentMissions.Count);
		PoliceStationData.MissionDataCopy first = station.CurrentMissions[0];
		// Progress equal to the first mission's target completes it, so its claim button becomes
		// active.
		Singleton<PoliceStationManager>.Instance.AddMissionProgressToCurrentDistrict(first.Type, first.TargetAmount, first.TaskType);
		float cash = Profile.SoftC;

		MissionsWindowHandler window = Screen<MissionsWindowHandler>(w =>
		{
			// The container is the window's root, the first child Build gives every screen.
			Transform container = w.transform.GetChild(0);
			FirstScene.Set(w, "_missionsContainer", container.gameObject.AddComponent<RectTransform>());
			for (int i = 0; i < 3; i++)
			{
				GameObject entry = new GameObject("Mission", typeof(RectTransform), typeof(Animator));
				entry.transform.SetParent(container);
				MissionEntry mission = entry.AddComponent<MissionEntry>();
				// Each entry is wired one level deep before its prizes are set.
				Wire(mission, entry.transform, 1);
				// The prize type is nested and not public, so the array is made by reflection.
				// Wire never fills it because its element type is not a Component. Each of its
				// three prizes gets every public field set to a component of that field's type on
				// a new object.
				Type prize = typeof(MissionEntry).GetNestedType("MissionPrize", BindingFlags.NonPublic);
				Array prizes = Array.CreateInstance(prize, 3);
				for (int p = 0; p < prizes.Length; p++)
				{
					prizes.SetValue(Activator.CreateInstance(prize, true), p);
					foreach (FieldInfo f in prize.GetFields())
						f.SetValue(prizes.GetValue(p), new GameObject(f.Name, typeof(RectTransform), f.FieldType).GetComponent(f.FieldType));
				}
				FirstScene.Set(mission, "_prizes", prizes);
			}
		});
		window.ShowWindow();
		EngineLoop.Frames(5);
		// Inactive entries are included, so the order matches the three entries built above.
		MissionEntry[] entries = window.GetComponentsInChildren<MissionEntry>(true);
		Button claim = FirstScene.Get<Button>(entries[0], "_claimButton");
		Assert.True(claim.interactable);
		Assert.False(FirstScene.Get<Button>(entries[1], "_claimButton").interactable);
		claim.onClick.Invoke();
		// The second click on the same claim button must not pay the prize again.
		claim.onClick.Invoke();
		EngineLoop.Frames(30);

		// Cash grows by the first prize's amount once, the claimed mission is replaced, and the
		// count stays at three.
		Assert.Equal(cash + first.Prizes[0].Amount, Profile.SoftC);
		Assert.NotSame(first, station.CurrentMissions[0]);
		Assert.Equal(3, station.CurrentMissions.Count);
		// The first entry now shows the replacement mission's data object.
		Assert.Same(station.CurrentMissions[0], FirstScene.Get<PoliceStationData.MissionDataCopy>(entries[0], "_missionData"));
	}

	[Fact]
	public void J31_MissionsComeInTutorialOrderThenAtRandomWithoutRepeats()
	{
		Boot();
		UiKit();
		Map();
		PoliceStationManager manager = Singleton<PoliceStationManager>.Instance;
		PoliceStationData station = manager.GetStationData("D0");
		// The first three missions come in this fixed tutorial order.
		Assert.Equal(new[] { "eHidden", "eOpenGacha", "eAssignments" }, station.CurrentMissions.Select(m => m.TypeID));
		for (int i = 0; i < 20; i++)
		{
			// Each round claims the mission in place i % 3, so round 4 takes the second one.
			PoliceStationData.MissionDataCopy mission = station.CurrentMissions[i % 3];
			manager.AddMissionProgressToCurrentDistrict(mission.Type, mission.TargetAmount + 5, mission.TaskType);
			// Progress five past the target is capped, leaving CurrentAmount equal to
			// TargetAmount.
			Assert.Equal(mission.TargetAmount, mission.CurrentAmount);
			manager.ClaimMissionInCurrentDistrict(mission);
			// After every claim the three missions still have distinct type IDs.
			Assert.Equal(3, station.CurrentMissions.Select(m => m.TypeID).Distinct().Count());
		}
	}

	[Fact]
	public void J31_AtTheMissionsStepTheWindowLoadingLeavesTheStepAndItsCloseTakesIt()
	{
		Boot();
		UiKit();
		FTUEManager.Instance.FtueStep = Constants.FTUE_MissionsWindow;
		// Building the window at the missions step leaves the step unchanged.
		MissionsWindowHandler window = Screen<MissionsWindowHandler>(w => FirstScene.Set(w, "_missionsContainer", w.transform.GetChild(0).gameObject.AddComponent<RectTransform>()));
		Assert.Equal(Constants.FTUE_MissionsWindow, FTUEManager.Instance.FtueStep);
		// Hiding the window advances the step by one.
		window.HideWindow();
		Assert.Equal(Constants.FTUE_MissionsWindow + 1, FTUEManager.Instance.FtueStep);
	}

	[Fact]
	public void J32_TheStarterPackIsOfferedOnceWithACountdownAndItsUnpaidPurchaseGrantsNothing()
	{
		Boot();
		TimeOfferManager offers = Singleton<TimeOfferManager>.Instance;
		// The button object is set in setup, before the activator wakes; the activator then hides
		// it while no offer runs.
		var activator = Screen<StarterPackButtonActivator>(a => a.button = new GameObject("StarterPackButton"));
		Assert.False(activator.button.activeSelf);
		// No offer is allowed at the end of the tutorial; one is allowed after the second partner.
		Assert.False(offers.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents.EndTutorial));
		Assert.True(offers.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents.AfterSecondPartner));

		// Showing the offer adds its scene, uses up that event and shows the button.
		offers.ShowStarterPack(TimeOfferManager.StaterPackShowEvents.AfterSecondPartner);
		Assert.IsType<StarterPackSceneModel>(Added());
		Assert.False(offers.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents.AfterSecondPartner));
		Assert.True(activator.button.activeSelf);
		var countdown = Screen<StarterPackTimeUpdater>();
		// The countdown text is expected to read "23h 59m" just after the offer starts.
		Assert.Equal("23h 59m", countdown.timeText.text);

		Screen<LoadStarterPackSceneOnClick>(b =>
		{
			FirstScene.Set(b, "_sceneToLoad", SceneIndexEnum.StarterPack);
			FirstScene.Set(b, "_loadMode", UnityEngine.SceneManagement.LoadSceneMode.Additive);
		}).LoadScene();
		var screen = Screen<StarterPackSceneController>();
		Play(screen);
		// The frames run until the controller fills the price text.
		RunUntil(() => screen.priceText.text != string.Empty);
		Assert.Equal("2000", screen.CashAmount.text);
		// The purchase does not complete here; an error popup appears and the pack, its gacha and
		// the offer's bought flag stay ungranted, with the button still shown.
		screen.buyPack();
		RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf);
		Assert.False(offers.StarterPackBought);
		Assert.False(Profile.Wallet.GachasAvailable.ContainsKey(GameSparksManager.s_starterGacha) && Profile.Wallet.GachasAvailable[GameSparksManager.s_starterGacha] > 0);
		Assert.True(activator.button.activeSelf);
	}

	[Fact]
	public void J32_TheOfferGoesOnAfterARestartAndEndsWhenItsTimeRunsOut()
	{
		Boot();
		Singleton<TimeOfferManager>.Instance.ShowStarterPack(TimeOfferManager.StaterPackShowEvents.PoliStationLevel3);
		EngineLoop.Frames(5);
		// A few frames pass between showing the offer and restarting.
		Restart();
		TimeOfferManager offers = Singleton<TimeOfferManager>.Instance;
		var activator = Screen<StarterPackButtonActivator>(a => a.button = new GameObject("StarterPackButton"));
		Assert.True(activator.button.activeSelf);
		// After the restart the offer is still running and cannot be shown again for the same
		// event.
		Assert.False(offers.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents.PoliStationLevel3));

		// Ending the timer's time lets the offer manager drop its task, hide the button and remove
		// the "StarterPackTimer" task.
		offers.GetStarterPackTask().FinishTime = TimeManagement.TimeManager.Instance.GetCurrentTime();
		RunUntil(() => offers.GetStarterPackTask() == null);
		Assert.False(activator.button.activeSelf);
		Assert.Null(TimeManagement.TimeManager.Instance.GetTaskWithId("StarterPackTimer"));
	}

	[Fact]
	public void J33_PopupsShowTheirTextsAndRunTheCallbackOfTheButtonPressed()
	{
		Boot();
		UiKit();
		GrantPacks(1);
		// Granting a pack and checking pending packs with false shows the pending-pack message and
		// a close label.
		Profile.CheckPendingGachas(false);
		var generic = Window<GenericConfirmationPopupWindowHandler>();
		PopupHandler popup = FirstScene.Get<PopupHandler>(generic, "_popup");
		Assert.Equal("Common.GachaPopupPendingMessage", FirstScene.Get<Text>(popup, "_messageText").text);
		Assert.Equal("Common.Close", FirstScene.Get<Text>(popup, "_closeButtonText").text);
		Press(generic, "_closeButton");
		// With false, closing the popup does not open the gacha screen.
		Assert.IsNotType<GachaWindowSceneModel>(Added());
		Profile.CheckPendingGachas(true);
		generic = Window<GenericConfirmationPopupWindowHandler>();
		// With true the confirm button is hidden and closing opens the gacha screen instead.
		Assert.False(FirstScene.Get<Button>(FirstScene.Get<PopupHandler>(generic, "_popup"), "_confirmButton").gameObject.activeSelf);
		Press(generic, "_closeButton");
		Assert.IsType<GachaWindowSceneModel>(Added());

		// Spending 5 energy makes the refill offer, which costs 10 gold, available.
		Profile.ModifyEnergy(-5, true);
		int gold = Profile.HardC;
		Profile.BuyRefillPopup();
		var gems = Window<HardCurrencyConfirmationPopupWindowHandler>();
		Assert.Equal("10", FirstScene.Get<Text>(FirstScene.Get<PopupHandler>(gems, "_popup"), "_hardCurrency").text);
		Press(gems, "_confirmButton");
		// Confirming the refill fills energy to the maximum and charges 10 gold.
		Assert.Equal(Profile.MaxEnergy, Profile.CurrentEnergy);
		Assert.Equal(gold - 10, Profile.HardC);

		Profile.AddStaffToRoster("STAFF_100", 2);
		Detail("STAFF_100").UpgradeStaff();
		var levelUp = Window<LevelUpConfirmPopUpWindowHandler>();
		PopupHandler levelUpPopup = FirstScene.Get<PopupHandler>(levelUp, "_popup");
		// The level-up popup shows cost 100 and a "2m 00s" timer; closing it cancels the training
		// and hides the popup.
		Assert.Equal("100", FirstScene.Get<Text>(levelUpPopup, "_lvlUpCostText").text);
		Assert.Equal("2m 00s", FirstScene.Get<Text>(levelUpPopup, "_timerText").text);
		Press(levelUp, "_closeButton");
		Assert.Equal(EStaffStatus.Inactive, Profile.StaffRoster["STAFF_100"].State);
		Assert.False(levelUpPopup.gameObject.activeSelf);
	}

	/// <summary>The district map: its districts handler with one district and its police station.</summary>
	static DistrictsHandler Map()
	{
		// The sector protection manager is built before the map.
		Screen<SectorProtectionSystem.SectorProtectionManager>();
		DistrictsHandler map = Screen<DistrictsHandler>(h =>
		{
			// One district named D0, with its mesh controller and presenter, holds the police
			// station.
			GameObject district = new GameObject("D0", typeof(RectTransform), typeof(DistrictMeshController));
			district.transform.SetParent(h.transform);
			Wire(district.AddComponent<DistrictPresenter>(), district.transform, 0);
			GameObject station = new GameObject("Station", typeof(RectTransform));
			station.transform.SetParent(district.transform);
			Wire(station.AddComponent<PoliceStationHandler>(), station.transform, 0);
			// Wire filled each of these three station references with a bare rect; a Text label is
			// placed under each.
			foreach (string button in new[] { "_timer", "_upgradeButton", "_missionsCompletedNotif" })
				new GameObject("Label", typeof(Text)).transform.SetParent(FirstScene.Get<RectTransform>(station.GetComponent<PoliceStationHandler>(), button));
		});
		// Ten frames pass before the map is returned.
		EngineLoop.Frames(10);
		return map;
	}

	/// <summary>A timegate node of a case board, clicked: its timed-process window, with the staff tray.</summary>
	static TimedProcessWindowHandler TimedProcess(out CNAssignment node, int staff = 2)
	{
		// A node board with case code "CC001_" and a branches drawer must exist before the node is
		// built.
		Screen<CaseBoardNodesHandler>(h => h.caseCode = "CC001_", typeof(CaseBoardBranchesDrawer));
		GameObject timer = new GameObject("Timer", typeof(Text));
		// Node A1 asks for the given number of staff and takes five minutes. Its timer object is
		// set in setup, so Wire does not replace it.
		node = Screen<CNAssignment>(n =>
		{
			n.nodeID = "A1";
			n.AssignmentPrefab = Prefab<AssignmentTimegateHelper>().gameObject;
			n.Requirements.StaffAmountRequirement = staff;
			FirstScene.Set(n, "_timerObject", timer);
			FirstScene.Get<TimeManagement.TimedTask>(n, "_assignmentTime").Minutes = 5;
		});
		// The tray exists before the click, because clicking the node opens the tray along with
		// the window.
		Tray();
		EngineLoop.Frame();
		// The click asks for the timed-process scene, whose model Window below plays.
		node.OnClick();
		return Window<TimedProcessWindowHandler>(w =>
		{
			Transform root = w.transform.GetChild(0);
			// The root gets a Canvas, and the window always has three slots and two staff-image
			// rows, whatever staff count the node asks for.
			root.gameObject.AddComponent<Canvas>();
			FirstScene.Set(w, "_uIStaffSlots", new[] { Slot(root), Slot(root), Slot(root) });
			FirstScene.Set(w, "_assignedStaffSlots", new[] { StaffImages(root), StaffImages(root) });
		});
	}

	static StaffSlotHandler Slot(Transform under)
	{
		GameObject slot = new GameObject("Slot", typeof(RectTransform));
		slot.transform.SetParent(under);
		// The slot gets a Remove button child before its handler is added and wired at depth 0.
		new GameObject("Remove", typeof(Button)).transform.SetParent(slot.transform);
		StaffSlotHandler handler = slot.AddComponent<StaffSlotHandler>();
		Wire(handler, slot.transform, 0);
		return handler;
	}

	/// <summary>A row of three places for a staff picture, as the waiting and claim areas hold.</summary>
	static Transform StaffImages(Transform under)
	{
		// Each row has three places, each holding a StaffImage child with an Image.
		Transform row = new GameObject("Assigned", typeof(RectTransform)).transform;
		row.SetParent(under);
		for (int i = 0; i < 3; i++)
		{
			Transform place = new GameObject("Place", typeof(RectTransform)).transform;
			place.SetParent(row);
			new GameObject("StaffImage", typeof(Image)).transform.SetParent(place);
		}
		return row;
	}

	/// <summary>The staff tray with a tab per staff type and one for all.</summary>
	static StaffTrayWindowHandler Tray()
	{
		return Screen<StaffTrayWindowHandler>(t =>
		{
			Transform root = t.transform.GetChild(0);
			// The scroll view's content object becomes the tray's cards container.
			GameObject scroll = new GameObject("Scroll", typeof(RectTransform), typeof(Canvas), typeof(ScrollRect));
			scroll.transform.SetParent(root);
			GameObject content = new GameObject("Content", typeof(RectTransform));
			content.transform.SetParent(scroll.transform);
			FirstScene.Set(t, "_cardsContainer", content.transform);
			// The tabs come in this order, so index 2 is the PatrolCop tab. Each tab has a
			// StaffTypeIcon image and points back to this tray.
			FirstScene.Set(t, "_tabs", new[] { EStaffType.None, EStaffType.HomicideDetective, EStaffType.PatrolCop }.Select(type =>
			{
				GameObject tab = new GameObject("Tab" + type, typeof(RectTransform), typeof(Animator));
				tab.transform.SetParent(root);
				new GameObject("StaffTypeIcon", typeof(Image)).transform.SetParent(tab.transform);
				TrayTabController controller = tab.AddComponent<TrayTabController>();
				controller.StaffType = type;
				FirstScene.Set(controller, "_trayController", t);
				return controller;
			}).ToArray());
		});
	}

	static TrayMinimalStaffController[] TrayCards()
	{
		// Copies the tray's private card list in its current order.
		return FirstScene.Get<System.Collections.Generic.List<TrayMinimalStaffController>>(StaffTrayWindowHandler.Instance, "_cards").ToArray();
	}

	/// <summary>The staff detail screen showing a card of the roster.</summary>
	static StaffDetailWindow Detail(string staffID)
	{
		StaffDetailWindow detail = Screen<StaffDetailWindow>();
		detail.ShowWindow(Profile.GetStaff(staffID));
		return detail;
	}

	/// <summary>Presses a button of the popup a window handler shows.</summary>
	static void Press(Component handler, string button)
	{
		FirstScene.Get<Button>(FirstScene.Get<PopupHandler>(handler, "_popup"), button).onClick.Invoke();
	}

	/// <summary>The model of the scene last asked for, or of the one that many places below it.</summary>
	static SceneModel Added(int below = 0)
	{
		// The most recent additive scene is last in the manager's private list; below counts back
		// from it. With three scenes, below = 1 reads index 1. Each entry's public Model field is
		// read by reflection.
		IList scenes = FirstScene.Get<IList>(SceneTransitionManager.Instance, "_additiveScenes");
		object open = scenes[scenes.Count - 1 - below];
		return (SceneModel)open.GetType().GetField("Model").GetValue(open);
	}

	[Fact]
	public void J27_TheGetStaffScreenCanBeClosedWhilePacksWaitToBeOpened()
	{
		Boot();
		UiKit();
		GrantPacks(1);
		// The get-staff screen for STAFF_104 opens and shows its one card while a granted pack is
		// still unopened.
		Profile.AddStaffToRoster("STAFF_104", 1, true);
		Assert.Equal(1, GetStaffCardsShown());
	}

	/// <summary>Opens the get-staff screen last asked for, opens its box and counts the cards it shows.</summary>
	static int GetStaffCardsShown()
	{
		// The screen must follow the call that asked for it, since Play reads the last added
		// model.
		var window = Screen<GetStaffWindowHandler>(w => FirstScene.Set(w, "_gachaPrefab", Prefab<GachaScreenItem>(i => i.GachaID = "CommonPack")));
		Play(Screen<GetStaffScreenSceneController>(c => c.windowHandlerObject = window.gameObject));
		window.OpenCurrentGacha();
		RunUntil(() => FirstScene.Get<Button>(window, "_closeButton").gameObject.activeSelf);
		window.HideWindow();
		// The window is hidden and its scene closed before counting, so the count shows what stays
		// active after closing.
		SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
		// Cast<Transform> walks the container's direct children, and only the active ones are
		// counted.
		return FirstScene.Get<RectTransform>(window, "_gachaCardsContainer").Cast<Transform>().Count(t => t.gameObject.activeSelf);
	}

	static bool Row(Component screen, string text)
	{
		// Wire puts each field's object under its own row parent, so the row's active state is
		// what shows or hides that line.
		return FirstScene.Get<Text>(screen, text).transform.parent.gameObject.activeSelf;
	}

	/// <summary>Packs earned as the game grants them: one per TargetGachaPoints minigames.</summary>
	static void GrantPacks(int packs)
	{
		// Calls AddGachaPoints(100) TargetGachaPoints times for each pack: with two packs and a
		// target of 3 that is six calls. The wait then expects the available count to equal the
		// number granted.
		for (int i = 0; i < packs * Profile.Wallet.TargetGachaPoints; i++)
			Profile.AddGachaPoints(100);
		RunUntil(() => Profile.Wallet.GachasAvailableAmount() == packs);
	}

	/// <summary>The gacha screen, opened from the HQ button.</summary>
	static GachaWindowHandler GachaWindow()
	{
		// Opening from the HQ button asks for the gacha scene before the window is built and
		// played.
		Screen<NavigationGachaButtonController>(null, typeof(Button), typeof(Animator)).OpenGachaScreen();
		var window = Screen<GachaWindowHandler>(w => FirstScene.Set(w, "_gachaPrefabs", new System.Collections.Generic.List<GachaScreenItem> { Prefab<GachaScreenItem>(i => i.GachaID = "CommonPack") }));
		Play(Screen<GachaScreenSceneController>(c => c.windowHandlerObject = window.gameObject));
		return window;
	}

	/// <summary>A popup window scene: its handler, shown by the window scene controller with the model last added.</summary>
	static T Window<T>(Action<T> setup = null) where T : Component
	{
		// The handler is built first, then a window scene controller pointing at it is played with
		// the last added model.
		T handler = Screen(setup);
		Play(Screen<WindowSceneController>(c => c.windowHandlerObject = handler.gameObject));
		return handler;
	}

	#region Scene building
	/// <summary>
	/// Static, so it lasts across every test in the class; the figurine loop in the collection test
	/// walks every prefab kept under it.
	/// </summary>
	static GameObject s_prefabs;

	/// <summary>The card builder and the pack reward prefabs a scene gives the game.</summary>
	static void UiKit()
	{
		// Gives the status bar six empty rank-tier sprite entries and a Canvas.
		Screen<StatusBarManager>(b => FirstScene.Set(b, "_rankTierIcons", new Sprite[6]), typeof(Canvas));
		Screen<ParticleVFX.VFXManager>(v =>
		{
			new GameObject("VFXCamera", typeof(Camera)).transform.SetParent(v.transform);
			// The VFX manager gets a camera child and one pooled GlobalEnergyTarget effect with a
			// pool size of 1.
			FirstScene.Get<IList>(v, "_possibleVFXs").Add(new ParticleVFX.VFXManager.VFXAsset { VfxPrefab = Prefab<ParticleVFX.VFX>(null, typeof(ParticleSystem)), InitialPoolSize = 1, Type = ParticleVFX.VFX.VFXId.GlobalEnergyTarget });
		});
		Screen<GachaFactory>(f =>
		{
			// All three pack reward prefabs are MultiplierUIPresenter prefabs.
			f.SoftCurrencyPrefab = Prefab<MultiplierUIPresenter>().gameObject;
			f.HardCurrencyPrefab = Prefab<MultiplierUIPresenter>().gameObject;
			f.PlaceholderPrefab = Prefab<MultiplierUIPresenter>().gameObject;
		});
		Screen<StaffCardBuilder>(b =>
		{
			b.GachaCardPrefab = Prefab<GachaStaffCardController>(null, typeof(MultiplierUIPresenter)).gameObject;
			FirstScene.Set(b, "_cardMediumPrefab", Prefab<MediumStaffController>().gameObject);
			FirstScene.Set(b, "_collectionCardPrefab", Prefab<CollectionStaffCardController>().gameObject);
			FirstScene.Set(b, "_trayCardMinimalPrefab", Prefab<TrayMinimalStaffController>(null, typeof(TrayCardDrag)).gameObject);
			// Four rarity colors, all white.
			FirstScene.Set(b, "_rarityColors", new[] { Color.white, Color.white, Color.white, Color.white });
			IList icons = FirstScene.Get<IList>(b, "_icons");
			// The icon entries' type is read from the list's generic argument, and one entry is
			// added for each EStaffType value with its type field set.
			Type hash = icons.GetType().GetGenericArguments()[0];
			foreach (EStaffType type in Enum.GetValues(typeof(EStaffType)))
			{
				object entry = Activator.CreateInstance(hash, true);
				hash.GetField("type").SetValue(entry, type);
				icons.Add(entry);
			}
			// Called by hand after the lists are filled, as Unity calls it after loading
			// serialized data.
			b.OnAfterDeserialize();
		});
	}

	/// <summary>
	/// T on an inactive object whose first child is the window root; setup, then every serialized
	/// UI reference still empty gets an object of its own under the root (tutorial triggers stay off),
	/// then the object wakes, as a loaded scene does.
	/// </summary>
	static T Screen<T>(Action<T> setup = null, params Type[] with) where T : Component
	{
		return Build(null, setup, with);
	}

	static T Build<T>(Transform parent, Action<T> setup, Type[] with) where T : Component
	{
		// The object starts inactive, so its components do not wake until setup and wiring are
		// done.
		GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent);
		GameObject root = new GameObject("Root", typeof(RectTransform));
		root.transform.SetParent(go.transform);
		// Extra component types go on before T, and every component on the object is then wired
		// two levels deep.
		foreach (Type type in with)
			go.AddComponent(type);
		T component = go.AddComponent<T>();
		// Setup runs before Wire, and Wire skips references already set, so whatever setup assigns
		// is kept.
		setup?.Invoke(component);
		foreach (Component c in go.GetComponents<Component>())
			Wire(c, root.transform, 2);
		go.SetActive(true);
		return component;
	}

	/// <summary>A prefab: wired like a screen, kept under an inactive holder so only its clones run.</summary>
	static T Prefab<T>(Action<T> setup = null, params Type[] with) where T : Component
	{
		// The holder is made once and left inactive, so prefabs under it never wake.
		if (s_prefabs == null)
		{
			s_prefabs = new GameObject("Prefabs");
			s_prefabs.SetActive(false);
		}
		return Build(s_prefabs.transform, setup, with);
	}

	static void Wire(Component component, Transform under, int depth)
	{
		// Walks the component's own type and its bases, stopping at the first type from the
		// engine's assembly, and takes the fields each declares.
		for (Type t = component.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				// A field counts as serialized as Unity treats it: public or marked
				// SerializeField, and marked neither NonSerialized nor HideInInspector.
				bool serialized = !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(HideInInspector)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
				// Only GameObject and concrete Component types, or arrays of them, are filled.
				if (!serialized || type.IsAbstract || type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
					continue;
				object value = f.GetValue(component);
				// Arrays already holding entries are kept. Single references are tested with
				// UnityEngine.Object's equality, so a destroyed object counts as empty.
				if (f.FieldType.IsArray ? value != null && ((Array)value).Length > 0 : value as UnityEngine.Object != null)
					continue;
				// Arrays get three entries and single fields one.
				Array items = Array.CreateInstance(type, f.FieldType.IsArray ? 3 : 1);
				for (int i = 0; i < items.Length; i++)
				{
					// Each object sits alone under a row named after its field, the parent that
					// Row checks.
					GameObject row = new GameObject(f.Name + "Row", typeof(RectTransform));
					row.transform.SetParent(under);
					GameObject obj = new GameObject(f.Name, typeof(RectTransform));
					obj.transform.SetParent(row.transform);
					// FTUETrigger objects are created inactive, so tutorial triggers stay off
					// unless a test turns them on.
					obj.SetActive(type != typeof(FTUETrigger));
					// A GameObject field takes the new object itself, a Transform field takes a
					// RectTransform, and any other type is added as a component.
					Component c = type == typeof(GameObject) ? null : typeof(Transform).IsAssignableFrom(type) ? obj.AddComponent<RectTransform>() : obj.AddComponent(type);
					// Build passes depth 2, so references are filled up to two levels below the
					// screen's own components.
					if (c != null && depth > 0)
						Wire(c, obj.transform, depth - 1);
					items.SetValue(c == null ? (object)obj : c, i);
				}
				f.SetValue(component, f.FieldType.IsArray ? items : items.GetValue(0));
			}
	}

	/// <summary>Runs a scene's controller on the model last added, as the scene manager does once the scene loaded.</summary>
	static SceneModel Play(SceneController controller, SceneModel model = null)
	{
		// Without a model the last added one is used, so a scene must have been asked for just
		// before.
		model = model ?? Added();
		SceneTransitionManager.Instance.StartCoroutine(Sequence(controller, model));
		// Three frames give the sequence time to run through both steps.
		EngineLoop.Frames(3);
		return model;
	}

	static IEnumerator Sequence(SceneController controller, SceneModel model)
	{
		// InitSequence must finish before OnPostLoading starts.
		yield return controller.InitSequence(model);
		yield return controller.OnPostLoading();
	}
	#endregion
}
