using UnityEngine;

/// <summary>
/// A settings asset reached through its static Instance, loaded from Resources under the type's name
/// (the engine keeps one loaded object per asset).
/// </summary>
public class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
    public static T Instance => Resources.Load<T>(typeof(T).Name);

    public virtual void Awake()
    {
    }
}
