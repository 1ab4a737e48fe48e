// Extra menus, confirm windows, UI modules and popup portraits loaded as assets.
using System;
using System.Collections;
using System.Linq;
using DralaLia;
using I2.Loc;
using Magic.Packages.MagicLoading.Runtime.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds its own scene through the base helpers, and the base resets Host before and
/// after every test, so no test sees another's objects.
/// </summary>
public class LoadingTests : TestScene
{
    /// <summary>
    /// Counts calls to NoBundleFoundBehaviour so a test can check that the missing-asset path ran,
    /// while still running the base behaviour.
    /// </summary>
    public class ObservedMenuManager : AdditionalMenuManager
    {
        public int noBundleFound;

        protected override IEnumerator NoBundleFoundBehaviour()
        {
            noBundleFound++;
            // The count rises when the method is called, not when the returned coroutine finishes.
            return base.NoBundleFoundBehaviour();
        }
    }

    /// <summary>
    /// Set by MenuScene and read only by the additional-menu tests; the other tests leave these
    /// fields unset.
    /// </summary>
    private GameObject overlay;
    private GameObject mainMenu;
    private MenuManager menus;
    private ObservedMenuManager additional;
    private CanvasGroup menuContentPrefab;

    /// <summary>Fade overlay, main menu, event system, and an "Options" menu prefab with a sound bank.</summary>
    private void MenuScene()
    {
        // A 0.2 s fade is shorter than the first 0.25 s run in AdditionalMenuOpensByTypeThenExits,
        // so by then the overlay has faded fully in.
        Asset<UIParams>().defaultFadeDurationTransition = 0.2f;
        GameObject canvas = Make("Canvas");
        overlay = Make("Overlay", canvas.transform, typeof(CanvasGroup), typeof(Image));
        // The overlay starts transparent and inactive, so tests can check that it ends inactive
        // again whether the menu opens or fails.
        overlay.GetComponent<CanvasGroup>().alpha = 0f;
        overlay.SetActive(false);
        // Build sets these fields before the manager's Awake/OnEnable; the custom list is empty,
        // so only the default overlay is configured.
        Build<FadeTransitionManager>("Fade", null, f =>
        {
            f.defaultFadeTransition = overlay;
            f.customFadeTransitionInfo = new FadeTransitionManager.FadeTransitionInfo[0];
        });
        Make("EventSystem", null, typeof(EventSystem));
        mainMenu = Make("Main", canvas.transform);
        menus = Make("Menus", null, typeof(MenuManager)).GetComponent<MenuManager>();
        // The main menu is shown first so tests can check that opening an additional menu hides it
        // and that a failed one leaves it active.
        menus.ShowMenu(mainMenu);
        additional = Make("Additional", null, typeof(ObservedMenuManager)).GetComponent<ObservedMenuManager>();

        // The prefab's name gives the clone name "OptionsMenu(Clone)" that the tests look for.
        GameObject prefab = Host.CreatePrefab("OptionsMenu", typeof(RectTransform));
        menuContentPrefab = Make("Content", prefab.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        // The content starts at alpha 0.5 in the prefab; the creation callback later reads 0.5,
        // which places it before the menu's own fade-in.
        menuContentPrefab.alpha = 0.5f;
        AdditionalMenuUI ui = prefab.AddComponent<AdditionalMenuUI>();
        ui.menuGameObject = menuContentPrefab.gameObject;
        ui.fadeMenu = true;
        ui.fadeDuration = 0.2f;
        // The "bank" key is registered below, so the opened menu gets a "Bank(Clone)" child.
        ui.soundBankAssetReference = new AssetReference("bank");
        Addressables.Register("options", prefab);
        Addressables.Register("bank", Host.CreatePrefab("Bank"));
        // Three entries: "Options" resolves, "Broken" points at the unregistered key "missing",
        // and "Empty" has an empty key, which a test expects to change nothing.
        Asset<AdditionalMenuList>().menuList = new[]
        {
            new AdditionalMenuList.AdditionalMenuData { menuType = "Options", menuAssetReference = new AssetReference("options") },
            new AdditionalMenuList.AdditionalMenuData { menuType = "Broken", menuAssetReference = new AssetReference("missing") },
            new AdditionalMenuList.AdditionalMenuData { menuType = "Empty", menuAssetReference = new AssetReference("") }
        };
    }

    [Fact]
    public void AdditionalMenuOpensByTypeThenExits()
    {
        MenuScene();
        // -1 marks a callback that never ran, because a real alpha is never negative.
        float alphaInCallback = -1f;
        bool mainHiddenInCallback = false;
        additional.EnableAdditionalMenu("Options", toRunAfterCreation: () =>
        {
            alphaInCallback = additional.CurrentAdditionalMenu.menuGameObject.GetComponent<CanvasGroup>().alpha;
            mainHiddenInCallback = !mainMenu.activeSelf && menus.currentMenu == null;
        });
        // The flag is set at once, before any frame runs or anything loads.
        Assert.True(additional.IsInAdditionalMenu);

        // 0.25 s in 0.05 s steps passes the 0.2 s fade, so the overlay is opaque while the menu
        // clone does not exist yet.
        Host.RunFor(0.25f, 0.05f);
        Assert.Equal(1f, overlay.GetComponent<CanvasGroup>().alpha);
        Assert.Null(GameObject.Find("OptionsMenu(Clone)"));

        // The further 0.8 s lets the load finish and the menu's 0.2 s fade-in run to alpha 1.
        Host.RunFor(0.8f, 0.05f);
        AdditionalMenuUI menu = additional.CurrentAdditionalMenu;
        Assert.NotNull(menu);
        Assert.Equal("OptionsMenu(Clone)", menu.name);
        Assert.Equal(0.5f, alphaInCallback);
        Assert.True(mainHiddenInCallback);
        Assert.Equal(1f, menu.menuGameObject.GetComponent<CanvasGroup>().alpha);
        Assert.NotNull(menu.transform.Find("Bank(Clone)"));
        Assert.False(overlay.activeSelf);

        additional.ExitCurrentAdditionalMenu();
        Host.RunFor(0.2f, 0.05f);
        // `menu == null` uses Unity's overloaded equality, which is true for a destroyed object;
        // Assert.Null would see the non-null reference.
        Assert.True(menu == null);
        Assert.Null(additional.CurrentAdditionalMenu);
        Assert.False(additional.IsInAdditionalMenu);
    }

    [Fact]
    public void AdditionalMenuWithUnknownTypeOrNoAssetChangesNothing()
    {
        MenuScene();
        // An unknown type is refused at once, without any frame running.
        additional.EnableAdditionalMenu("Nope");
        Assert.False(additional.IsInAdditionalMenu);
        additional.EnableAdditionalMenu("Empty");
        // With an empty key, nothing changes even after 0.5 s: the overlay stays inactive and the
        // main menu stays shown.
        Host.RunFor(0.5f, 0.05f);
        Assert.False(additional.IsInAdditionalMenu);
        Assert.False(overlay.activeSelf);
        Assert.True(mainMenu.activeSelf);

        // Neither blocks the next menu.
        additional.EnableAdditionalMenu("Options");
        Host.RunFor(0.8f, 0.05f);
        Assert.NotNull(additional.CurrentAdditionalMenu);
    }

    [Fact]
    public void AdditionalMenuWithMissingAssetRunsNoBundleFound()
    {
        MenuScene();
        // "Broken" reaches the loader with key "missing", so the hook runs once and an error
        // naming the key is logged.
        additional.EnableAdditionalMenu("Broken");
        Host.RunFor(0.8f, 0.05f);
        Assert.Equal(1, additional.noBundleFound);
        Assert.Null(additional.CurrentAdditionalMenu);
        Assert.Contains(Debug.Messages, m => m.StartsWith("Error:") && m.Contains("missing"));
        Assert.False(additional.IsInAdditionalMenu);
        Assert.False(overlay.activeSelf);
        Assert.True(mainMenu.activeSelf);

        // After the failure the manager still opens the next menu, so the failed attempt leaves no
        // state behind.
        additional.EnableAdditionalMenu("Options");
        Host.RunFor(0.8f, 0.05f);
        Assert.NotNull(additional.CurrentAdditionalMenu);
    }

    [Fact]
    public void ConfirmWindowFromMagicAssetGoesBackToThePool()
    {
        // Registers an AudioEvtList so that its singleton Instance resolves.
        Asset<AudioEvtList>();
        Build<UIModuleManager>("Modules", null, m => m.preInstantiateModuleList = new UIModuleManager.UIModuleInfo[0]);
        GameObject prefab = Host.CreatePrefab("Confirm", typeof(RectTransform));
        GameObject cancel = Make("Cancel", prefab.transform);
        prefab.AddComponent<ConfirmWindow>().cancelButton = cancel;
        Addressables.Register("confirm", prefab);
        // Both calls to InstantiateConfirmWindow use this same MagicAsset for key "confirm".
        var asset = new MagicAsset("confirm");
        Transform canvas = Make("Canvas").transform;

        int confirmed = 0;
        // OnlyConfirm hides the cancel button; the callback counts confirms.
        ConfirmWindow window = ConfirmWindow.InstantiateConfirmWindow(asset, canvas,
            ConfirmWindow.ConfirmWindowType.OnlyConfirm, () => confirmed++);
        Assert.False(window.cancelButton.activeSelf);
        Host.Frames(2);
        window.ConfirmButtonDown();
        Host.Frames(2);
        Assert.Equal(1, confirmed);
        // After the confirm the window is inactive but not destroyed (Unity equality again), so it
        // has gone back to the pool.
        Assert.False(window.gameObject.activeSelf);
        Assert.True(window != null);

        // The same asset hands back the same pooled instance, reactivated with both actions
        // cleared, so confirming again leaves the count at 1.
        ConfirmWindow again = ConfirmWindow.InstantiateConfirmWindow(asset, canvas);
        Assert.Same(window, again);
        Assert.True(again.gameObject.activeSelf);
        Assert.Null(again.ConfirmAction);
        Assert.Null(again.CancelAction);
        again.ConfirmButtonDown();
        Assert.Equal(1, confirmed);
    }

    [Fact]
    public void UIModuleIsLoadedFromMagicAssetOnceAResourceLoaderRuns()
    {
        GameObject prefab = Host.CreatePrefab("Shop", typeof(RectTransform));
        UIModule module = prefab.AddComponent<UIModule>();
        module.moduleName = "Shop";
        // With registerModule set, the manager can find the loaded module by its moduleName
        // "Shop".
        module.registerModule = true;
        Addressables.Register("shop", prefab);
        UIModuleManager manager = Build<UIModuleManager>("Modules", null, m => m.preInstantiateModuleList = new[]
        {
            new UIModuleManager.UIModuleInfo { loadingType = UIModuleManager.UIModuleInfo.ModuleLoadType.FromAssetBundle, uiAssetReference = new MagicAsset("shop") }
        });

        // Three frames without a ResourceLoader leave the module unloaded, so loading waits until
        // a loader exists.
        Host.Frames(3);
        Assert.Null(manager.preInstantiateModuleList[0].Module);

        // Once a ResourceLoader exists, four frames are enough for the module to load, inactive
        // and registered under "Shop".
        Make("Loader", null, typeof(ResourceLoader));
        Host.Frames(4);
        UIModule loaded = manager.preInstantiateModuleList[0].Module;
        Assert.NotNull(loaded);
        Assert.Equal("shop", loaded.MyAssetReference.Guid);
        Assert.False(loaded.gameObject.activeSelf);
        Assert.Same(loaded, manager.GetModule("Shop"));

        // Displaying activates the module under the manager's transform at full alpha.
        manager.DisplayModule("Shop", true);
        Assert.True(loaded.gameObject.activeSelf);
        Assert.Same(manager.transform, loaded.transform.parent);
        Assert.Equal(1f, loaded.CanvasGroup.alpha);

        // Destroyed after hide, a pooled module goes back to the pool and leaves the manager.
        loaded.destroyAfterHide = true;
        manager.HideModule("Shop", true);
        Host.Frames(2);
        Assert.True(loaded != null);
        // The object survives (Unity equality) and its PrefabRoot's PooledObject reports released,
        // and the manager no longer lists it.
        Assert.True(loaded.PrefabRoot.GetComponent<PooledObject>().IsReleased);
        Assert.Null(manager.GetModule("Shop"));

        // Handed out again by the pool, it is registered again under the parent asked for.
        Transform canvas = Make("Canvas").transform;
        // Constructing the handle starts the instantiation, and the pool returns the same object
        // four frames later, parented under the given canvas.
        var handle = new UIModuleManager.InstantiateUIModuleHandle(new MagicAsset("shop"), canvas);
        Host.Frames(4);
        Assert.Same(loaded, handle.InstantiatedModule);
        manager.DisplayModule("Shop", true);
        Assert.True(loaded.gameObject.activeSelf);
        Assert.Same(canvas, loaded.transform.parent);
    }

    /// <summary>
    /// Set by PopUpScene so the popup tests can find where each popup was placed.
    /// </summary>
    private GameObject popUpCanvas;
    private Transform popUpTop;

    /// <summary>A popup manager with count popups, one preset position at the top, and the dialog under "Tips".</summary>
    private PopUpDialogManager PopUpScene(PopUpDialogData data, int count)
    {
        // One category, "Tips", holds the given dialog, so lookups by "Tips"/"Hello" reach it.
        Asset<PopUpDialogList>().AllDialogCategory = new[] { new PopUpDialogDataDirectory { Name = "Tips", dialogGroup = new[] { data } } };
        // The Animator lets the tests check which trigger each open and close set.
        GameObject prefab = Host.CreatePrefab("PopUp", typeof(RectTransform), typeof(Animator));
        PopUpDialogUI ui = prefab.AddComponent<PopUpDialogUI>();
        ui.animator = prefab.GetComponent<Animator>();
        ui.portrait = Make("Portrait", prefab.transform, typeof(Image)).GetComponent<Image>();
        ui.dialogText = Make("Text", prefab.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>();
        ui.openFromTopTrigger = "Top";
        ui.openFromDownTrigger = "Down";
        ui.openCustomPositionTrigger = "Custom";
        ui.closeTrigger = "Close";
        // The popup tests run 0.3 s after a close, longer than these 0.2 s, before checking that
        // the popup is inactive.
        ui.timeBeforeUnload = 0.2f;
        popUpCanvas = Make("Canvas");
        popUpTop = Make("Top", popUpCanvas.transform).transform;
        return Build<PopUpDialogManager>("PopUps", null, m =>
        {
            m.popUpHandler = popUpCanvas;
            m.popUpDialogPrefab = prefab;
            // The pool size: with 2 popups, a third open while both are in use returns -1.
            m.preInstiatePopUpPrefabCount = count;
            // Preset 0 is popUpTop with the FromTop animation, so opening at position 0 sets the
            // "Top" trigger.
            m.presetPosition = new[] { new PopUpDialogManager.PopUpPresetPosition { parentPosition = popUpTop, animationType = PopUpDialogUI.PopUpAnimationType.FromTop } };
        });
    }

    /// <summary>The "Tips/Hello" popup whose portrait is the face sprite in the catalog.</summary>
    private static PopUpDialogData Hello(out Sprite face)
    {
        face = new Sprite("face", 64, 64);
        // The sprite is registered under "face", the key the dialog's AssetReference uses.
        Addressables.Register("face", face);
        return new PopUpDialogData { name = "Hello", localizeId = "Tips/Hello", assetReference = new AssetReference("face") };
    }

    [Fact]
    public void PopUpOpensWithPortraitClosesAndReleasesIt()
    {
        var data = Hello(out Sprite face);
        PopUpDialogManager manager = PopUpScene(data, 2);

        // Returned ids: 0 for a preset open, 1 for a custom position, and -1 once both pooled
        // popups are open.
        Assert.Equal(0, manager.OpenPopUpDialog("Tips", "Hello", 0));
        Assert.Equal(1, manager.OpenPopUpDialog(data, new Vector2(10f, 20f), autoCloseAfter: 0.6f));
        Assert.Equal(-1, manager.OpenPopUpDialog(data, 0));
        // Three frames of 0.05 s let both portrait loads finish.
        Host.Frames(3, 0.05f);
        // The preset popup is the one under popUpTop; the custom one is the other popup under the
        // canvas.
        PopUpDialogUI first = popUpTop.GetChild(0).GetComponent<PopUpDialogUI>();
        PopUpDialogUI second = popUpCanvas.GetComponentsInChildren<PopUpDialogUI>().Single(p => p != first);
        Assert.True(first.Open);
        Assert.True(first.animator.IsTriggerSet("Top"));
        Assert.True(second.animator.IsTriggerSet("Custom"));
        Assert.Equal(new Vector3(10f, 20f, 0f), second.transform.localPosition);
        Assert.Same(face, first.portrait.sprite);
        Assert.Equal("Tips/Hello", first.dialogText.Term);
        Assert.Same(face, data.assetReference.Asset);

        // The first closes; the portrait stays loaded while the second shows it.
        manager.ClosePopUpDialog(0);
        // The first has closed and gone inactive, but the sprite stays loaded because the second
        // still shows it.
        Host.RunFor(0.3f, 0.05f);
        Assert.True(first.animator.IsTriggerSet("Close"));
        Assert.False(first.Open);
        Assert.False(first.gameObject.activeSelf);
        Assert.True(second.Open);
        Assert.Same(face, data.assetReference.Asset);

        // About 0.15 + 0.3 + 0.5 = 0.95 s have now passed since the second opened, past its 0.6 s
        // auto-close, so it closes and the sprite is released.
        Host.RunFor(0.5f, 0.05f);
        Assert.True(second.animator.IsTriggerSet("Close"));
        Assert.False(second.gameObject.activeSelf);
        Assert.Null(data.assetReference.Asset);
    }

    [Fact]
    public void PopUpPreloadedThenUnloadedLoadsItsPortraitAgainWhenOpened()
    {
        var data = Hello(out Sprite face);
        PopUpDialogManager manager = PopUpScene(data, 1);
        PopUpDialogList list = PopUpDialogList.Instance;
        // A ScriptableObject cannot run coroutines, so the preload runs on the manager; true marks
        // the data as preloaded.
        manager.StartCoroutine(list.EffectiveLoadDialogDatas(new[] { data }, true));
        Host.Frames(3, 0.05f);
        Assert.True(data.DataIsPreload);

        // Unloading clears the loaded asset, and the next open loads it again.
        list.UnLoadAllPreloadedData();
        Assert.Null(data.assetReference.Asset);
        manager.OpenPopUpDialog("Tips", "Hello", 0);
        Host.Frames(3, 0.05f);
        Assert.Same(face, data.assetReference.Asset);
        Assert.Same(face, popUpTop.GetChild(0).GetComponent<PopUpDialogUI>().portrait.sprite);
    }

    [Fact]
    public void PopUpWithMissingPortraitOpensWithoutOne()
    {
        // "nobody" is not registered, so the portrait load fails.
        var data = new PopUpDialogData { name = "Hello", localizeId = "Tips/Hello", assetReference = new AssetReference("nobody") };
        PopUpDialogManager manager = PopUpScene(data, 1);

        manager.OpenPopUpDialog("Tips", "Hello", 0);
        Host.Frames(3, 0.05f);
        PopUpDialogUI popUp = popUpTop.GetChild(0).GetComponent<PopUpDialogUI>();
        Assert.True(popUp.animator.IsTriggerSet("Top"));
        // The popup still opens with the "Top" trigger and no sprite, and the error names the key.
        Assert.Null(popUp.portrait.sprite);
        Assert.Contains(Debug.Messages, m => m.StartsWith("Error:") && m.Contains("nobody"));
    }

    [Fact]
    public void PopUpDialogListLookUps()
    {
        PopUpDialogList list = Asset<PopUpDialogList>();
        // a and b share the name "Hi" in different categories, so lookups must tell the two apart
        // by category.
        PopUpDialogData a = new PopUpDialogData { name = "Hi" }, b = new PopUpDialogData { name = "Hi" }, c = new PopUpDialogData { name = "Bye" };
        list.AllDialogCategory = new[]
        {
            new PopUpDialogDataDirectory { Name = "Tips", dialogGroup = new[] { a, c } },
            new PopUpDialogDataDirectory { Name = "Lore", dialogGroup = new[] { b } }
        };

        // GetDialog needs both the category and the name to match; a wrong category or an unknown
        // one gives null.
        Assert.Same(b, list.GetDialog("Lore", "Hi"));
        Assert.Null(list.GetDialog("Lore", "Bye"));
        Assert.Null(list.GetDialog("None", "Hi"));
        // GetDialogs searches every category in list order, giving a from "Tips" and then b from
        // "Lore".
        Assert.Equal(new[] { a, b }, list.GetDialogs("Hi"));
        Assert.Equal(2, list.GetDialogCount("Hi"));
        Assert.Equal(0, list.GetDialogCount("None"));
        // Twenty draws are expected to show both "Hi" dialogs and nothing else.
        var picks = Enumerable.Range(0, 20).Select(_ => list.GetRandomDialog("Hi")).Distinct().ToList();
        Assert.Equal(2, picks.Count);
        Assert.Subset(new[] { a, b }.ToHashSet(), picks.ToHashSet());
        Assert.Null(list.GetRandomDialog("None"));
    }
}
