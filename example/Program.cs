/*
 * The start: it plays the host's part for the UI scripts. It makes the scene objects and assets
 * that the components expect, runs frames through the stand-in engine and prints what the UI shows.
 */
using System;
using DralaLia;
using I2.Loc;
using Magic.Packages.MagicLoading.Runtime.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // The assets that the scripts load: settings, menu sounds and a language source.
        Host.AddResource(nameof(UIParams), ScriptableObject.CreateInstance<UIParams>());
        // Registered under the type's name, since AudioEvtList.Instance loads it with
        // Resources.Load by that name.
        Host.AddResource(nameof(AudioEvtList), ScriptableObject.CreateInstance<AudioEvtList>());
        // The header row names the languages, and each later row gives one term followed by its
        // text in each language, in the header's order.
        LocalizationManager.LoadCsv(
            "Key,English,French\n" +
            "Menu/Title,Main menu,Menu principal\n" +
            "Confirm/Title,Quit the game?,Quitter le jeu ?\n" +
            "Confirm/Description,Unsaved progress is lost.,La progression non sauvegardée est perdue.\n");
        // English is selected before any Localize component exists, so the title made below starts
        // out in English.
        LocalizationManager.CurrentLanguage = "English";

        // The scene: event system, input manager, coroutine runner and UI module manager.
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Rewired Input Manager", typeof(Rewired.InputManager));
        // Its Awake sets MagicLibCoroutineHandler.singleton, so PoolManager's OnPrePool coroutines
        // run on this object and the getter does not make one of its own.
        new GameObject("Coroutines", typeof(MagicLibCoroutineHandler));
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // Made inactive so that the UIModuleManager added next does not wake before its
        // preInstantiateModuleList is set; SetActive(true) then wakes it with an empty list.
        GameObject moduleManager = Make("UIModuleManager", canvas, false);
        moduleManager.AddComponent<UIModuleManager>().preInstantiateModuleList = new UIModuleManager.UIModuleInfo[0];
        moduleManager.SetActive(true);
        MenuManager menuManager = new GameObject("MenuManager").AddComponent<MenuManager>();

        // Two menus with buttons, shown through MenuManager.
        GameObject mainMenu = Menu("MainMenu", canvas, "Play", "Options");
        GameObject optionsMenu = Menu("OptionsMenu", canvas, "Back");
        // Each ShowMenu or ShowLastMenu is followed by one Host.Frame, so anything those calls
        // leave for the next frame has run before PrintMenus reads the menu states and the
        // selected object.
        menuManager.ShowMenu(mainMenu);
        Host.Frame();
        PrintMenus(mainMenu, optionsMenu);
        menuManager.ShowMenu(optionsMenu);
        Host.Frame();
        PrintMenus(mainMenu, optionsMenu);
        menuManager.ShowLastMenu();
        Host.Frame();
        PrintMenus(mainMenu, optionsMenu);

        // A translated title, in both languages.
        GameObject title = Make("Title", canvas, true, typeof(Text), typeof(Localize));
        title.GetComponent<Localize>().Term = "Menu/Title";
        Console.WriteLine($"Title (English): {title.GetComponent<Text>().text}");
        LocalizationManager.CurrentLanguage = "French";
        Console.WriteLine($"Title (French): {title.GetComponent<Text>().text}");
        // English is restored so that the confirm window below shows its English terms.
        LocalizationManager.CurrentLanguage = "English";

        // A progress bar that eases a loss, and a counter.
        GameObject barObject = Make("LifeBar", canvas, false);
        ProgressBarUI bar = barObject.AddComponent<ProgressBarUI>();
        bar.progressBarRectTransform = Bar("Fill", barObject.transform);
        bar.transitionFillBarRectTransform = Bar("Transition", barObject.transform);
        bar.textToFill = Make("Text", barObject.transform, true, typeof(Text)).GetComponent<Text>();
        barObject.SetActive(true);
        bar.InitProgressBar(100);
        bar.ApplyNewProgressRatio(1f, true, true);
        bar.ApplyNewProgressRatio(0.38f);
        bar.UpdateValues(38, 100);
        // Read straight after the drop to 38, before any frame runs; the second print below comes
        // after 0.5 s of frames, so the two transition widths can be compared.
        Console.WriteLine($"Life bar: {bar.textToFill.text}, fill {bar.progressBarRectTransform.sizeDelta.x}, transition {bar.transitionFillBarRectTransform.sizeDelta.x}");
        Host.RunFor(0.5f, 0.1f);
        Console.WriteLine($"Life bar after 0.5 s: transition {bar.transitionFillBarRectTransform.sizeDelta.x}");

        // The object is active, so CounterUI wakes at once, before its text and Suffix are
        // assigned below.
        CounterUI counter = Make("Counter", canvas, true, typeof(Text)).AddComponent<CounterUI>();
        counter.text = counter.GetComponent<Text>();
        counter.Suffix = " coins";
        counter.Increment();
        counter.Increment();
        counter.Increment();
        Console.WriteLine($"Counter: {counter.text.text}");

        // A confirm window made from a MagicAsset, answered by a press of the Return key.
        Addressables.Register("confirm-window", ConfirmWindowPrefab());
        ConfirmWindow window = ConfirmWindow.InstantiateConfirmWindow(new MagicAsset("confirm-window"), canvas,
            ConfirmWindow.ConfirmWindowType.ConfirmAndCancel,
            () => Console.WriteLine("Confirm window: confirmed"),
            () => Console.WriteLine("Confirm window: cancelled"));
        window.SetText("Confirm/Title", "Confirm/Description");
        window.DisplayUI();
        Host.RunFor(0.2f, 0.1f);
        Console.WriteLine($"Confirm window: \"{window.titleText.text}\" / \"{window.descriptionText.text}\", alpha {window.CanvasGroup.alpha}");
        // Return is held for a single Host.Frame and then released, so it counts as one press. The
        // 0.6 s of frames that follow run before activeSelf is read.
        Input.SetKey(KeyCode.Return, true);
        Host.Frame();
        Input.SetKey(KeyCode.Return, false);
        Host.RunFor(0.6f, 0.1f);
        Console.WriteLine($"Confirm window active after the key press: {window.gameObject.activeSelf}");
    }

    /// <summary>
    /// The object is deactivated before its parent is set and its components added, so an inactive
    /// object's components do not wake until it is activated. SetParent with false keeps its local
    /// position rather than its world position.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool active, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(active);
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>
    /// The menu is created hidden, while its buttons are active. Each button is named by its label
    /// and gets an Image and a Button.
    /// </summary>
    static GameObject Menu(string name, Transform parent, params string[] buttons)
    {
        GameObject menu = Make(name, parent, false);
        foreach (string button in buttons)
        {
            Make(button, menu.transform, true, typeof(Image), typeof(Button));
        }
        return menu;
    }

    static RectTransform Bar(string name, Transform parent)
    {
        // The cast always holds, because Make creates every object with a RectTransform. The 200
        // by 20 size is the full width that the printed bar widths can be compared with.
        var rect = (RectTransform)Make(name, parent, true, typeof(Image)).transform;
        rect.sizeDelta = new Vector2(200, 20);
        return rect;
    }

    static void PrintMenus(params GameObject[] menus)
    {
        foreach (GameObject menu in menus)
        {
            Console.Write($"{menu.name} {(menu.activeSelf ? "shown" : "hidden")}; ");
        }
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        // The engine's bool test also treats a destroyed selection as nothing.
        Console.WriteLine($"selected: {(selected ? selected.name : "nothing")}");
    }

    static GameObject ConfirmWindowPrefab()
    {
        GameObject prefab = Host.CreatePrefab("ConfirmWindow", typeof(RectTransform));
        ConfirmWindow window = prefab.AddComponent<ConfirmWindow>();
        // The children are made active, and the window's fields point at them. Instantiate remaps
        // these references, so each instance uses its own children.
        window.background = Make("Background", prefab.transform, true, typeof(Image)).GetComponent<Image>();
        window.titleText = Make("Title", prefab.transform, true, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<TextMeshProUGUI>();
        window.descriptionText = Make("Description", prefab.transform, true, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<TextMeshProUGUI>();
        window.confirmButton = Make("Confirm", prefab.transform, true, typeof(Image), typeof(Button));
        window.cancelButton = Make("Cancel", prefab.transform, true, typeof(Image), typeof(Button));
        return prefab;
    }
}
