using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base of the game's managers and of the scene objects that exist once at a time. Instance is
/// the registered live object; without one it is the first live object of the type found, and
/// without that null: it never makes an object. The newest object registers itself when it wakes
/// or is enabled, so a scene's own object replaces one from an earlier scene, and subclasses that
/// declare their own Awake still register. Instance is null after the application started quitting.
/// While the objects of a scene are being destroyed, once the registered object is gone, Instance
/// stays that destroyed object: it compares equal to null for handlers that test it, and
/// unsubscribing from its events still works.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;
    private static bool s_isQuitting;

    // Frame and active scene in which the registered object was destroyed.
    private static int s_goneFrame = -1;
    private static Scene s_goneActiveScene;

    public static T Instance
    {
        get
        {
            if (s_isQuitting)
            {
                return null;
            }

            if (s_instance != null)
            {
                return s_instance;
            }

            T live = FindObjectOfType<T>();
            if (live != null)
            {
                s_instance = live;
                return s_instance;
            }

            // Still inside the teardown that destroyed the registered object: the rest of that
            // frame with the same active scene (a scene load or a Reset changes it).
            if ((object)s_instance != null && s_goneFrame == Time.frameCount
                && s_goneActiveScene == SceneManager.GetActiveScene())
            {
                return s_instance;
            }

            return null;
        }
    }

    private void Awake()
    {
        Register();
        onAwake();
    }

    private void OnEnable()
    {
        Register();
    }

    private void OnDestroy()
    {
        // The reference is kept (it now compares equal to null) for the teardown; see Instance.
        if (ReferenceEquals(s_instance, this))
        {
            s_goneFrame = Time.frameCount;
            s_goneActiveScene = SceneManager.GetActiveScene();
        }

        SingletonOnDestroy();
    }

    private void OnApplicationQuit()
    {
        s_isQuitting = true;
    }

    /// <summary>
    /// Called from Awake, after the object registered as Instance.
    /// </summary>
    protected virtual void onAwake()
    {
    }

    /// <summary>
    /// Called from OnDestroy.
    /// </summary>
    protected virtual void SingletonOnDestroy()
    {
    }

    private void Register()
    {
        s_instance = this as T;
    }
}
