/*
 * Holds five menu sound event references in one settings asset. Code reaches it through
 * AudioEvtList.Instance, which is a Resources load under the type's name.
 */
using FMODUnity;
using UnityEngine;

/// <summary>
/// The shared menu sound events.
/// </summary>
[CreateAssetMenu(menuName = "Magic/Audio/AudioEvtList", order = 1000)]
public class AudioEvtList : SingletonScriptableObject<AudioEvtList>
{
    public EventReference menu_validateLightSoundEvent;
    public EventReference menu_cancelLightSoundEvent;
    public EventReference menu_validateMediumSoundEvent;
    public EventReference menu_cancelMediumSoundEvent;
    public EventReference menu_switchOptionSoundEvent;
}
