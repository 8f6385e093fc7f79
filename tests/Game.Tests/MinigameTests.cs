/*
 * Runs minigame scenes end to end under xUnit. Each test boots the game and has StartMinigame load
 * the minigame scene. When that scene loads, its objects are built in code, with one MinigameBlock
 * per builder delegate. Builders such as BuildHiddenObject, BuildScan or BuildReveal set the
 * fields a test depends on, then call Wire, which fills each remaining empty serialized reference
 * with a new child. Tests drive input through Input.SimulatePointer, direct handler calls and
 * EngineLoop frames, then check the HUD's score, time and hints and the task tally. _model,
 * _controller, _mg, _hud and _tally are set while loading and shared by tests and helpers; _replay
 * must be set before StartMinigame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so _replay and the scene fields start empty in every
/// test.
/// </summary>
public class MinigameTests : GameTest
{
	/// <summary>
	/// The scene loaded by every test; its name also keys the OnSceneLoad hook that builds its
	/// objects.
	/// </summary>
	const SceneIndexEnum MinigameScene = SceneIndexEnum.NB_Scan_Gun;
	MinigameSceneModel _model;
	MinigameSceneController _controller;
	MGController _mg;
	HUDManager _hud;
	TaskTallyHandler _tally;
	/// <summary>
	/// Read by StartMinigame when it builds the model, so replay tests set it before calling it.
	/// </summary>
	bool _replay;

	[Fact]
	public void J51_TwoBlocksPlayOnTimeWithAPauseAndEndInTheTally()
	{
		// Two blocks whose builders add nothing, so only block switching, the timer, pausing and
		// the tally are exercised.
		StartMinigame(block => { }, block => { });
		MinigameBlock[] blocks = _mg.GetComponentsInChildren<MinigameBlock>(true);
		Assert.True(blocks[0].gameObject.activeSelf && !blocks[1].gameObject.activeSelf && _hud.gameObject.activeSelf);
		// The tally waits hidden over the minigame, which keeps its lights on.
		Assert.True(_controller.SceneLights.activeSelf);

		// 100 frames are expected to bring the HUD timer to 3, the same value it must still show
		// after 60 paused frames below.
		EngineLoop.Frames(100);
		Assert.Equal(3, _hud.CurrentTime);
		// Back transition, then pause: while paused the timer must not move. Resuming takes both
		// the request on MGController and the HUD's call; only then must the timer run again.
		_controller.OnBackTransition();
		_hud.PauseGame();
		EngineLoop.Frames(60);
		Assert.Equal(3, _hud.CurrentTime);
		_mg.RequestResumeGame();
		_hud.CallResumeGame();
		Assert.False(_mg.isTimerStopped());

		// Two completions in a row are expected to advance a single block: CurrentIndex reads 1
		// once block 1 shows, and block 0 is hidden.
		_mg.MinigameBlockCompleted();
		_mg.MinigameBlockCompleted();
		RunUntil(() => blocks[1].gameObject.activeSelf, 100);
		Assert.Equal(1, _mg.CurrentIndex);
		Assert.False(blocks[0].gameObject.activeSelf);
		// Reputation is sampled before the last block so its rise can be checked once the tally
		// has shown.
		double reputation = Singleton<PlayerProfile>.Instance.Reputation;

		_mg.MinigameBlockCompleted();
		// After the last completion no block is current. The timer must then stay frozen through
		// 60 frames, the HUD hides, and the tally gets the HUD's total score.
		RunUntil(() => _mg.GetCurrentMinigameBlock() == null, 100);
		int time = _hud.CurrentTime;
		EngineLoop.Frames(60);
		Assert.Equal(time, _hud.CurrentTime);
		Assert.True(_mg.isMinigameFinished() && !_hud.gameObject.activeSelf && !blocks[1].gameObject.activeSelf);
		Assert.Equal(_hud.GetTotalScore(), _tally.TotalScore);
		Assert.True(_tally.TotalScore > 0 && Singleton<PlayerProfile>.Instance.Reputation > reputation);
	}

	[Fact]
	public void J51_AFailedBlockEndsTheGameWithoutTheTally()
	{
		StartMinigame(block => { }, block => { });
		// A failure on the first block ends the game at once: the timer reads 0, the index stays
		// 0, and the tally canvas stays hidden.
		_mg.MinigameBlockFailed();
		EngineLoop.Frames(60);
		Assert.True(_mg.isMinigameFinished() && !_hud.gameObject.activeSelf);
		Assert.Equal(0, _hud.CurrentTime);
		Assert.Equal(0, _mg.CurrentIndex);
		Assert.False(FirstScene.Get<Canvas>(Singleton<TallyManager>.Instance, "_canvas").gameObject.activeSelf);
	}

	[Fact]
	public void J52_CombosWrongTapsAndDepletionScoreAndTheScoreStepAddsTheBonuses()
	{
		// One empty block; scoring is driven directly through the HUD's right and wrong actions.
		StartMinigame(block => { });
		// Three right actions in a row climb the combo: 100, 200, 300, so 600.
		Right(3);
		Assert.Equal(100 + 200 + 300, _hud.CurrentScore);
		// A wrong tap resets the combo, so the next right action adds only 100: 600 + 100 = 700.
		_hud.OnWrongAction(Tap);
		Right(1);
		Assert.Equal(700, _hud.CurrentScore);
		// Waiting 6 * 30 frames lets the combo run out as well: the next right action again adds
		// 100, giving 800.
		EngineLoop.Frames(6 * 30);
		Right(1);
		Assert.Equal(800, _hud.CurrentScore);
		// AddBaseHints is expected to set hints to the configured count for eNone. The total then
		// adds the time bonus and 100 per hint to the 800 earned.
		_hud.AddBaseHints();
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Task.FTUEHints[ETaskType.eNone], _hud.CurrentHints);
		int total = _hud.GetTotalScore();
		Assert.Equal(800 + _hud.GetTimeBonusScore() + _hud.CurrentHints * 100, total);

		// The score step is built under the HUD and played by hand. Its label starts at the base
		// 800. After three continue steps of 60 frames each it must read the full total, with the
		// step hidden.
		ScoreStep step = Wire(Child(_hud.gameObject, "ScoreStep").AddComponent<ScoreStep>());
		step.gameObject.AddComponent<Animator>();
		step.StartCoroutine(step.PlayStep());
		Text label = FirstScene.Get<Text>(step, "_scoreLabel");
		Assert.Equal("800", label.text);
		for (int i = 0; i < 3; i++)
		{
			step.ContinueStep();
			EngineLoop.Frames(60);
		}
		Assert.Equal(total.ToString(), label.text);
		Assert.False(step.gameObject.activeSelf);
	}

	[Fact]
	public void J52_AReplayWithoutAStepHalvesEveryActionAndBothBonuses()
	{
		// Set before StartMinigame, which passes it into the model and picks the model's last
		// argument from it.
		_replay = true;
		StartMinigame(block => { });
		// Two right actions score half of 100 and 200: 50 + 100 = 150.
		Right(2);
		Assert.Equal(50 + 100, _hud.CurrentScore);
		_hud.AddBaseHints();
		// Each bonus is halved and rounded with Mathf.RoundToInt separately before the sum, so the
		// expected total matches that rounding.
		Assert.Equal(150 + Mathf.RoundToInt(_hud.GetTimeBonusScore() * 0.5f) + Mathf.RoundToInt(_hud.GetHintsBonusScore() * 0.5f), _hud.GetTotalScore());
	}

	[Fact]
	public void J53_EveryListedObjectIsFoundAStoryClueWaitsForItsWindowAndMissesOnlyBreakTheCombo()
	{
		// Seven objects with a maximum of six: the round is expected to end after six finds,
		// leaving one object unplayed.
		StartMinigame(go => BuildHiddenObject(go, 7, 6));
		MGHiddenObject ho = _mg.GetComponentInChildren<MGHiddenObject>();
		// The HUD's list of objects to find, read live: found objects leave it and it refills
		// while the maximum allows.
		var listed = FirstScene.Get<List<HOClickableSprite>>(ho, "_currentHiddenObjects");
		HOClickableSprite[] all = ho.GetComponentsInChildren<HOClickableSprite>(true);
		// Four listed objects, matching the four HUD slots the builder adds. The first is the
		// story clue, and hints start at 5.
		Assert.Equal(4, listed.Count);
		Assert.True(listed[0].IsRelevantClue);
		Assert.Equal(5, _hud.CurrentHints);

		// A tap on an unlisted object and a press on the background are misses and must score
		// nothing. A hint request then spends one hint, leaving 4.
		HOClickableSprite unlisted = Array.Find(all, o => !listed.Contains(o));
		TapObject(unlisted);
		ho.OnBackgroundPressed(new PointerEventData(null) { pressPosition = Tap });
		Assert.Equal(0, _hud.CurrentScore);
		ho.GetComponentInChildren<HOHintPresenter>().RequestHint();
		Assert.Equal(4, _hud.CurrentHints);
		EngineLoop.Frames(60);

		int found = 0;
		// Each pass finds the first listed object. Tapping it twice checks that a found object
		// does not score again. The story clue stops the timer, and its window is closed before
		// play goes on.
		while (listed.Count > 0)
		{
			HOClickableSprite clue = listed[0];
			TapObject(clue);
			TapObject(clue);
			EngineLoop.Frames(20);
			found++;
			if (clue.IsRelevantClue)
			{
				Assert.True(_mg.isTimerStopped());
				HiddenObjectClueWindowHandler.Instance.HideClueDisplay();
			}
			Assert.False(clue.gameObject.activeSelf);
		}
		RunUntil(() => _mg.isMinigameFinished(), 100);
		// Six finds with the combo climbing each time: 100 * (1 + 2 + 3 + 4 + 5 + 6) = 2100. The
		// earlier misses therefore neither scored nor left a broken combo behind.
		Assert.Equal(6, found);
		Assert.Equal(100 * (1 + 2 + 3 + 4 + 5 + 6), _hud.CurrentScore);
		Assert.Equal(_hud.GetTotalScore(), _tally.TotalScore);
	}

	[Fact]
	public void J53_APinchZoomsTheCameraOnceTheStoryClueWasShownAndTapsWhileItIsDraggedAreIgnored()
	{
		// Six objects. clue holds the second listed object, which is not the story clue.
		StartMinigame(go => BuildHiddenObject(go, 6, 6));
		MGHiddenObject ho = _mg.GetComponentInChildren<MGHiddenObject>();
		var listed = FirstScene.Get<List<HOClickableSprite>>(ho, "_currentHiddenObjects");
		HOClickableSprite clue = listed[1];
		Camera camera = ho._cameraController.GetComponent<Camera>();
		// Fingers 100 apart spread to 900 apart. Before the story clue was shown the camera keeps
		// size 800. After the clue was shown and its window closed, the same pinch is expected to
		// bring it to 400.
		Pinch(new Vector2(540f, 960f), 100f, 900f);
		Assert.Equal(800f, camera.orthographicSize);
		TapObject(listed[0]);
		EngineLoop.Frames(20);
		HiddenObjectClueWindowHandler.Instance.HideClueDisplay();
		Pinch(new Vector2(540f, 960f), 100f, 900f);
		Assert.Equal(400f, camera.orthographicSize);
		Assert.False(ho._cameraController.IsCameraBusy);

		// One finger goes down at Tap and moves to twice Tap without lifting, which is a camera
		// drag. While it lasts the camera is busy, a tap on the clue must leave it unfound, and
		// the camera has moved to (-50, -50, -1).
		Input.SimulatePointer(Tap, true);
		Input.SimulatePointer(Tap * 2f, true);
		EngineLoop.Frames(2);
		Assert.True(ho._cameraController.IsCameraBusy);
		TapObject(clue);
		EngineLoop.Frames(20);
		Assert.True(clue.gameObject.activeSelf);
		Assert.Equal(new Vector3(-50f, -50f, -1f), ho._cameraController.transform.position);

		// Lifting the finger ends the drag, after which the same tap finds the clue.
		Input.SimulatePointer(Tap * 2f, false);
		EngineLoop.Frame();
		TapObject(clue);
		EngineLoop.Frames(20);
		Assert.False(clue.gameObject.activeSelf);
	}

	[Fact]
	public void J53_AReplayDropsTheStoryClueAndPlaysTheObjectsLeftUnderTheMaximum()
	{
		_replay = true;
		StartMinigame(go => BuildHiddenObject(go, 6, 6));
		MGHiddenObject ho = _mg.GetComponentInChildren<MGHiddenObject>();
		var listed = FirstScene.Get<List<HOClickableSprite>>(ho, "_currentHiddenObjects");
		// Six objects with a maximum of six, but replay drops the story clue. No listed object may
		// be a clue, and five finds end the round.
		Assert.Equal(4, listed.Count);
		int found = 0;
		while (listed.Count > 0)
		{
			Assert.False(listed[0].IsRelevantClue);
			TapObject(listed[0]);
			EngineLoop.Frames(20);
			found++;
		}
		RunUntil(() => _mg.isMinigameFinished(), 100);
		Assert.Equal(5, found);
	}

	/// <summary>
	/// Clicks the object's hit area through its forwarder at the fixed Tap point; the search
	/// includes inactive children.
	/// </summary>
	static void TapObject(HOClickableSprite o)
	{
		o.GetComponentInChildren<TouchEventForwarder>(true).OnPointerClick(new PointerEventData(null) { position = Tap });
	}

	/// <summary>A hidden-object round on a canvas with its zoom camera, HUD list, hint button and clue window; the first object is the story clue of step 0.</summary>
	static void BuildHiddenObject(GameObject go, int objects, int max)
	{
		// The canvas sits on the block's own object. Its orthographic camera is the one
		// HiddenObjectCameraController drives, and the controller gets the round's RectTransform,
		// which Child provided.
		Canvas canvas = go.AddComponent<Canvas>();
		GameObject cameraObject = Child(go, "Camera");
		canvas.worldCamera = cameraObject.AddComponent<Camera>();
		canvas.worldCamera.orthographic = true;
		FirstScene.Set(cameraObject.AddComponent<HiddenObjectCameraController>(), "_gameCanvas", go.GetComponent<RectTransform>());
		// Wire creates the presenters, HUD, parents and camera controller reference that the lines
		// below reach into.
		MGHiddenObject ho = Wire(go.AddComponent<MGHiddenObject>());
		FirstScene.Get<TouchEventForwarder>(ho, "_backgroundPresenter").gameObject.AddComponent<Image>();
		HiddenObjectHUD hud = FirstScene.Get<HiddenObjectHUD>(ho, "_hiddenObjectPresenter");
		// Four list slots, matching the four objects the tests expect to be listed at once.
		for (int i = 0; i < 4; i++)
			hud.HiddenObjectsViews.Add(Wire(Child(hud.gameObject, "Slot").AddComponent<HiddenObjectPresenter>()));
		Wire(Child(hud.gameObject, "Hint").AddComponent<HOHintPresenter>());
		FirstScene.Set(ho, "_maxHiddenObjects", max);
		var list = new List<HOClickableSprite>();
		for (int i = 0; i < objects; i++)
		{
			// Each object sits under the hidden-object parent that Wire created. It has a Hit
			// child holding the click forwarder and an image with a 2 x 2 sprite. Only object 0 is
			// flagged as the story clue.
			HOClickableSprite o = Child(FirstScene.Get<RectTransform>(ho, "_hiddenObjectParent").gameObject, "HO").AddComponent<HOClickableSprite>();
			o.Name = "HO_" + i;
			o.IsRelevantClue = i == 0;
			GameObject hit = Child(o.gameObject, "Hit");
			hit.AddComponent<TouchEventForwarder>();
			hit.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), Vector2.zero);
			list.Add(o);
		}
		FirstScene.Set(ho, "_sceneHiddenObjects", list);
		// The clue window gets its own inner canvas before its handler is wired.
		GameObject window = Child(go, "ClueWindow");
		Child(window, "Canvas").AddComponent<Canvas>();
		Wire(window.AddComponent<HiddenObjectClueWindowHandler>());
	}

	[Fact]
	public void J54_TheLensScansEachClueThenTheCameraPhotographsThemFromTheScannedPicture()
	{
		// Two clue points in screen pixels; the lens starts at the screen centre, (540, 960).
		Vector2[] clues = { new Vector2(300f, 500f), new Vector2(700f, 1300f) };
		StartMinigame(go => BuildScan(go, clues));
		MGScan scan = _mg.GetComponentInChildren<MGScan>();
		// The round sets isInitialized itself, so the test waits on it before any input.
		RunUntil(() => FirstScene.Get<bool>(scan, "isInitialized"), 30);
		ScanHUDButton photo = Array.Find(scan.GetComponentsInChildren<ScanHUDButton>(), b => b.buttonType == MGScan.ScanTool.Photo);
		// Requesting a hint spends one of the five, leaving 4.
		scan.GetComponentInChildren<ScanHintPresenter>(true).RequestHint();
		Assert.Equal(4, _hud.CurrentHints);

		Vector2 lens = new Vector2(540f, 960f);
		// A drag that starts 300 right and 300 up from the lens misses it and must leave the lens
		// where it was.
		Drag(lens + new Vector2(300f, 300f), lens + new Vector2(600f, 300f));
		Assert.Equal(Vector2.zero, scan.LensPointer.anchoredPosition);
		foreach (Vector2 clue in clues)
		{
			// Each drag grabs the lens where it last stopped and lets go at the clue offset by
			// FingerAnchor. The 5 * 30 frames then hold it there to scan. Both clues found score
			// 100 each.
			Drag(lens, clue + FingerAnchor);
			lens = clue;
			EngineLoop.Frames(5 * 30);
		}
		Assert.Equal(2, scan.FoundCluesAmount);
		Assert.Equal(100 + 100, _hud.CurrentScore);

		// With the photo tool, a press away from the clues scores nothing; a press on each clue
		// photographs it.
		photo.OnButtonInmediateClick();
		Press(new Vector2(900f, 200f));
		Assert.Equal(200, _hud.CurrentScore);
		foreach (Vector2 clue in clues)
			Press(clue);
		Assert.All(scan.ElementsToScan, e => Assert.Equal(MGScan.ScanElementState.Photographed, e.State));
		// The second polaroid is the one for the clue at (700, 1300). Its first pixel is compared
		// with the scanned picture, whose colours encode their position.
		RawImage picture = scan.PolaroidsParent.GetComponentsInChildren<PolaroidFeedback>()[1].GetComponentInChildren<RawImage>();
		Texture2D source = scan.ScannedBackgroundSprite.texture;
		// The 1080-wide canvas shows 216 of the picture's 312 columns, centred: x 700 is column 140 + 48; a
		// 20 x 20 photo (100 canvas units at 312/1560) starts 10 before: column 178, row 97 - 10.
		Assert.Equal(source.GetPixel(178, 87), ((Texture2D)picture.texture).GetPixel(0, 0));
		// The two photos are expected to add 100 and then 200 to the 200 earned by scanning.
		RunUntil(() => _mg.isMinigameFinished(), 150);
		Assert.Equal(200 + 100 + 200, _hud.CurrentScore);
	}

	[Fact]
	public void J54_ATapOnTheLensCentreOverAClueScansItAtOnce()
	{
		// Dragging the lens to the clue plus FingerAnchor does not scan it at once. Nothing is
		// found until a press at the clue point itself, the spot under the lens centre, scans it.
		Vector2 clue = new Vector2(300f, 500f);
		StartMinigame(go => BuildScan(go, new[] { clue, new Vector2(700f, 1300f) }));
		MGScan scan = _mg.GetComponentInChildren<MGScan>();
		RunUntil(() => FirstScene.Get<bool>(scan, "isInitialized"), 30);
		Drag(new Vector2(540f, 960f), clue + FingerAnchor);
		Assert.Equal(0, scan.FoundCluesAmount);
		Press(clue);
		Assert.Equal(1, scan.FoundCluesAmount);
		Assert.Equal(MGScan.ScanElementState.Found, scan.ElementsToScan[0].State);
	}

	/// <summary>
	/// Offset between where the finger lets go of the lens and the point the tests treat as the
	/// lens centre.
	/// </summary>
	static readonly Vector2 FingerAnchor = new Vector2(100f, -100f);

	/// <summary>Presses at from, drags to to over a few frames, holds there a moment and releases.</summary>
	internal static void Drag(Vector2 from, Vector2 to)
	{
		// Ten steps of i / 10, from 0.1 to 1, move from start to end; ten more samples then hold
		// at the end before the release.
		Input.SimulatePointer(from, true);
		for (int i = 1; i <= 10; i++)
			Input.SimulatePointer(Vector2.Lerp(from, to, i / 10f), true);
		for (int i = 0; i < 10; i++)
			Input.SimulatePointer(to, true);
		Input.SimulatePointer(to, false);
		// 22 frames, the same count as the samples queued above: 1 press, 10 moves, 10 holds, 1
		// release.
		EngineLoop.Frames(22);
	}

	/// <summary>Two fingers go down beside each other about centre, move from apart to apart in one frame and lift.</summary>
	internal static void Pinch(Vector2 centre, float from, float to)
	{
		// side is (-0.5, 0) for finger 0 and (0.5, 0) for finger 1. With from 100 the fingers
		// start at centre ± 50; with to 900 they end at centre ± 450.
		for (int finger = 0; finger < 2; finger++)
		{
			Vector2 side = new Vector2(finger - 0.5f, 0f);
			Input.SimulatePointer(centre + side * from, true, finger);
			Input.SimulatePointer(centre + side * to, true, finger);
			Input.SimulatePointer(centre + side * to, false, finger);
		}
		EngineLoop.Frames(3);
	}

	/// <summary>
	/// A tap: down and up at one point, then 30 frames for the game to react.
	/// </summary>
	static void Press(Vector2 at)
	{
		Input.SimulatePointer(at, true);
		Input.SimulatePointer(at, false);
		EngineLoop.Frames(30);
	}

	/// <summary>
	/// A scan round on a screen-sized canvas whose camera maps one unit to one pixel: the scanned picture is a
	/// 312 x 144 texture whose pixels name their place, the clues sit at the given screen points.
	/// </summary>
	static void BuildScan(GameObject go, Vector2[] clues)
	{
		// Fields set before Wire stay as given, since Wire fills only empty references. The lines
		// after it adjust objects that Wire created.
		MGScan scan = go.AddComponent<MGScan>();
		// ScreenCanvas hands the camera back through scan's own GameCamera field.
		scan.GameCanvas = ScreenCanvas(go, out scan.GameCamera);
		scan.LensPointer = Child(scan.GameCanvas.gameObject, "Lens").GetComponent<RectTransform>();
		scan.LensPointer.gameObject.AddComponent<AudioAnimationEvent>();
		scan.LensCenter = Child(scan.LensPointer.gameObject, "Center").GetComponent<RectTransform>();
		// The clue parent stretches over the whole canvas: anchors from 0 to 1 with no size delta.
		RectTransform clueParent = Child(scan.GameCanvas.gameObject, "Clues").GetComponent<RectTransform>();
		clueParent.anchorMin = Vector2.zero;
		clueParent.anchorMax = Vector2.one;
		clueParent.sizeDelta = Vector2.zero;
		FirstScene.Set(scan, "_cluesParent", clueParent);
		scan.ScannedBackgroundSprite = Sprite.Create(Picture(312, 144), new Rect(0f, 0f, 312f, 144f), Vector2.zero);
		scan.ElementsToScan = new List<ScanElement>();
		foreach (Vector2 clue in clues)
			scan.ElementsToScan.Add(new ScanElement { CluePosition = clue });
		Wire(scan);
		// The photo image is 100 x 100 canvas units, the size the pixel check in the scan test
		// relies on.
		scan.PolaroidPrefab.GetComponentInChildren<RawImage>(true).rectTransform.sizeDelta = new Vector2(100f, 100f);
		FirstScene.Get<ClueFeedback>(scan, "_scanCluePrefab").gameObject.AddComponent<CanvasGroup>();
		var buttons = new List<ScanHUDButton>();
		// One HUD button per tool, each with the Button and Animator it uses; the photo test finds
		// its button by buttonType.
		foreach (MGScan.ScanTool tool in new[] { MGScan.ScanTool.Scanner, MGScan.ScanTool.Photo })
		{
			GameObject button = Child(go, tool.ToString());
			button.AddComponent<Button>();
			button.AddComponent<Animator>();
			buttons.Add(button.AddComponent<ScanHUDButton>());
			buttons[buttons.Count - 1].buttonType = tool;
		}
		FirstScene.Set(scan, "_buttons", buttons);
		ScanHUDManager hud = Wire(Child(go, "ScanHUD").AddComponent<ScanHUDManager>());
		Wire(Child(hud.gameObject, "Hint").AddComponent<ScanHintPresenter>());
	}

	[Fact]
	public void J55_APhotoIsTakenOnlyWhenTheLensFramesEveryMarker()
	{
		StartMinigame(BuildPhotography);
		MGPhotography photography = _mg.GetComponentInChildren<MGPhotography>();
		EngineLoop.Frame();

		// The lens released at (500, 500) frames neither marker: it stays hidden and no photo
		// texture exists.
		Drag(new Vector2(100f, 100f), new Vector2(500f, 500f));
		Assert.False(photography.FocusLens.gameObject.activeSelf);
		Assert.Null(FirstScene.Get<Texture>(photography, "resultTexture"));
		// Moved up to (500, 900), the lens frames both markers. The photo must be 500 pixels wide
		// and start at focused pixel (250, 650); because the picture's colours encode position,
		// any other region fails the check.
		Drag(new Vector2(500f, 500f), new Vector2(500f, 900f));
		Texture2D photo = FirstScene.Get<Texture2D>(photography, "resultTexture");
		Assert.Equal(500, photo.width);
		Assert.Equal(photography.FocusedImage.sprite.texture.GetPixel(250, 650), photo.GetPixel(0, 0));
		RunUntil(() => _mg.isMinigameFinished(), 100);
	}

	/// <summary>A lens photo over a 800 x 1200 focused picture whose pixels name their place; markers at screen (400, 800) and (600, 1000).</summary>
	static void BuildPhotography(GameObject go)
	{
		MGPhotography photography = go.AddComponent<MGPhotography>();
		Camera camera;
		Canvas canvas = ScreenCanvas(go, out camera);
		canvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
		FirstScene.Set(photography, "myCamera", camera);
		FirstScene.Set(photography, "myCanvas", canvas);
		photography.FocusLens = Child(canvas.gameObject, "Lens").GetComponent<RectTransform>();
		FirstScene.Set(photography, "internalRing", Child(photography.FocusLens.gameObject, "Ring").GetComponent<RectTransform>());
		Wire(photography);
		photography.FocusedImage.sprite = Sprite.Create(Picture(800, 1200), new Rect(0f, 0f, 800f, 1200f), Vector2.zero);
		// Focused and unfocused sprites are the same picture, so whichever one is shown, pixels
		// read back come from it.
		FirstScene.Set(photography, "FocusedSprite", photography.FocusedImage.sprite);
		FirstScene.Set(photography, "UnFocusedSprite", photography.FocusedImage.sprite);
		// Marker turns each screen point into a world position on the canvas.
		photography.photoMarkers = new[] { Marker(canvas, 400f, 800f), Marker(canvas, 600f, 1000f) };
	}

	static RectTransform Marker(Canvas canvas, float x, float y)
	{
		RectTransform marker = Child(canvas.gameObject, "Marker").GetComponent<RectTransform>();
		// World position is the screen point minus the screen centre, since the ScreenCanvas
		// camera maps one unit to one pixel around it: (400, 800) goes to (-140, -160).
		marker.position = new Vector3(x - 540f, y - 960f, 0f);
		return marker;
	}

	/// <summary>A screen-sized canvas (1080 x 1920) and its camera, which maps one world unit to one pixel around the screen centre.</summary>
	static Canvas ScreenCanvas(GameObject go, out Camera camera)
	{
		Canvas canvas = Child(go, "Canvas").AddComponent<Canvas>();
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1080f, 1920f);
		camera = canvas.worldCamera = Child(go, "Camera").AddComponent<Camera>();
		camera.orthographic = true;
		// Half of the 1920-pixel height, so one world unit spans one pixel.
		camera.orthographicSize = 960f;
		return canvas;
	}

	/// <summary>A texture whose pixel (x, y) has red x / width and green y / height.</summary>
	static Texture2D Picture(int width, int height)
	{
		Texture2D picture = new Texture2D(width, height);
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				picture.SetPixel(x, y, new Color(x / (float)width, y / (float)height, 0f, 1f));
		return picture;
	}

	[Fact]
	public void J56_RubbingUncoversTheCluesOnTheMaskAndTheCameraPhotographsTheRevealedOnes()
	{
		StartMinigame(BuildReveal);
		MGReveal reveal = _mg.GetComponentInChildren<MGReveal>();
		RunUntil(() => FirstScene.Get<bool>(reveal, "_isGameActive"), 30);
		RevealHUDButton photo = Array.Find(reveal.GetComponentsInChildren<RevealHUDButton>(), b => b.buttonType == MGReveal.RevealTool.Photo);
		// From the colour mask the round is expected to count red and green as its two good clues
		// and blue as its one false lead.
		Assert.Equal(2, reveal.MaxGoodCluesAmount);
		Assert.Equal(1, reveal.MaxFalseLeadsAmount);
		reveal.GetComponentInChildren<RevealHintPresenter>(true).RequestHint();
		Assert.Equal(4, _hud.CurrentHints);

		// Rub(8, 8) uncovers the red clue. The photo button is pressed before every clue is out,
		// and the rub that follows still uncovers the blue false lead, so that press must not have
		// switched tools. The false lead is counted but leaves the score at 100.
		Rub(8, 8);
		photo.OnButtonInmediateClick();
		Rub(28, 24);
		Assert.Equal(100, _hud.CurrentScore);
		Assert.Equal(1, reveal.RevealedFalseLeadsAmount);
		// Rub(44, 8) uncovers the green clue. The dust mask then reads black at the rubbed point
		// and white at (60, 30), which lies outside every coloured block.
		Rub(44, 8);
		Assert.True(reveal.HasFoundAllClues());
		Texture2D mask = FirstScene.Get<Texture2D>(FirstScene.Get<DustMinigameLogic>(reveal, "_dustLogic"), "_maskTexture");
		Assert.Equal(Color.black, mask.GetPixel(44, 8));
		Assert.Equal(Color.white, mask.GetPixel(60, 30));

		// Now the photo tool takes. Each good clue is pressed at the screen point where its
		// transform shows through the canvas camera.
		photo.OnButtonInmediateClick();
		foreach (ScanElement clue in FirstScene.Get<List<ScanElement>>(reveal, "_elementsToPhoto").FindAll(e => e.Type == MGScan.ScanElementType.Clue))
			Press(RectTransformUtility.WorldToScreenPoint(FirstScene.Get<Canvas>(reveal, "_gameCanvas").worldCamera, clue.TransformObject.position));
		RunUntil(() => _mg.isMinigameFinished(), 150);
		// The test expects 100 + 100 + 200 + 300 in all once the round finishes.
		Assert.Equal(100 + 100 + 200 + 300, _hud.CurrentScore);
	}

	[Fact]
	public void J56_APressOnThePhotoButtonOnceUnlockedTakesUpTheCamera()
	{
		StartMinigame(BuildReveal);
		MGReveal reveal = _mg.GetComponentInChildren<MGReveal>();
		RunUntil(() => FirstScene.Get<bool>(reveal, "_isGameActive"), 30);
		RevealHUDButton photo = Array.Find(reveal.GetComponentsInChildren<RevealHUDButton>(), b => b.buttonType == MGReveal.RevealTool.Photo);
		// Uncovering both clues unlocks the photo tool. A pointer-down on its event trigger alone
		// is then expected to select it.
		Rub(8, 8);
		Rub(44, 8);
		photo.GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(null));
		Assert.Equal(MGReveal.RevealTool.Photo, FirstScene.Get<MGReveal.RevealTool>(reveal, "_currentRevealTool"));
	}

	/// <summary>Rubs the dust at a point of the 64 x 32 mask: a short drag ending there.</summary>
	static void Rub(int x, int y)
	{
		// Mask pixels map to screen pixels by 1080 / 64 across and 1920 / 32 up. Rub(8, 8) drags
		// at x 135 from y 360 to y 480, a rise of two mask rows.
		Drag(new Vector2(x * 1080f / 64f, (y - 2) * 1920f / 32f), new Vector2(x * 1080f / 64f, y * 1920f / 32f));
	}

	/// <summary>
	/// A reveal round over a 128 x 64 picture. Its 64 x 32 colour mask (the dust mask's size) holds a red and a
	/// green clue (8 x 8 around (8, 8) and (44, 8)) and a blue false lead around (28, 24). The 1560 x 720 canvas
	/// fills the screen through its camera, so a screen point maps to the same fraction of the mask.
	/// </summary>
	static void BuildReveal(GameObject go)
	{
		MGReveal reveal = go.AddComponent<MGReveal>();
		Camera camera;
		Canvas canvas = ScreenCanvas(go, out camera);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1560f, 720f);
		camera.orthographicSize = 360f;
		camera.aspect = 1560f / 720f;
		FirstScene.Set(reveal, "_gameCanvas", canvas);
		Wire(reveal);
		FirstScene.Get<Image>(reveal, "_coreImage").rectTransform.sizeDelta = new Vector2(1560f, 720f);
		FirstScene.Get<PolaroidFeedback>(reveal, "_polaroidPrefab").GetComponentInChildren<RawImage>(true).rectTransform.sizeDelta = new Vector2(100f, 100f);
		// The original and revealed pictures are twice the mask's size in each direction.
		FirstScene.Set(reveal, "_originalTexture", new Texture2D(128, 64));
		FirstScene.Set(reveal, "_revealedImage", Picture(128, 64));
		Texture2D colors = new Texture2D(64, 32);
		// White everywhere, then 8 x 8 blocks with lower-left corners (4, 4), (40, 4) and (24,
		// 20). These are centred on (8, 8), (44, 8) and (28, 24).
		colors.SetPixels(Enumerable.Repeat(Color.white, 64 * 32).ToArray());
		colors.SetPixels(4, 4, 8, 8, Enumerable.Repeat(Color.red, 64).ToArray());
		colors.SetPixels(40, 4, 8, 8, Enumerable.Repeat(Color.green, 64).ToArray());
		colors.SetPixels(24, 20, 8, 8, Enumerable.Repeat(Color.blue, 64).ToArray());
		FirstScene.Set(reveal, "_colorMaskTexture", colors);
		FirstScene.Set(reveal, "_badCluesColor", new List<Color> { Color.blue });
		// A solid black 4 x 4 brush, matching the black the test expects on rubbed mask pixels.
		Texture2D brush = new Texture2D(4, 4);
		brush.SetPixels(Enumerable.Repeat(Color.black, 16).ToArray());
		FirstScene.Set(reveal, "_brushTexture", brush);
		var buttons = new List<RevealHUDButton>();
		foreach (MGReveal.RevealTool tool in new[] { MGReveal.RevealTool.Dust, MGReveal.RevealTool.Photo })
		{
			GameObject button = Child(go, tool.ToString());
			button.AddComponent<Animator>();
			buttons.Add(button.AddComponent<RevealHUDButton>());
			buttons[buttons.Count - 1].buttonType = tool;
		}
		FirstScene.Set(reveal, "_buttons", buttons);
		RevealHUDManager hud = Wire(Child(go, "RevealHUD").AddComponent<RevealHUDManager>());
		Wire(Child(hud.gameObject, "Hint").AddComponent<RevealHintPresenter>());
		RevealHelperLogic helper = Wire(Child(go, "Helper").AddComponent<RevealHelperLogic>());
		// One brush helper transform, made as a child of the helper.
		FirstScene.Set(helper, "_revealBrushHelpers", new[] { Child(helper.gameObject, "Brush").GetComponent<RectTransform>() });
	}

	[Fact]
	public void J57_FragmentsDroppedOnTheirAreasRebuildTheClueAndTheRightRecordEndsTheMatch()
	{
		StartMinigame(BuildMatch);
		MGMatch match = _mg.GetComponentInChildren<MGMatch>();
		ClueReconstructed central = match.GetComponentInChildren<ClueReconstructed>();
		ClueFragment[] fragments = match.GetComponentsInChildren<ClueFragment>();
		ClueEntry[] records = match.GetComponentsInChildren<ClueEntry>();
		RunUntil(() => FirstScene.Get<HintPresenter>(match, "_hintPresenter") != null, 30);
		FirstScene.Get<HintPresenter>(match, "_hintPresenter").RequestHint();
		Assert.Equal(4, _hud.CurrentHints);

		// A record tap before the clue is rebuilt. Then the intruder goes onto area 0 and fragment
		// 0 onto area 1. The wrong drop sends the intruder's image back under its own fragment,
		// and two mistakes are counted by then.
		records[1].OnPointerClick(new PointerEventData(null));
		DragOnto(central, fragments[2], MatchAreas[0]);
		DragOnto(central, fragments[0], MatchAreas[1]);
		Assert.Same(fragments[2].transform, fragments[2].FragmentImage.transform.parent);
		Assert.Equal(2, FirstScene.Get<int>(_hud, "_mistakesMade"));
		// Fragments 0 and 1 dropped on their own areas are found and score 100 then 200. The clue
		// then reads 100% and records can be picked.
		foreach (ClueFragment fragment in new[] { fragments[0], fragments[1] })
		{
			DragOnto(central, fragment, MatchAreas[fragment.AreaIndex]);
			Assert.True(fragment.HasBeenFound());
		}
		EngineLoop.Frame();
		Assert.Equal(100 + 200, _hud.CurrentScore);
		Assert.Equal("100%", FirstScene.Get<Text>(central, "_progressText").text);
		Assert.True(match.CanSelectEntryClue());

		// The wrong record, then the right one, ends the match. 300 + 100 shows the right record
		// scoring 100 after the wrong one.
		records[1].OnPointerClick(new PointerEventData(null));
		records[0].OnPointerClick(new PointerEventData(null));
		RunUntil(() => _mg.isMinigameFinished(), 100);
		Assert.Equal(300 + 100, _hud.CurrentScore);
	}

	[Fact]
	public void J57_TheCopyOfAFragmentDroppedOnItsAreaShowsInThatArea()
	{
		StartMinigame(BuildMatch);
		MGMatch match = _mg.GetComponentInChildren<MGMatch>();
		ClueReconstructed central = match.GetComponentInChildren<ClueReconstructed>();
		ClueFragment fragment = match.GetComponentsInChildren<ClueFragment>()[1];
		RunUntil(() => FirstScene.Get<HintPresenter>(match, "_hintPresenter") != null, 30);

		// The area's last child is the copy of the fragment and must sit exactly at the area's
		// point.
		DragOnto(central, fragment, MatchAreas[1]);
		Transform area = FirstScene.Get<PolygonCollider2D[]>(central, "_fragmentAreas")[1].transform;
		Assert.True(fragment.HasBeenFound());
		Assert.Equal(MatchAreas[1], area.GetChild(area.childCount - 1).position);
	}

	/// <summary>
	/// Two area centres 3 units apart on the x axis.
	/// </summary>
	static readonly Vector3[] MatchAreas = { new Vector3(-1.5f, 0f, 0f), new Vector3(1.5f, 0f, 0f) };

	/// <summary>A finger drags the fragment from where it shows to a point of the board and lets go over the clue: the handlers the event system calls.</summary>
	static void DragOnto(ClueReconstructed central, ClueFragment fragment, Vector3 point)
	{
		// Positions go through the match camera, so world points become the screen points the
		// helper reads.
		ClueDragHelper helper = fragment.GetComponentInChildren<ClueDragHelper>();
		Camera camera = Singleton<MGMatch>.Instance.MGCamera;
		var drag = new PointerEventData(null) { position = camera.WorldToScreenPoint(helper.transform.position), delta = Vector2.right, pointerDrag = helper.gameObject };
		// Called in the event system's order: begin drag, drag, drop on the target, then end drag.
		// As when a finger lifts, the drop comes before the end of the drag.
		helper.OnBeginDrag(drag);
		drag.position = camera.WorldToScreenPoint(point);
		helper.OnDrag(drag);
		central.OnDrop(drag);
		helper.OnEndDrag(drag);
	}

	/// <summary>
	/// A match board for a player past its tutorial: three fragments in a scrolled list (areas 0 and 1 and an
	/// intruder), the clue with two areas 3 units apart, and two database records of which the first is the right one.
	/// </summary>
	static void BuildMatch(GameObject go)
	{
		Singleton<FTUEManager>.Instance.FtueStep = Constants.FTUE_BulletMatch + 1;
		MGMatch match = go.AddComponent<MGMatch>();
		Child(go, "Camera").AddComponent<Camera>();
		GameObject canvas = Child(go, "Canvas");
		canvas.AddComponent<Canvas>();
		Wire(match);
		// Wire made the scroll objects; Scroll gives the fragment list a content object, and the
		// three fragments go there.
		Transform fragments = Scroll(FirstScene.Get<ScrollPageLabelUpdater>(match, "_fragmentsScroll"));
		// Area -1 matches neither area, which makes this fragment the intruder.
		foreach (int area in new[] { 0, 1, -1 })
		{
			ClueFragment fragment = Child(fragments.gameObject, "Fragment").AddComponent<ClueFragment>();
			fragment.AreaIndex = area;
			Wire(fragment);
			fragment.FragmentImage.gameObject.AddComponent<ClueDragHelper>();
			// The correct-drop feedback starts hidden.
			fragment.ClueFeedbackCorrect.gameObject.SetActive(false);
		}
		ClueReconstructed central = Wire(Child(canvas, "Clue").AddComponent<ClueReconstructed>());
		// One child per MatchAreas point, each with a PolygonCollider2D. ToArray runs the Select
		// before the array is stored.
		FirstScene.Set(central, "_fragmentAreas", MatchAreas.Select(point =>
		{
			GameObject area = Child(central.gameObject, "Area");
			area.transform.position = point;
			return area.AddComponent<PolygonCollider2D>();
		}).ToArray());
		Transform records = Scroll(FirstScene.Get<ScrollPageLabelUpdater>(match, "_databaseScroll"));
		for (int i = 0; i < 2; i++)
			FirstScene.Set(Wire(Child(records.gameObject, "Record").AddComponent<ClueEntry>()), "_rightClue", i == 0);
		Wire(Child(canvas, "Hint").AddComponent<MatchHintPresenter>());
		// Wire parented these under the match object. Moving them under the canvas places them
		// beside the clue and hint.
		foreach (Component c in new Component[] { FirstScene.Get<ScrollPageLabelUpdater>(match, "_fragmentsScroll"), FirstScene.Get<ScrollPageLabelUpdater>(match, "_databaseScroll"), FirstScene.Get<RectTransform>(match, "_cluesContainer") })
			c.transform.SetParent(canvas.transform);
	}

	/// <summary>Gives a paged list its scroll view and content; returns the content.</summary>
	static Transform Scroll(ScrollPageLabelUpdater pages)
	{
		// The scroll view and its content are added to the paged list's own object; the content
		// lays its children out vertically.
		ScrollRect scroll = pages.gameObject.AddComponent<ScrollRect>();
		scroll.content = Child(pages.gameObject, "Content").GetComponent<RectTransform>();
		scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
		return scroll.content;
	}

	[Fact]
	public void J58_PointsPlayInOrderTheGatekeeperOpensTheNextStateAndTheLastPointEndsTheInspection()
	{
		StartMinigame(BuildInspect);
		MGInteractivePuzzle puzzle = _mg.GetComponentInChildren<MGInteractivePuzzle>();
		PuzzleInteractivePoint[] points = puzzle.GetComponentsInChildren<PuzzleInteractivePoint>(true);
		InspectHUDElement[] states = Singleton<InspectHUDManager>.Instance.GetComponentsInChildren<InspectHUDElement>();
		EngineLoop.Frames(2);
		// State 1 is still closed and shows "?".
		Assert.Equal("?", states[1]._stateText.text);
		puzzle.GetComponentInChildren<InspectHintPresenter>(true).RequestHint();
		Assert.Equal(4, _hud.CurrentHints);
		EngineLoop.Frames(30);

		// Point 0 hides behind a cover: it shows no shine and a tap on it meets the cover.
		GameObject cover = new GameObject("Cover");
		// The cover at z -2 sits between the camera at z -10 and point 0 at z 0, so a ray through
		// point 0 meets the cover first.
		cover.AddComponent<Collider>();
		cover.transform.position = points[0].transform.position + new Vector3(0f, 0f, -2f);
		// Point 0 is blocked, point 1 needs point 0, and point 2 belongs to the closed state, so
		// none of the three taps scores.
		TapPoint(puzzle, points[0]);
		TapPoint(puzzle, points[1]);
		TapPoint(puzzle, points[2]);
		Assert.False(points[0].IsShineActive);
		Assert.Equal(0, _hud.CurrentScore);
		// With the cover gone, playing point 0 then point 1 is expected to discover state 1 and
		// show 2/2 on state 0.
		cover.SetActive(false);
		TapPoint(puzzle, points[0]);
		TapPoint(puzzle, points[1]);
		Assert.Equal(MGInteractivePuzzle.InspectState.State.Discovered, puzzle.inspectStates[1].StepState);
		Assert.Equal("2/2", FirstScene.Get<Text>(states[0], "_currentClues").text);
		// Switching to state 0 hides point 2. Switching to state 1 shows it again, and its tap
		// ends the inspection on a combo of 100 + 200 + 300.
		states[0].ChangeToState(0);
		Assert.False(points[2].gameObject.activeSelf);
		states[1].ChangeToState(1);
		EngineLoop.Frame();
		TapPoint(puzzle, points[2]);
		RunUntil(() => _mg.isMinigameFinished(), 100);
		Assert.Equal(100 + 200 + 300, _hud.CurrentScore);
	}

	[Fact]
	public void J58_AHintButtonThatStartsInactiveIsShownAndLocksWhileItsHintFlies()
	{
		StartMinigame(go =>
		{
			BuildInspect(go);
			// The hint button is switched off inside the builder, before the scene activates; the
			// round is expected to show it again.
			go.GetComponentInChildren<InspectHintPresenter>(true).gameObject.SetActive(false);
		});
		EngineLoop.Frames(2);
		InspectHintPresenter hint = _mg.GetComponentInChildren<InspectHintPresenter>(true);
		Assert.True(hint.gameObject.activeSelf);
		// The request spends a hint. Two frames later, with the hint in flight, the button must
		// not accept presses.
		hint.RequestHint();
		Assert.Equal(4, _hud.CurrentHints);
		EngineLoop.Frames(2);
		Assert.False(FirstScene.Get<Button>(hint, "_coreButton").interactable);
	}

	[Fact]
	public void J58_ATapWhoseFingerSlipsOnePixelStillPressesThePoint()
	{
		StartMinigame(BuildInspect);
		MGInteractivePuzzle puzzle = _mg.GetComponentInChildren<MGInteractivePuzzle>();
		PuzzleInteractivePoint point = puzzle.GetComponentsInChildren<PuzzleInteractivePoint>(true)[0];
		EngineLoop.Frames(32);
		Vector2 at = FirstScene.Get<Camera>(puzzle, "_coreCamera").WorldToScreenPoint(point.transform.position);
		// The finger moves only one pixel right before lifting; it must still count as a tap on
		// point 0, scoring 100.
		Drag(at, at + Vector2.right);
		EngineLoop.Frames(30);
		Assert.Equal(100, _hud.CurrentScore);
	}

	/// <summary>A finger taps where the point shows through the puzzle's camera.</summary>
	static void TapPoint(MGInteractivePuzzle puzzle, PuzzleInteractivePoint point)
	{
		Press(FirstScene.Get<Camera>(puzzle, "_coreCamera").WorldToScreenPoint(point.transform.position));
	}

	/// <summary>
	/// An object to inspect with two states. State 0 has points 0 and 1 (1 needs 0, and opens state 1 once 0 was
	/// played); state 1 has point 2. The points face the camera, 10 units before them, 2 units apart.
	/// </summary>
	static void BuildInspect(GameObject go)
	{
		// Wire runs first here. Afterwards the tutorial reference it filled is cleared, and the
		// core camera it made is placed 10 units before the points.
		MGInteractivePuzzle puzzle = Wire(go.AddComponent<MGInteractivePuzzle>());
		FirstScene.Set(puzzle, "FTUE3DInspectZoomTutorial", null);
		FirstScene.Get<Camera>(puzzle, "_coreCamera").transform.position = new Vector3(0f, 0f, -10f);
		Child(go, "Animator").AddComponent<Animator>();
		var points = new PuzzleInteractivePoint[3];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = Child(FirstScene.Get<Transform>(puzzle, "_verticalAxis").gameObject, "Point").AddComponent<PuzzleInteractivePoint>();
			// Turned 180 degrees about y, each point faces the camera at z -10.
			points[i].transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			points[i].stepName = "Point" + i;
			Child(points[i].gameObject, "Collider").AddComponent<Collider>();
			Child(points[i].gameObject, "Shine").AddComponent<ParticleSystem>();
			// x = 2i - 2 puts the points at -2, 0 and 2.
			points[i].transform.position = new Vector3(2f * i - 2f, 0f, 0f);
			// Each point's animation time is set to 0.5 before the scene activates.
			FirstScene.Set(points[i], "_timeToFinishAnimation", 0.5f);
		}
		// Playing point 1 is the one that changes the object to state 1.
		points[1].StateToChange = PuzzleInteractivePoint.PuzzleState.State1;
		var first = new PuzzleStepConfig(points[0]) { keeperPointList = new List<PuzzleInteractivePoint>(), colliders = new List<Collider>() };
		var second = new PuzzleStepConfig(points[1]) { keeperPointList = new List<PuzzleInteractivePoint> { points[0] }, colliders = new List<Collider>() };
		second.requirementsList.Add(points[0]);
		var third = new PuzzleStepConfig(points[2]) { keeperPointList = new List<PuzzleInteractivePoint>(), colliders = new List<Collider>() };
		puzzle.inspectStates = new[]
		{
			new MGInteractivePuzzle.InspectState { titleKey = "Outside", StepPoints = new List<PuzzleStepConfig> { first, second }, meshRenderers = new List<Renderer>() },
			new MGInteractivePuzzle.InspectState { titleKey = "Inside", StepPoints = new List<PuzzleStepConfig> { third }, meshRenderers = new List<Renderer>() }
		};
		// The inspect HUD itself is not wired: it gets a camera, two state elements each with a
		// Toggle child, and the hint presenter.
		InspectHUDManager hud = Child(go, "InspectHUD").AddComponent<InspectHUDManager>();
		Child(hud.gameObject, "Camera").AddComponent<Camera>();
		var elements = new List<InspectHUDElement>();
		for (int i = 0; i < 2; i++)
		{
			InspectHUDElement element = Wire(Child(hud.gameObject, "State").AddComponent<InspectHUDElement>());
			Child(element.gameObject, "Toggle").AddComponent<Toggle>();
			elements.Add(element);
		}
		FirstScene.Set(hud, "_stateUis", elements);
		Wire(Child(hud.gameObject, "Hint").AddComponent<InspectHintPresenter>());
	}

	/// <summary>
	/// The fixed screen point for taps; twice it is the end of the one-finger camera drag.
	/// </summary>
	static readonly Vector2 Tap = new Vector2(100f, 100f);

	/// <summary>
	/// Each right action is followed by one frame, so the HUD updates before the next.
	/// </summary>
	void Right(int times)
	{
		for (int i = 0; i < times; i++)
		{
			_hud.OnRightAction(Tap);
			EngineLoop.Frame();
		}
	}

	#region The minigame scene
	/// <summary>
	/// Boots, then loads the minigame scene as the briefing does; when it loads, its objects are built as its
	/// scene file holds them: the controller, MGController with one block per builder, the HUD and the top bar.
	/// The task tally scene that MGController adds gets its TallyManager with the task tally handler.
	/// </summary>
	void StartMinigame(params Action<GameObject>[] blocks)
	{
		// Boot runs first. Profile-granted hints are zeroed so hint counts in the tests do not
		// depend on the profile.
		Boot();
		Singleton<PlayerProfile>.Instance.Modifiers.HintsGranted = 0;
		// Both builders are registered before loading, so each runs when its scene loads.
		OnSceneLoad(MinigameScene.ToString(), () => BuildMinigameScene(blocks));
		OnSceneLoad(SceneIndexEnum.TaskTallyScreen.ToString(), BuildTallyScene);
		// Replay sets the model's flag and chooses -1 instead of 0 for its last argument;
		// sceneIndex ties the model to the loaded scene.
		_model = new MinigameSceneModel("CASE_KEY", null, 0, 3, "NODE_A", null, new string[0], _replay, _replay ? -1 : 0) { sceneIndex = MinigameScene };
		Singleton<SceneTransitionManager>.Instance.LoadScene(MinigameScene, _model);
		// Loading is finished once the tally handler holds this very model.
		RunUntil(() => _tally != null && _tally.MGModel == _model, 300);
	}

	void BuildMinigameScene(Action<GameObject>[] blocks)
	{
		GameObject root = new GameObject("MinigameScene");
		// Kept inactive while it is built, so Awake and OnEnable of its components run only when
		// it is switched on at the end, with every field already set.
		root.SetActive(false);
		_controller = root.AddComponent<MinigameSceneController>();
		_controller.SceneLights = Child(root, "Lights");
		_mg = Child(root, "MGController").AddComponent<MGController>();
		var list = new List<MinigameBlock>();
		foreach (Action<GameObject> build in blocks)
		{
			// Each builder fills a Minigame child of its own block.
			MinigameBlock block = Child(_mg.gameObject, "Block").AddComponent<MinigameBlock>();
			block.MinigameObject = Child(block.gameObject, "Minigame");
			build(block.MinigameObject);
			list.Add(block);
		}
		// The block list goes into MGController's private field before activation.
		FirstScene.Set(_mg, "_minigameBlocks", list);

		_hud = Wire(Child(root, "HUD").AddComponent<HUDManager>());
		_hud.gameObject.AddComponent<GraphicRaycaster>();
		Child(_hud.gameObject, "Camera").AddComponent<Camera>();
		Child(FirstScene.Get<RectTransform>(_hud, "_timer").gameObject, "Label").AddComponent<Text>();
		// Five multiplier bars, each with the Animator it uses.
		var bars = new MultiplierSectionHandler[5];
		for (int i = 0; i < bars.Length; i++)
		{
			GameObject bar = Child(_hud.gameObject, "Bar");
			bar.AddComponent<Animator>();
			bars[i] = Wire(bar.AddComponent<MultiplierSectionHandler>());
		}
		FirstScene.Set(_hud, "_multiplierBars", bars);
		// The right-action prefab that Wire created gets audio events and a wired score feedback
		// handler.
		GameObject right = FirstScene.Get<GameObject>(_hud, "_rightActionPrefab");
		right.AddComponent<RectTransform>();
		right.AddComponent<DarkTonic.MasterAudio.EventSounds>();
		Wire(right.AddComponent<ScoreFeedbackHandler>());
		FirstScene.Get<GameObject>(_hud, "_wrongActionPrefab").AddComponent<RectTransform>();

		GameObject vfx = Child(root, "VFX");
		Child(vfx, "Camera").AddComponent<Camera>();
		vfx.AddComponent<ParticleVFX.VFXManager>();
		GameObject statusBar = Child(root, "StatusBar");
		Child(statusBar, "Canvas").AddComponent<Canvas>();
		// Eight empty rank tier sprites.
		FirstScene.Set(Wire(statusBar.AddComponent<StatusBarManager>()), "_rankTierIcons", new Sprite[8]);
		root.SetActive(true);
	}

	void BuildTallyScene()
	{
		GameObject root = new GameObject("TallyScene");
		// Inactive for the same reason as the minigame root: fields first, then activation.
		root.SetActive(false);
		TallySceneController controller = root.AddComponent<TallySceneController>();
		TallyManager manager = Wire(Child(root, "TallyManager").AddComponent<TallyManager>());
		controller.windowHandlerObject = manager.gameObject;
		controller.windowMainCanvas = Child(manager.gameObject, "Canvas").AddComponent<Canvas>();
		_tally = Wire(Child(manager.gameObject, "TaskTally").AddComponent<TaskTallyHandler>());
		// The case info reference that Wire filled is cleared.
		FirstScene.Set(_tally, "_caseInfo", null);
		// TallyPointer is a private nested type, so it is found by reflection; CreateInstance with
		// true allows its non-public constructor.
		Type pointerType = typeof(TallyManager).GetNestedType("TallyPointer", BindingFlags.NonPublic);
		object pointer = Activator.CreateInstance(pointerType, true);
		FirstScene.Set(pointer, "type", TallyManager.TallyType.Task);
		FirstScene.Set(pointer, "tallyHandler", _tally.gameObject);
		// A List<TallyPointer> built at run time, so the manager's field gets a list of its own
		// element type.
		IList pointers = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(pointerType));
		pointers.Add(pointer);
		FirstScene.Set(manager, "_talliesObjects", pointers);
		root.SetActive(true);
	}
	#endregion

	#region Building helpers
	/// <summary>
	/// Every child carries a RectTransform, so GetComponent&lt;RectTransform&gt; on one finds it,
	/// and its transform is that RectTransform.
	/// </summary>
	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform);
		return go;
	}

	/// <summary>
	/// Fills the empty serialized references of a component as its scene does: each GameObject, Transform or
	/// concrete component field gets a child of its own (the game's own components wired in turn).
	/// </summary>
	static T Wire<T>(T component, int depth = 0) where T : Component
	{
		// Walks from the component's type up to MonoBehaviour; DeclaredOnly reads each level's own
		// fields once, inherited private fields included.
		for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips fields that Unity does not serialize, fields already set, value types
				// (their boxed value is never null) and abstract types. Lists and arrays match no
				// branch below, so the builders set them by hand.
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(component) != null || f.FieldType.IsAbstract)
					continue;
				// GameObject and Transform fields get a new child; a RectTransform field receives
				// that child's RectTransform.
				if (f.FieldType == typeof(GameObject))
					f.SetValue(component, Child(component.gameObject, f.Name));
				else if (typeof(Transform).IsAssignableFrom(f.FieldType))
					f.SetValue(component, Child(component.gameObject, f.Name).transform);
				else if (typeof(Component).IsAssignableFrom(f.FieldType))
				{
					Component c = Child(component.gameObject, f.Name).AddComponent(f.FieldType);
					f.SetValue(component, c);
					// Only components from the game's own assembly are wired in turn, and only
					// down to three levels, since calls stop once depth reaches 2.
					if (depth < 2 && f.FieldType.Assembly == typeof(HUDManager).Assembly)
						Wire(c, depth + 1);
				}
			}
		return component;
	}
	#endregion
}
