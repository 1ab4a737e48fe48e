using UnityEngine;

/// <summary>
/// A scene component reached through its static singleton, which its Awake sets.
/// The coroutine handler, having nothing to set up, is made on first use.
/// </summary>
public class SingletonMagic<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T singleton
    {
        get
        {
            if (!instance && typeof(T) == typeof(MagicLibCoroutineHandler))
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance.gameObject);
            }

            return instance;
        }
        set { instance = value; }
    }

    public virtual void Awake()
    {
        singleton = this as T;
    }
}
