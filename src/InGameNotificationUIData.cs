/*
 * Settings asset for in-game notifications: stack direction, scaled or unscaled time, a life
 * duration and an offset.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class InGameNotificationUIData : ScriptableObject
{
    public enum StackDirection
    {
        Downward,
        Upward
    }

    public StackDirection direction;
    public bool useUnscaledTime;
    public float notificationLifeDuration = 2f;
    public float notificationOffset = 50f;
}
