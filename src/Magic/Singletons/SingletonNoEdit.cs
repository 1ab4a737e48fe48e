using UnityEngine;

/// <summary>
/// A scene component reached through its static singleton, which its Awake sets.
/// </summary>
public class SingletonNoEdit<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T singleton;

    public virtual void Awake()
    {
        singleton = this as T;
    }
}
