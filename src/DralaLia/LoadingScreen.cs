using System;
using System.Collections;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

namespace DralaLia
{
  public class LoadingScreen : SingletonNoEdit<LoadingScreen>
  {
    /// <summary>
    /// To fade the loading screen (if it's a prefab with a UIModule), use the global UIParams fade duration or override it with <overrideTime, and enable overrideDefaultFadeoutTime
    /// </summary>
    public bool overrideDefaultFadeoutTime = false;
    /// <summary>
    /// Override duration of loading screen
    /// To fade the loading screen (if it's a prefab with a UIModule), use the global UIParams fade duration or override it with overrideTime, and enable overrideDefaultFadeoutTime
    /// </summary>
    public float overrideTime = 0f;
    /// <summary>
    /// If true, will fade in and fade out the loading screen (if it's a prefab with a UIModule), use the global UIParams fade duration or override it with fadeOutTime
    /// </summary>
    public bool doTransitionFade = true;
    public float fadeOutTime = 3f;
    /// <summary>
    /// The params for loading screen's prefab, with the corresponding prefab and the minimum display duration corresponding to the prefab
    /// </summary>
    public LoadingScreenParam[] loadingScreenParam;


    /// <summary>
    /// If true, will override the NEXT loading screen (only once)
    /// </summary>
    [NonSerialized, HideInInspector] 
    public bool overrideNextLoading = false;

    protected Coroutine showProcess;
    /// <summary>
    /// If not null, the coroutine that will call Hide() in one second
    /// </summary>
    protected Coroutine willHideSoonProcess;
    protected GameObject instantiatedPrefab;
    protected PooledObject instantiatePool;
    protected UIModule instantiateUIModule;
    protected Transform instantiatedObjectsHolder;
    protected float currentMinimumTime = 0f;
    protected float timeSinceStartedLoading = 0f;
    bool isHiden = true;

    public override void Awake()
    {
      base.Awake();
    }

    void OnEnable()
    {
      EventManager.AddListener(EventKeyUI.LoadingShow, HideInOneSecond);
    }

    void OnDisable()
    {
      EventManager.RemoveListener(EventKeyUI.LoadingShow, HideInOneSecond);
    }

    public void Show(int index = 0)
    {
      if (isHiden)
      {
        overrideNextLoading = false;
        timeSinceStartedLoading = 0f;
        currentMinimumTime = 0f;
        if (willHideSoonProcess != null)
        {
          // BUG : if HideInOneSecond is called, but the object is show by something else, automatically the LoadingScreen will be hide...
          StopCoroutine(willHideSoonProcess);
        }
        isHiden = false;
        gameObject.SetActive(true);
        if (loadingScreenParam[index].objectToInstantiate != null)
        {
          instantiatedPrefab = Instantiate(loadingScreenParam[index].objectToInstantiate, -Vector2.one * 3000,
            Quaternion.identity);

          instantiateUIModule = instantiatedPrefab.GetComponent<UIModule>();

          currentMinimumTime = loadingScreenParam[index].minimunDisplayDuration;

          if (instantiateUIModule)
          {
            instantiatedPrefab.SetActive(false);
            instantiateUIModule.DisplayUI(false);
          }

          Invoke(nameof(ActivateInstantiated), UIParams.Instance.defaultFadeDurationTransition);
        }

        ToDoAfterShow();
      }
    }

    protected virtual void ToDoAfterShow()
    {
    }

    public void ForceInstantHide()
    {
      isHiden = true;
      if (instantiateUIModule)
      {
        instantiateUIModule.HideUI();
        ToDoBeforeDesactivateInstantiated();
        DesactivateInstantiated();
      }
    }

    public void Hide()
    {
      if (!isHiden)
      {
        isHiden = true;

        if (instantiatedPrefab)
        {
          // If instantiated objet has UIModule
          if (instantiateUIModule)
          {
            instantiateUIModule.HideUI();
            Invoke(nameof(DesactivateInstantiated), overrideDefaultFadeoutTime ? overrideTime : UIParams.Instance.defaultFadeDurationTransition * 1.5f);
          }
          // Else
          else
          {
            ToDoBeforeDesactivateInstantiated();
            if (doTransitionFade)
            {
              Invoke(nameof(DesactivateInstantiated),
                overrideDefaultFadeoutTime ? overrideTime : UIParams.Instance.defaultFadeDurationTransition * 1.5f);
            }
            else
            {
              DesactivateInstantiated();
            }
          }
        }
        else
        {
          EventManager.SendMessage(EventKeyUI.HideLoadingScreen, false);
        }
      }
    }

    /// <summary>
    /// Will call Hide in <fadeOutTime> seconds
    /// </summary>
    void HideInOneSecond(object param = null)
    {
      if (doTransitionFade)
      {
        FadeTransitionManager.singleton.DoFadeOutThenIn(3.5f);
      }
      willHideSoonProcess = StartCoroutine(HideInSeconds(fadeOutTime));
    }

    /// <summary>
    /// Will call Hide in <fadeOutTime> seconds (UNSCALED)
    /// </summary>
    IEnumerator HideInSeconds(float time)
    {
      while (timeSinceStartedLoading < currentMinimumTime) 
      { 
        yield return null;
      }
      yield return new WaitForSecondsRealtime(time);
      Hide();
    }

    protected void ActivateInstantiated()
    {
      if (MenuManager.singleton)
      {
        MenuManager.singleton.HideCurrentMenu();
      }

      ToDoWhenActivateInstantiated();
    }

    protected virtual void ToDoWhenActivateInstantiated()
    {

    }

    void DesactivateInstantiated()
    {
      var instantiatedToHide = instantiatedPrefab;

      EventManager.SendMessage(EventKeyUI.HideLoadingScreen, false);

      MagicUtility.RunAfter(() =>
      {
      if (instantiatedToHide)
        {
          instantiatedToHide.SetActive(false);
          ToDoWhenDesactivateInstantiated(instantiatedToHide);
          MagicGameObject.Destroy(instantiatedToHide, false);
        }
      }, 0.33f, true, "");
    }

    protected virtual void ToDoBeforeDesactivateInstantiated()
    {

    }

    protected virtual void ToDoWhenDesactivateInstantiated(GameObject instantiatedToHide)
    {

    }

    public void OverrideNextLoading()
    {
      overrideNextLoading = true;
    }

   public void Update()
   {
    if (!isHiden)
    {
      timeSinceStartedLoading += Time.deltaTime;
    }
   }


    [Serializable]
    public class LoadingScreenParam
    {
      /// <summary>
      /// Prefab of the loading screen
      /// </summary>
      public GameObject objectToInstantiate;
      /// <summary>
      /// The minimum display duration of the corresponding <objectToInstantiate>
      /// </summary>
      public float minimunDisplayDuration;
    }

    [Serializable]
    public class ChangeLoadingScreenParam
    {
      /// <summary>
      /// If true, the instantiated object will FadeIn (UIModule only)
      /// </summary>
      public bool unFadeAfterInstantiate;
      /// <summary>
      /// If true, use <newObjectToInstantiate> as the CURRENT prefab to instantiate
      /// </summary>
      public bool changeObjectToInstantiate;
      public GameObject newObjectToInstantiate;

      public float minimunLoadingScreenDuration;
    }
  }
}
