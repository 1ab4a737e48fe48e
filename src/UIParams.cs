/*
 * A shared settings asset, reached through SingletonScriptableObject, that holds the default fade
 * duration and colour and the current input-visual controller set.
 */
using static DralaLia.InputVisual;

using UnityEngine;

/// <summary>
/// To configure the UI
/// </summary>
[CreateAssetMenu(menuName = "Magic/UI/UIParams", order = 1000)]
public class UIParams : SingletonScriptableObject<UIParams>
{
    /// <summary>
    /// Stays null until assigned, so readers must handle that.
    /// </summary>
    public ControllerEntry currentInputVisualControllers = null;

    public float defaultFadeDurationTransition = 0.5f;

    public Color defaultFadeColorTransition = Color.black;
}
