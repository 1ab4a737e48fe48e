/*
 * Sample AdditionalMenuManager that overrides each loading hook and passes straight through to the
 * base implementation. Its behaviour therefore matches the base class.
 */
#define IS_UI_DECLARED

using DralaLia;
using System.Collections;
using UnityEngine;

public class Example_AdditionalMenuManager : AdditionalMenuManager
{
    /// <summary>
    /// The base coroutine enumerator is returned as is, not wrapped or iterated here.
    /// </summary>
    protected override IEnumerator AfterInstantiatePrefabWithSuccesBehaviour()
    {
        return base.AfterInstantiatePrefabWithSuccesBehaviour();
    }

    protected override IEnumerator BeforeInstantiatePrefabBehaviour()
    {
        return base.BeforeInstantiatePrefabBehaviour();
    }

    protected override void DisableMenuBehaviour()
    {
        base.DisableMenuBehaviour();
    }

    protected override IEnumerator NoBundleFoundBehaviour()
    {
        return base.NoBundleFoundBehaviour();
    }
}
