using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not a MonoBehaviour, or that may be disabled before the
/// coroutine ends, on one hidden object kept across scene loads.
/// </summary>
public static class CoroutineUtils
{
    private static CoroutineRunner s_runner;

    public static Coroutine Start(IEnumerator routine)
    {
        // The runner is made again if it was destroyed, for example with every loaded object.
        if (s_runner == null)
        {
            GameObject runnerObject = new GameObject("CoroutineUtils");
            Object.DontDestroyOnLoad(runnerObject);
            s_runner = runnerObject.AddComponent<CoroutineRunner>();
        }

        return s_runner.StartCoroutine(routine);
    }

    private class CoroutineRunner : MonoBehaviour
    {
    }
}
