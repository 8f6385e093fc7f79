using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh run of the game: a new data folder (GAME_DATA_PATH), a reset
/// engine and, as Unity's domain reload does, no static event handlers left from an earlier run.
/// Boot builds the first scene as examples/Boot does and runs frames until a scene is asked for.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath;
	protected string FirstSceneLoaded;

	protected GameTest()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
		EngineLoop.Reset();
		NewRunStatics();
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	/// <summary>A new run of the app on the same data: the engine and the static state start afresh, then the start runs.</summary>
	protected void Restart()
	{
		EngineLoop.Reset();
		NewRunStatics();
		FirstSceneLoaded = null;
		Boot();
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (FirstSceneLoaded == null)
			FirstSceneLoaded = scene.name;
	}

	/// <summary>Builds the first scene and runs until the first scene is asked for or a popup waits.</summary>
	protected void Boot(int maxFrames = 3000)
	{
		FirstScene.Build();
		Assert.True(EngineLoop.RunUntil(() => FirstSceneLoaded != null || FirstScene.ErrorPopup.gameObject.activeSelf, maxFrames), "the start reached no scene");
		EngineLoop.Frames(5);
	}

	/// <summary>Runs frames until done() is true, failing the test when it never is.</summary>
	protected static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		Assert.True(EngineLoop.RunUntil(done, maxFrames), "waited in vain");
	}

	/// <summary>
	/// What a new run of the app starts without: the static event handlers of the game's classes,
	/// the purchaser's store connection and the push lists and hooks.
	/// </summary>
	static void NewRunStatics()
	{
		foreach (string field in new[] { "StoreController", "StoreExtensionProvider" })
			typeof(StoreSystem.Purchaser).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(PushNotifications.PushNotificationHandler).GetProperty("RequestedNotifications").SetValue(null, null);
		PushNotifications.PushNotificationHandler.OnNotificationOpened = null;
		PushNotifications.PushNotificationHandler.OnNotificationReceived = null;
		foreach (Type type in typeof(SplashSceneLoader).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(field.FieldType) && type.GetEvent(field.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null)
					field.SetValue(null, null);
	}

	public void Dispose()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		EngineLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
