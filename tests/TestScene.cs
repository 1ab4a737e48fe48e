// Shared base for the tests: every test starts from an empty scene of the stand-in engine.
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestScene : IDisposable
{
    protected TestScene()
    {
        Host.Reset();
    }

    public void Dispose()
    {
        Host.Reset();
    }

    /// <summary>A live scene object with a RectTransform and the given components, under parent if one is given.</summary>
    protected static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>A live object whose components get Awake/OnEnable only once configure has set their fields, as a scene holds them.</summary>
    protected static T Build<T>(string name, Transform parent, Action<T> configure, params Type[] others) where T : Component
    {
        var go = Make(name, parent);
        go.SetActive(false);
        foreach (var type in others)
        {
            go.AddComponent(type);
        }
        var component = go.GetComponent<T>() ?? go.AddComponent<T>();
        configure(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>Registers a settings asset so that SingletonScriptableObject&lt;T&gt;.Instance finds it.</summary>
    protected static T Asset<T>() where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        Host.AddResource(typeof(T).Name, asset);
        return asset;
    }
}
