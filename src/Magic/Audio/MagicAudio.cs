using System;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays sound events through the audio engine.
/// </summary>
public static class MagicAudio
{
    /// <summary>Plays a set event once, not placed in the world.</summary>
    public static void SendGlobalEventOneShot(EventReference eventReference)
    {
        if (!eventReference.IsNull)
        {
            RuntimeManager.PlayOneShot(eventReference);
        }
    }

    /// <summary>Plays an event once, following the target.</summary>
    public static void PlayOneShotAttached(Guid eventGuid, GameObject target)
    {
        RuntimeManager.PlayOneShotAttached(eventGuid, target);
    }
}
