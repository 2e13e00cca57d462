/*
 * Constructs the whole phone UI and its managers in code and hands that build to the runtime as
 * the scene to load. Start resets the runtime, sets the data folder and passes Build to
 * Runtime.Load. Build creates a ServerLocator root with manager children, a Canvas holding the
 * home page, status bar, app windows, chat container, photo overlay and lock screen, and two more
 * roots. Serialized fields, private ones included, are filled by reflection through Set; prefabs
 * come from builder delegates; and button behavior is wired as persistent listeners. The locator's
 * references are assigned last, once everything they point to exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the phone scene in code as the Unity scene holds it: the objects, their serialized
/// fields, the prefabs, the data assets and the button wiring that the scene's persistent calls
/// make. Art is named blank placeholders.
/// </summary>
public static class SceneBuilder
{
    /// <summary>Forgets any earlier scene, points the data folder at dataPath and loads the scene.</summary>
    public static void Start(string dataPath)
    {
        Runtime.Reset();
        // The data path is set before Load, so code that runs during loading reads the new folder.
        Application.persistentDataPath = dataPath;
        Runtime.Load(Build);
    }

    #region Helpers
    /// <summary>
    /// Parenting with worldPositionStays false keeps the default local transform. The active flag
    /// is applied after parenting, and an inactive parent still hides an active child through
    /// activeInHierarchy.
    /// </summary>
    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>Sets a serialized field, public or private, by name.</summary>
    static void Set(object target, string field, object value)
    {
        // Base types are walked because GetField with NonPublic does not return private fields
        // declared on a base class; the most derived match wins. An unknown name throws
        // MissingFieldException, so a mistyped field name fails the build instead of leaving the
        // field unset.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>
    /// The component is added first, and then each (field, value) pair is set through Set in the
    /// order given.
    /// </summary>
    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component, new()
    {
        var c = go.AddComponent<T>();
        foreach (var (field, value) in fields)
            Set(c, field, value);
        return c;
    }

    /// <summary>
    /// Placeholder art is a sprite with only a name, and that name is what Print shows in brackets.
    /// </summary>
    static Sprite Art(string name) => new Sprite { name = name };

    static Image Img(string name, Transform parent, string sprite = null)
    {
        var image = Obj(name, parent).AddComponent<Image>();
        image.sprite = sprite == null ? null : Art(sprite);
        return image;
    }

    static TextMeshProUGUI Txt(string name, Transform parent, string text = "")
    {
        var label = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Every button gets an Image. A handler, when one is given, is added as a persistent listener;
    /// otherwise the button starts with no click behavior.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction click = null)
    {
        var go = Obj(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        if (click != null)
            button.onClick.AddPersistentListener(click);
        return button;
    }

    static Transform Prefab(Func<GameObject> build) => GameObject.Prefab(build).transform;

    /// <summary>
    /// The path is relative to the application's base directory, and File.ReadAllText throws if the
    /// file is absent.
    /// </summary>
    internal static TextAsset Load(string file) => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));
    #endregion

    static void Build()
    {
        var locatorGO = Obj("ServerLocator", null);
        var canvasGO = Obj("Canvas", null);
        var canvas = canvasGO.AddComponent<Canvas>();
        var c = canvasGO.transform;

        // Data assets
        var data = new Data();

        // Managers, children of the locator
        var audio = Add<AudioManager>(Obj("AudioManager", locatorGO.transform), ("sounds",
            new[] { "msg", "popup", "alert", "clockTicking", "sudden", "shutter" }
                .Select(n => new Sound { name = n, clip = new AudioClip { name = n } }).ToArray()));
        Add<GalleryRegistry>(Obj("GalleryRegistry", locatorGO.transform), ("allItems", data.items));
        var galleryManager = Add<GalleryManager>(Obj("GalleryManager", locatorGO.transform));
        // The default route id names route1, the Mia route built in Data.
        Add<RouteRegistry>(Obj("RouteRegistry", locatorGO.transform), ("routes", data.routes), ("DefaultRouteId", "route1"));
        Add<BacklogManager>(Obj("BacklogManager", locatorGO.transform));
        var chatManager = Add<ChatManager>(Obj("ChatManager", locatorGO.transform));
        // The ServerLocator component goes on its object only after all six manager children
        // exist.
        var locator = locatorGO.AddComponent<ServerLocator>();

        // Home page
        var homeGO = Obj("Home", c);
        var home = homeGO.AddComponent<HomePageManager>();
        var wallpaper = Img("Wallpaper", homeGO.transform);
        var icons = Obj("Icons", homeGO.transform).transform;
        var appNames = new[] { "Messenger", "Gallery", "SMG", "Settings", "Camera", "Credits" };
        for (int i = 0; i < appNames.Length; i++)
        {
            // index copies i so each icon's lambda keeps its own value. The for loop shares one i
            // across iterations, so capturing it directly would make every icon pass 6.
            int index = i;
            Btn(appNames[i] + "Icon", icons, () => home.SetMenuToggleOn(index));
        }
        var link = Btn("LinkButton", homeGO.transform, () => home.OpenURL("https://example.org/phone-chat"));
        var popupButton = Btn("PopupButton", homeGO.transform);
        // The popup button is made without a handler because its handler lives on a
        // CallGenericPopup that has to be added to the same object first.
        var popupCaller = Add<CallGenericPopup>(popupButton.gameObject, ("TextToPopup", "Nothing new today"),
            ("LocalPositionOffset", new Vector2(0, 40)));
        popupButton.onClick.AddPersistentListener(popupCaller.CallPopup);

        var statusBar = Obj("StatusBar", c).transform;
        var clock = Obj("Clock", statusBar);
        clock.AddComponent<TextMeshProUGUI>();
        var cornerClock = clock.AddComponent<Clock>();
        Btn("HomeButton", statusBar, home.HomeButton);

        // App windows
        AppAnimation App(string name, out GameObject window)
        {
            // Each app window is a Toggle with an AppAnimation. Turning the toggle on activates
            // the window before ToggleMenu runs, while turning it off only calls ToggleMenu.
            window = Obj(name, c);
            var toggle = window.AddComponent<Toggle>();
            var anim = Add<AppAnimation>(window, ("toggle", toggle));
            // go copies the out parameter window, because a lambda cannot capture an out
            // parameter.
            var go = window;
            toggle.onValueChanged.AddPersistentListener(on =>
            {
                if (on)
                    go.SetActive(true);
                anim.ToggleMenu();
            });
            return anim;
        }

        // Messenger
        var messengerAnim = App("Messenger", out var messenger);
        var contactsGO = Obj("Contacts", messenger.transform);
        var contactList = Obj("ContactList", contactsGO.transform).transform;
        // The prefab is built once by this delegate, and ContactsPanel gets its ContactUI with all
        // six fields set, including the unread marker, which starts inactive.
        var contactPrefab = Prefab(() =>
        {
            var go = new GameObject("Contact");
            var button = go.AddComponent<Button>();
            var group = go.AddComponent<CanvasGroup>();
            var ui = go.AddComponent<ContactUI>();
            Set(ui, "avatar", Img("Avatar", go.transform));
            Set(ui, "nameText", Txt("Name", go.transform));
            Set(ui, "lastMessageText", Txt("LastMessage", go.transform));
            Set(ui, "unreadIndicator", Obj("Unread", go.transform, false));
            Set(ui, "canvasGroup", group);
            Set(ui, "button", button);
            return go;
        });
        var contactsPanel = Add<ContactsPanel>(contactsGO, ("contentRoot", contactList),
            ("contactPrefab", contactPrefab.GetComponent<ContactUI>()));

        // Gallery
        var galleryAnim = App("Gallery", out var gallery);
        // This second listener, added after App's own, fills the global grid whenever the Gallery
        // window is turned on.
        gallery.GetComponent<Toggle>().onValueChanged.AddPersistentListener(on =>
        {
            if (on)
                galleryManager.ShowGlobalGallery();
        });
        var globalGrid = Obj("GalleryGrid", gallery.transform).transform;

        // SMG
        var smgAnim = App("SMG", out var smgGO);
        var smg = smgGO.AddComponent<SMGManager>();
        var pages = Obj("Pages", smgGO.transform);
        var cardsPage = Obj("Cards", pages.transform);
        // The route prompt starts inactive. Cancel only hides it, and Confirm gets no handler
        // here; instead the same Confirm button is handed to every card as PromptButton.
        var prompt = Obj("RoutePrompt", smgGO.transform, false);
        Txt("PromptText", prompt.transform, "Start this assignment?");
        var promptConfirm = Btn("Confirm", prompt.transform);
        Btn("Cancel", prompt.transform, () => prompt.SetActive(false));

        var cards = new List<HeroineSMGCard>();
        // There is one card per non-tutorial route, so route0 gets none, and each card is named
        // after its route id, for example Card_route1.
        foreach (var route in data.routes.Where(r => !r.isTutorial))
        {
            var cardGO = Obj("Card_" + route.routeId, cardsPage.transform);
            Txt("RouteName", cardGO.transform, route.routeName);
            var portrait = Img("Portrait", cardGO.transform);
            var card = cardGO.AddComponent<HeroineSMGCard>();
            // The card component exists before NextPicture and RouteButton are made, so their
            // listeners can point at its methods.
            var next = Btn("NextPicture", cardGO.transform, card.IterateSprite);
            var routeButton = Btn("RouteButton", cardGO.transform, card.RouteActivationButton);
            Set(card, "routeId", route.routeId);
            Set(card, "SmgImage", portrait);
            // Each card gets three stage sprites named from the heroine id, for example mia_stage1
            // through mia_stage3.
            Set(card, "SmgSprites", Enumerable.Range(1, 3).Select(i => Art($"{route.heroineId}_stage{i}")).ToArray());
            Set(card, "IterateSpriteButton", next.gameObject);
            Set(card, "GalleryButton", Btn("GalleryButton", cardGO.transform));
            Set(card, "GalleryUnlockCounter1", Txt("GalleryCount", cardGO.transform));
            Set(card, "EndingsButton", Btn("EndingsButton", cardGO.transform));
            Set(card, "FlowchartButton", Btn("FlowchartButton", cardGO.transform));
            Set(card, "routeActivationButton", routeButton);
            Set(card, "routeActivationButtonText", Txt("RouteButtonLabel", routeButton.transform));
            Set(card, "SMGRouteStartButtonPrompt", prompt);
            Set(card, "PromptButton", promptConfirm);
            cards.Add(card);
        }
        Btn("BackToCards", smgGO.transform, () => smg.LoadCards(cardsPage));

        GameObject Screen(string name, out Transform content, string contentName)
        {
            // Each SMG screen starts inactive under the SMG window with its own AppAnimation, a
            // content child returned through content, and a Close button that runs
            // DisableAnimation.
            var screen = Obj(name, smgGO.transform, false);
            var anim = screen.AddComponent<AppAnimation>();
            content = Obj(contentName, screen.transform).transform;
            Btn("Close", screen.transform, anim.DisableAnimation);
            return screen;
        }
        var routeGallery = Screen("RouteGallery", out var routeGrid, "RouteGalleryGrid");
        var routeGalleryCount = Txt("RouteGalleryCount", routeGallery.transform);
        var flowchart = Screen("Flowchart", out var nodes, "Nodes");
        var endings = Screen("Endings", out var endingList, "EndingList");

        // The jump panel starts hidden and carries a UIDragBlocker; its Close button, added below,
        // calls Hide.
        var jumpPanelGO = Obj("JumpPanel", smgGO.transform, false);
        jumpPanelGO.AddComponent<UIDragBlocker>();
        var jumpList = Obj("JumpList", jumpPanelGO.transform).transform;
        var jumpPrefab = Prefab(() =>
        {
            var go = new GameObject("JumpPoint");
            var background = go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            var item = go.AddComponent<JumpPointItem>();
            Set(item, "backgroundImage", background);
            Set(item, "Name", Txt("Name", go.transform));
            Set(item, "Date", Txt("Date", go.transform));
            Set(item, "FirstMessage", Txt("FirstMessage", go.transform));
            Set(item, "button", button);
            Set(item, "patreonLock", Obj("PatreonLock", go.transform, false));
            Set(item, "cover", Img("Cover", go.transform, "locked").gameObject);
            return go;
        });
        var jumpPanel = Add<NodeJumpPanel>(jumpPanelGO, ("contentRoot", jumpList), ("itemPrefab", jumpPrefab.GetComponent<JumpPointItem>()));
        Btn("Close", jumpPanelGO.transform, jumpPanel.Hide);

        var nodePrefab = Prefab(() =>
        {
            var go = new GameObject("Node");
            var background = go.AddComponent<Image>();
            var view = go.AddComponent<ProgNodeView>();
            go.AddComponent<Button>().onClick.AddPersistentListener(view.OnClick);
            // Node prefabs are fixed at 80 by 60, and line prefabs below at 10 by 4.
            go.transform.sizeDelta = new Vector2(80, 60);
            Set(view, "image", Img("Icon", go.transform));
            Set(view, "backgroundImage", background);
            Set(view, "titleText", Txt("Title", go.transform));
            Set(view, "cover", Img("Cover", go.transform, "locked").gameObject);
            var patreon = Obj("PatreonLock", go.transform, false);
            Txt("PatreonText", patreon.transform, "Patrons only");
            Set(view, "patreonLock", patreon);
            Set(view, "patreonColor", new Color(0.9f, 0.4f, 0.2f));
            return go;
        });
        var linePrefab = Prefab(() =>
        {
            var go = new GameObject("Line");
            go.AddComponent<Image>();
            go.transform.sizeDelta = new Vector2(10, 4);
            return go;
        });
        var endingPrefab = Prefab(() =>
        {
            var go = new GameObject("Ending");
            var item = go.AddComponent<EndingItem>();
            Set(item, "endingBGImage", go.AddComponent<Image>());
            Set(item, "endingImage", Img("EndingImage", go.transform));
            Set(item, "endingName", Txt("EndingName", go.transform));
            Set(item, "patreonMark", Obj("PatreonMark", go.transform, false));
            Set(item, "LockedEndingSprite", Art("ending_locked"));
            return go;
        });

        // The SMG manager gets its three screens, the cards page container, the flowchart and
        // ending prefabs and containers, the card list and the prompt, all of which exist by this
        // point.
        Set(smg, "SMGalleryGO", routeGallery);
        Set(smg, "ProgScreenGO", flowchart);
        Set(smg, "EndingScreenGO", endings);
        Set(smg, "MainApp", pages);
        Set(smg, "progNodeContainer", nodes);
        Set(smg, "progNodePrefab", nodePrefab.GetComponent<ProgNodeView>());
        Set(smg, "nodeJumpPanel", jumpPanel);
        Set(smg, "linePrefab", linePrefab);
        Set(smg, "endingContainer", endingList);
        Set(smg, "endingItemPrefab", endingPrefab.GetComponent<EndingItem>());
        Set(smg, "HeroineCards", cards);
        Set(smg, "HeroineRoutePrompt", prompt);
        Set(smg, "GalleryUnlockCounter", routeGalleryCount);

        // Gallery item prefab, used by the global and the route gallery
        var galleryItemPrefab = Prefab(() =>
        {
            var go = new GameObject("GalleryItem");
            var item = go.AddComponent<GalleryItem>();
            go.AddComponent<Button>().onClick.AddPersistentListener(item.GoFullScreen);
            Set(item, "galleryImage", Img("Image", go.transform));
            return go;
        });
        // One item prefab and one pair of locked placeholder sprites serve both grids: the global
        // grid in the Gallery window and the route grid in the RouteGallery screen.
        Set(galleryManager, "globalGalleryContentRoot", globalGrid);
        Set(galleryManager, "routeGalleryContentRoot", routeGrid);
        Set(galleryManager, "galleryItemPrefab", galleryItemPrefab.GetComponent<GalleryItem>());
        Set(galleryManager, "lockedPlaceholderSprite", Art("locked"));
        Set(galleryManager, "patreonLockedPlaceholderSprite", Art("patreon_locked"));

        // Settings
        App("Settings", out var settingsGO);
        // The Settings component sits on the Settings window itself, and each slider change calls
        // SetSFXVolume directly.
        var settings = settingsGO.AddComponent<Settings>();
        var slider = Obj("Volume", settingsGO.transform).AddComponent<Slider>();
        slider.onValueChanged.AddPersistentListener(settings.SetSFXVolume);
        Toggle SettingToggle(string name) => Obj(name, settingsGO.transform).AddComponent<Toggle>();
        Set(settings, "SFXVolumeSlider", slider);
        Set(settings, "SkipPlayerInputToggle", SettingToggle("SkipPlayerInput"));
        Set(settings, "SkipCameraInputToggle", SettingToggle("SkipCameraInput"));
        Set(settings, "SkipAfterChoiceToggle", SettingToggle("SkipAfterChoice"));
        // disableList holds the home page's link button and popup button.
        Set(settings, "disableList", new List<GameObject> { link.gameObject, popupButton.gameObject });

        // The reset panel and the confirmation popup start inactive. No only hides the popup, and
        // Yes gets no handler here; it is passed to ConfirmationPopup as its confirm button.
        var resetPanelGO = Obj("ResetPanel", settingsGO.transform, false);
        var confirmGO = Obj("ConfirmPopup", settingsGO.transform, false);
        var confirm = Add<ConfirmationPopup>(confirmGO, ("messageText", Txt("ConfirmText", confirmGO.transform)),
            ("confirmButton", Btn("Yes", confirmGO.transform)));
        Btn("No", confirmGO.transform, () => confirmGO.SetActive(false));
        var heroineResetPrefab = Prefab(() =>
        {
            var go = new GameObject("HeroineReset");
            var image = go.AddComponent<Image>();
            Add<HeroineResetButton>(go, ("portrait", image), ("button", go.AddComponent<Button>()));
            return go;
        });
        var resetPanel = Add<ResetRoutePanel>(resetPanelGO, ("buttonContainer", Obj("HeroineList", resetPanelGO.transform).transform),
            ("buttonPrefab", heroineResetPrefab.GetComponent<HeroineResetButton>()), ("confirmationPopup", confirm));
        Btn("Close", resetPanelGO.transform, resetPanel.Close);
        Btn("ResetRouteButton", settingsGO.transform, resetPanel.Open);
        Btn("ResetCurrentButton", settingsGO.transform, settings.ResetCurrrentRoute);
        Btn("FullResetButton", settingsGO.transform, settings.FullReset);
        Btn("SimButton", settingsGO.transform, settings.OnEnableSim);

        // Camera
        App("Camera", out var cameraGO);
        // The camera is given the Messenger window's toggle as chatsToggle.
        var phoneCamera = Add<PhoneCamera>(cameraGO, ("GalleryPreview", Img("Preview", cameraGO.transform)),
            ("CameraShotImage", Img("Shot", cameraGO.transform)), ("chatsToggle", messenger.GetComponent<Toggle>()));
        Btn("Shutter", cameraGO.transform, phoneCamera.ShootCamera);

        // Credits
        App("Credits", out var creditsGO);
        var creditsList = Obj("CreditsList", creditsGO.transform).transform;
        // Credit headers and name lines are bare text prefabs, and only the name line has a fixed
        // size of 300 by 40.
        var header = Prefab(() =>
        {
            var go = new GameObject("Header");
            go.AddComponent<TextMeshProUGUI>();
            return go;
        });
        var nameLine = Prefab(() =>
        {
            var go = new GameObject("Name");
            go.AddComponent<TextMeshProUGUI>();
            go.transform.sizeDelta = new Vector2(300, 40);
            return go;
        });
        Add<CreditsLoader>(creditsGO, ("contentParent", creditsList), ("headerPrefab", header.gameObject), ("namePrefab", nameLine.gameObject));

        // This list follows the same order as appNames, which is the order of the indexes the home
        // icons pass to SetMenuToggleOn: Messenger 0 through Credits 5.
        Set(home, "AppAnimatorList", new List<AppAnimation>
        {
            messengerAnim, galleryAnim, smgAnim, settingsGO.GetComponent<AppAnimation>(),
            cameraGO.GetComponent<AppAnimation>(), creditsGO.GetComponent<AppAnimation>()
        });
        Set(home, "wallpaperImage", wallpaper);
        Set(home, "defaultWallpaper", data.defaultWallpaper);

        // Chats
        var chats = Obj("Chats", c).transform;
        // ChatManager gets the ChatHandler of the prefab built by BuildChat, along with the Chats
        // container, the contacts panel, the Messenger animation and the camera.
        var chatPrefab = Prefab(() => BuildChat(home));
        Set(chatManager, "chatPrefab", chatPrefab.GetComponent<ChatHandler>());
        Set(chatManager, "chatContainer", chats);
        Set(chatManager, "contactsPanel", contactsPanel);
        Set(chatManager, "ChatAppAnimationComponent", messengerAnim);
        Set(chatManager, "PhoneCamera", phoneCamera);

        // Full screen photo
        var overlay = Obj("FullScreen", c, false);
        // The overlay starts inactive. SetWallpaper gets the FullScreenPhoto handler first and the
        // popup listener second, in the order they are added.
        var fullScreen = overlay.AddComponent<FullScreenPhoto>();
        var setWallpaper = Btn("SetWallpaper", overlay.transform, fullScreen.SetWallpaper);
        var wallpaperPopup = Add<CallGenericPopup>(setWallpaper.gameObject, ("TextToPopup", "Wallpaper set"),
            ("LocalPositionOffset", new Vector2(0, 40)));
        setWallpaper.onClick.AddPersistentListener(wallpaperPopup.CallPopup);
        Set(fullScreen, "mainPhoto", Img("Photo", overlay.transform));
        Set(fullScreen, "HPman", home);
        Set(fullScreen, "wallpaperButton", setWallpaper.transform);
        Btn("Rotate", overlay.transform, fullScreen.FlipImage);
        Btn("Back", overlay.transform, fullScreen.ExitFullScreen);

        // Lock screen, shown at start
        var lockGO = Obj("LockScreen", c);
        // This CanvasGroup is what Visible checks, so whenever its alpha is zero the lock screen
        // and everything under it drop out of show and find. A click anywhere on it calls
        // UnlockScreen.
        lockGO.AddComponent<CanvasGroup>();
        var lockScreen = Add<LockScreen>(lockGO, ("LSClock", Txt("LockClock", lockGO.transform)), ("Day", Txt("Day", lockGO.transform)));
        lockGO.AddComponent<Button>().onClick.AddPersistentListener(lockScreen.UnlockScreen);
        Set(chatManager, "lockScreenGO", lockGO);

        // Banners
        Transform Banner(string name, bool clickable, bool picture, bool title)
        {
            // Every banner has an Image, a PopupMessage and Text, plus an optional Pic, Name and
            // OnClick button. EndingBanner has a picture and title but no button, while
            // GenericPopup and TimeSkipBanner have text only.
            return Prefab(() =>
            {
                var go = new GameObject(name);
                go.AddComponent<Image>();
                var popup = go.AddComponent<PopupMessage>();
                if (picture)
                    Set(popup, "Pic", Img("Pic", go.transform));
                if (title)
                    Set(popup, "Name", Txt("Name", go.transform));
                Set(popup, "Text", Txt("Text", go.transform));
                if (clickable)
                    go.AddComponent<Button>().onClick.AddPersistentListener(popup.OnClick);
                return go;
            });
        }

        // PhoneAnimator and QuitOnEscape are separate roots outside the canvas.
        var animatorGO = Obj("PhoneAnimator", null);
        Add<QuitGameOnKeypress>(Obj("QuitOnEscape", null));

        // The locator is filled last, once every object and prefab it refers to has been built.
        locator.FullScreenOverlay = overlay;
        locator.HPManager = home;
        locator.SMGManager = smg;
        locator.CornerClock = cornerClock;
        locator.Settings = settings;
        locator.LockScreen = lockScreen;
        locator.MainCanvas = canvas;
        locator.PopupMessagePrefab = Banner("Banner", true, true, true);
        locator.PopupAlertPrefab = Banner("AlertBanner", true, true, true);
        locator.PopupGenericPrefab = Banner("GenericPopup", false, false, false);
        locator.PopupTimeSkipPrefab = Banner("TimeSkipBanner", false, false, false);
        locator.PopupEndingPrefab = Banner("EndingBanner", false, true, true);
        locator.AC = animatorGO.AddComponent<Animator>();
    }

    /// <summary>The chat window prefab with every field ChatHandler reads.</summary>
    static GameObject BuildChat(HomePageManager home)
    {
        var go = new GameObject("Chat");
        // Chats wait parked off to the side until shown, as AppAnimation hides them.
        go.transform.localPosition = new Vector3(700, 0, 0);
        // An x of exactly 700 fails the x < 700 test in Commands' Visible, so a parked chat is
        // neither printed nor found until it moves.
        go.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        Add<AppAnimation>(go, ("HideInsteadOfDisabling", true));
        var chat = go.AddComponent<ChatHandler>();
        var t = go.transform;

        var top = Obj("TopBar", t).transform;
        Set(chat, "contactPic", Img("ContactPic", top));
        Set(chat, "contactName", Txt("ContactName", top));
        Set(chat, "homePageButton", Btn("ChatHome", top));

        var viewport = Obj("Viewport", t);
        var scroll = viewport.AddComponent<ScrollRect>();
        var window = Obj("Messages", viewport.transform);
        // The ScrollRect scrolls the Messages object, the same object ChatHandler gets as
        // ChatWindow.
        scroll.content = window.transform;
        Set(chat, "ChatWindow", window);
        Set(chat, "viewport", viewport.transform);
        Set(chat, "scrollRect", scroll);
        Set(chat, "typingIndicator", Txt("Typing", t, "typing...").gameObject);

        var choices = Obj("Choices", t);
        ChoiceButton Choice(string name)
        {
            // Each choice is a Button carrying a ChoiceButton that holds that button and a Label
            // text child.
            var button = Btn(name, choices.transform);
            return Add<ChoiceButton>(button.gameObject, ("button", button), ("label", Txt("Label", button.transform)));
        }
        Set(chat, "ChoiceUI", choices);
        Set(chat, "choiceA", Choice("ChoiceA"));
        Set(chat, "choiceB", Choice("ChoiceB"));

        var bottom = Obj("InputBar", t).transform;
        Set(chat, "inputField", Txt("Input", bottom));
        // Send, Forward and Skip call ChatHandler methods directly. Skip and CameraButton also
        // carry ButtonInteraction, and CameraButton has no click handler here.
        Btn("Send", bottom, chat.OnInputConfirm);
        Btn("Forward", bottom, chat.Forward);
        var skip = Btn("Skip", bottom, chat.Skip);
        skip.gameObject.AddComponent<ButtonInteraction>();
        Set(chat, "skipButtonImage", skip.image);
        var cam = Btn("CameraButton", bottom);
        cam.gameObject.AddComponent<ButtonInteraction>();
        Set(chat, "CamButton", cam);
        var shade = Img("CamShade", bottom);
        Set(chat, "CamShade", shade);

        Transform Bubble(string name)
        {
            // Message, MyMessage and SystemMessage all come from this builder and differ only in
            // name: an Image, a ContentSizeFitterEx and a Text child.
            return Prefab(() =>
            {
                var bubble = new GameObject(name);
                bubble.AddComponent<Image>();
                bubble.AddComponent<ContentSizeFitterEx>();
                Txt("Text", bubble.transform);
                return bubble;
            });
        }
        Transform Photo(string name)
        {
            return Prefab(() =>
            {
                var photo = new GameObject(name);
                var chatPhoto = photo.AddComponent<ChatPhoto>();
                var bubble = Obj("Bubble", photo.transform);
                var picture = Img("Picture", bubble.transform);
                // The picture sits inside a Bubble child, and clicking it calls the ChatPhoto's
                // GoFullScreen.
                picture.gameObject.AddComponent<Button>().onClick.AddPersistentListener(chatPhoto.GoFullScreen);
                chatPhoto.contentImage = picture;
                Set(chatPhoto, "bubble", bubble.transform);
                return photo;
            });
        }
        Set(chat, "msgPrefab", Bubble("Message"));
        Set(chat, "mcMsgPrefab", Bubble("MyMessage"));
        Set(chat, "systemPrefab", Bubble("SystemMessage"));
        Set(chat, "photoPrefab", Photo("Photo"));
        Set(chat, "mcPhotoPrefab", Photo("MyPhoto"));
        return go;
    }
}
