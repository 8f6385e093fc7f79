using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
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
	readonly List<UnityAction<Scene, LoadSceneMode>> _sceneBuilders = new List<UnityAction<Scene, LoadSceneMode>>();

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

	/// <summary>The next load of the scene brings the objects build makes, as its scene file would.</summary>
	protected void OnSceneLoad(string sceneName, Action build)
	{
		UnityAction<Scene, LoadSceneMode> handler = null;
		handler = (loaded, mode) =>
		{
			if (loaded.name != sceneName)
				return;
			SceneManager.sceneLoaded -= handler;
			Scene active = SceneManager.GetActiveScene();
			SceneManager.SetActiveScene(loaded);
			build();
			SceneManager.SetActiveScene(active);
		};
		SceneManager.sceneLoaded += handler;
		_sceneBuilders.Add(handler);
	}

	/// <summary>What the game writes to the log while the action runs.</summary>
	protected static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>Runs frames until done() is true, failing the test when it never is.</summary>
	protected static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		Assert.True(EngineLoop.RunUntil(done, maxFrames), "waited in vain");
	}

	/// <summary>The static fields of the game's classes as a new run of the app finds them (value, and contents of a collection), taken before any test ran.</summary>
	static readonly List<Tuple<FieldInfo, object, object>> s_initialStatics = typeof(SplashSceneLoader).Assembly.GetTypes()
		.Where(t => !t.ContainsGenericParameters)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		.Where(f => !f.IsLiteral)
		.Select(f => { object value = f.GetValue(null); return Tuple.Create(f, value, Contents(value)); })
		.ToList();

	/// <summary>
	/// Puts the game's static fields back as a new run of the app has them, as Unity's domain
	/// reload does: each field gets its first value again, and a collection its first contents.
	/// </summary>
	static void NewRunStatics()
	{
		foreach (Tuple<FieldInfo, object, object> initial in s_initialStatics)
		{
			if (!initial.Item1.IsInitOnly)
				initial.Item1.SetValue(null, initial.Item2);
			if (initial.Item2 is Array array)
				Array.Copy((Array)initial.Item3, array, array.Length);
			else if (initial.Item2 is IList list)
			{
				list.Clear();
				foreach (object item in (ArrayList)initial.Item3) list.Add(item);
			}
			else if (initial.Item2 is IDictionary dictionary)
			{
				dictionary.Clear();
				foreach (DictionaryEntry entry in (Hashtable)initial.Item3) dictionary.Add(entry.Key, entry.Value);
			}
		}
	}

	static object Contents(object value)
	{
		if (value is Array array) return array.Clone();
		if (value is IList list) return new ArrayList(list);
		if (value is IDictionary dictionary) return new Hashtable(dictionary);
		return null;
	}

	public void Dispose()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		_sceneBuilders.ForEach(handler => SceneManager.sceneLoaded -= handler);
		EngineLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
