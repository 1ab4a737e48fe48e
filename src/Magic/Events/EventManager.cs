using System;
using System.Collections.Generic;

/// <summary>
/// Global messages by key: listeners added under a key get the parameter of every message sent under it.
/// </summary>
public static class EventManager
{
    private static readonly Dictionary<string, Action<object>> listeners = new Dictionary<string, Action<object>>();

    public static void AddListener(string key, Action<object> listener)
    {
        listeners.TryGetValue(key, out var current);
        listeners[key] = current + listener;
    }

    public static void RemoveListener(string key, Action<object> listener)
    {
        if (listeners.TryGetValue(key, out var current))
        {
            listeners[key] = current - listener;
        }
    }

    public static void SendMessage(string key, object param = null)
    {
        if (listeners.TryGetValue(key, out var current))
        {
            current?.Invoke(param);
        }
    }
}
