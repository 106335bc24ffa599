using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A component of which the game keeps one instance: the one in the loaded scenes, or, when there is none,
/// one made on a new game object the first time <see cref="instance"/> is asked for. A copy that went with no other
/// left (torn down with its scene) is not replaced by a blank one until the next scene loads: meanwhile
/// <see cref="instance"/> is null, as it is for an abstract type that no loaded scene holds.
/// </summary>
/// <typeparam name="T">The deriving class itself</typeparam>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;
    private static bool _gone;
    private bool _initialized;

    static MonoSingleton()
    {
        SceneManager.sceneLoaded += (scene, mode) => _gone = false;
    }

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null && !_gone && !typeof(T).IsAbstract)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                if (_instance != null)
                {
                    _instance.Init();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// The last copy to wake becomes the instance (a scene loaded over another that holds one brings its own); a
    /// subclass that overrides this without calling it is initialised when <see cref="instance"/> is first asked for.
    /// </summary>
    protected virtual void Awake()
    {
        _instance = (T)this;
        Init();
    }

    private void Init()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        InternalInit();
    }

    private void OnDestroy()
    {
        if (_initialized)
        {
            InternalOnDestroy();
        }
        if (_instance != this && _instance != null)
        {
            return;
        }
        _instance = null;
        // A copy in another loaded scene (the next scene's, loaded before this one's went) is now the one.
        foreach (T other in FindObjectsOfType<T>())
        {
            if (other != this)
            {
                _instance = other;
                other.Init();
                break;
            }
        }
        _gone = _instance == null;
    }

    /// <summary>
    /// The subclass's own setup once it is the instance; the base class has none, so it is empty by design.
    /// </summary>
    protected virtual void InternalInit()
    {
    }

    /// <summary>
    /// The subclass's own teardown when the instance goes; empty by design, like InternalInit.
    /// </summary>
    protected virtual void InternalOnDestroy()
    {
    }
}
