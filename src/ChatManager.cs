/*
 * Runs an Ink story for the current route and sends its lines to one chat handler per chat id.
 * Loading a route builds a fresh Story from the route's ink asset. It then either restores the
 * saved state JSON or starts at the entry knot, and picks the active chat from the #chat tag of
 * the current stitch. ContinueChat, ContinueChatAfterChoice and RepeatChat advance or replay a
 * line, record progress and pass the text to the tag processor or the active chat. Handlers are
 * created on first use and destroyed on the next route load. While a jump is being restored,
 * progress recording is switched off.
 */
using Ink.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    RouteRegistry routeRegistry;

    /// <summary>
    /// Returns the live dictionary itself, so callers see handlers as route loads add or destroy
    /// them.
    /// </summary>
    public Dictionary<string, ChatHandler> ActiveChats => activeChats;

    public string currentActiveRoute { get; private set; }

    /// <summary>
    /// Receives story output; null from ResetCurrentStory until the next GetOrCreateChat.
    /// </summary>
    public ChatHandler activeChat { get; private set; }
    /// <summary>
    /// Changed only through NotifyChatBecameVisible and NotifyChatHidden, so one chat can receive
    /// lines while another is on screen.
    /// </summary>
    public ChatHandler visibleChat { get; private set; }

    [SerializeField] ChatHandler chatPrefab;
    [SerializeField] Transform chatContainer;

    [SerializeField] ContactsPanel contactsPanel;

    #region Bandaids for chat initialization :)
    [Header("Bandaids for chat initialization :)")]
    [SerializeField] AppAnimation ChatAppAnimationComponent;
    [SerializeField] PhoneCamera PhoneCamera;
    #endregion

    /// <summary>
    /// Keyed by chat id; filled only by GetOrCreateChat and emptied by ResetCurrentStory.
    /// </summary>
    Dictionary<string, ChatHandler> activeChats;

    ChatTagProcessor tagProcessor;

    [SerializeField] GameObject lockScreenGO;
    LockScreen lockScreen;

    Story currentStory;



    Clock cornerClock;
    /// <summary>
    /// Counts story steps; ProgressClock moves the corner clock on by one every fifth step.
    /// </summary>
    int ClockCounter = 0;

    /// <summary>
    /// True only while RestoreJump runs, so the rewind records no visits, unlocks or snapshots.
    /// </summary>
    bool isRestoringJump = false;
    public bool IsRestoringJump => isRestoringJump;

    List<GalleryItemSO> pendingGalleryUnlocks = new List<GalleryItemSO>();

    #region Initialization
    /// <summary>
    /// ServerLocator.Instance must already be assigned; the registry is cached before TutorialInit
    /// because that call loads a route at once.
    /// </summary>
    private void Awake()
    {
        activeChats = new Dictionary<string, ChatHandler>();
        lockScreen = lockScreenGO.GetComponent<LockScreen>();
        cornerClock = ServerLocator.Instance.CornerClock;
        routeRegistry = ServerLocator.Instance.RouteRegistry;
        tagProcessor = new ChatTagProcessor(this);
        TutorialInit();
        Debug.Log("tutorial status:" + PlayerPrefs.GetInt("tutorialCompleted"));
    }

    /// <summary>
    /// Picks the start. Until tutorialCompleted is 1 it starts route0 fresh. After that it resumes
    /// the saved currentRoute if the registry still knows it, or else starts the default route
    /// fresh.
    /// </summary>
    public void TutorialInit()
    {
        if (PlayerPrefs.GetInt("tutorialCompleted") != 1)
        {
            StartNewRoute("route0");
            return;
        }
        string lastRoute = PlayerPrefs.GetString("currentRoute", string.Empty);
        if (!string.IsNullOrEmpty(lastRoute) &&
    routeRegistry.GetRoute(lastRoute) != null)
        {
            LoadExistingRoute(lastRoute);
            return;
        }
        StartNewRoute(routeRegistry.DefaultRouteId);
        PlayerPrefs.SetString("currentRoute", routeRegistry.DefaultRouteId);
    }

    /// <summary>
    /// Uses a throwaway Story so the live one is untouched. Saved state that can neither continue
    /// nor offer choices counts as ended. A route with no progress or no saved state gives false.
    /// </summary>
    public bool CheckIfStoryEnded(string routeName)
    {
        Story tempStory = new Story(routeRegistry.GetRoute(routeName).inkAsset.text);
        var routeProgress = routeRegistry.GetRouteProgression(routeName);

        if (routeProgress == null || string.IsNullOrEmpty(routeProgress.storyStateJson))
        {
            return false;
        }
        tempStory.state.LoadJson(routeProgress.storyStateJson);
        return (!tempStory.canContinue && tempStory.currentChoices.Count == 0);
    }

    /// <summary>
    /// For a new route, or one with no saved state, it jumps to the entry knot, continues once and
    /// saves that state at once. Otherwise it loads the saved JSON.
    /// </summary>
    void LoadRouteInternal(string routeId, bool isNew, bool repeatChat = true)
    {
        ServerLocator.Instance.HPManager.HomeButton();

        // Must run before the new route is made current, so the previous route's handlers are
        // destroyed and not reused.
        ResetCurrentStory();
        currentActiveRoute = routeId;
        // SetCurrent rebuilds progressData from storage, so route.progressData below is that fresh
        // copy.
        routeRegistry.SetCurrent(routeId);

        var route = routeRegistry.CurrentRoute;

        currentStory = new Story(route.inkAsset.text);

        var routeProgress = route.progressData;

        if (!isNew && !string.IsNullOrEmpty(routeProgress.storyStateJson))
        {
            currentStory.state.LoadJson(routeProgress.storyStateJson);
        }
        else
        {
            // Continuing once fills currentText and currentTags, which RepeatChat at the end
            // shows.
            currentStory.ChoosePathString(route.entryKnot);
            currentStory.Continue();
            routeProgress.storyStateJson = currentStory.state.ToJson();
            RouteProgressStorage.Save(routeProgress);
        }

        //HARDCODED TWEAK : tying in the patreon mode value
        currentStory.variablesState["PatreonMode"] = ServerLocator.Instance.PatreonMode;

        contactsPanel.Build(route, currentStory);
        // Throws when the current stitch carries no chat tag.
        var chatId = GetChatFromCurrentPosition();
        activeChat = GetOrCreateChat(chatId);

        // An ended story has no line left to show again.
        if (repeatChat && (currentStory.canContinue || currentStory.currentChoices.Count > 0))
            RepeatChat();
    }



    /// <summary>
    /// Only moves the story pointer; nothing prints unless continueChat is true or a later
    /// ContinueChat runs.
    /// </summary>
    public void EnterDialogue(string knot, bool continueChat = false)
    {
        currentStory.ChoosePathString(knot);
        if (continueChat) ContinueChat();
    }
    #endregion

    #region Chat Management

    /// <summary>
    /// The old handler gets SkipActive(false) before output moves to the new one, which is created
    /// if this route has not used it yet.
    /// </summary>
    public void ChangeChat(string chatId)
    {
        if (activeChat != null)
        {
            activeChat.SkipActive(false);
        }
        activeChat = GetOrCreateChat(chatId);
    }

    /// <summary>
    /// visibleChat is not set here; it changes only through the Notify callbacks.
    /// </summary>
    public void ChangeVisibleChat(string chatId)
    {
        ChatHandler targetChat = GetOrCreateChat(chatId);

        targetChat.ShowChat();
    }
    void ExitChat()
    {

    }
    #endregion
    #region Story Control
    /// <summary>
    /// The clock ticks even when the story cannot continue. Progress is recorded before tags are
    /// handled, so saved state and jump snapshots include the new line. activeChat is read again
    /// after CheckForChatSwitch, so Process gets any chat that call switched to. Queued gallery
    /// unlocks are flushed last.
    /// </summary>
    public void ContinueChat()
    {
        ProgressClock();

        if (currentStory.canContinue)
        {
            var text = currentStory.Continue();

            RegisterProgressForCurrentPosition();

            tagProcessor.CheckForChatSwitch(activeChat, currentStory.currentTags);

            tagProcessor.Process(activeChat, currentStory, text, currentStory.currentTags);
            FlushGalleryUnlocks();
        }
        else
        {
            ExitChat();
        }
    }

    /// <summary>
    /// Advances and records progress like ContinueChat but prints straight to the active chat. It
    /// does no tag processing, chat switching or gallery flush.
    /// </summary>
    public void ContinueChatAfterChoice()
    {
        ProgressClock();

        if (currentStory.canContinue)
        {
            var text = currentStory.Continue();

            RegisterProgressForCurrentPosition();

            activeChat.PrintCallAfterChoice(text);
        }
    }


    /// <summary>
    /// Replays the current line without advancing and runs its tags again. Queued gallery unlocks
    /// wait for the next ContinueChat.
    /// </summary>
    public void RepeatChat()
    {
        ProgressClock();

        string text = currentStory.currentText;

        RegisterProgressForCurrentPosition();

        var tags = currentStory.currentTags;

        tagProcessor.Process(activeChat, currentStory, text, tags);
    }
    #endregion
    #region Tag Processing

    /// <summary>
    /// Returns "knot.stitch". With a path it cuts it to two dot parts, e.g. "day1.morning.0.c-2"
    /// gives "day1.morning". With pending choices it uses the first choice's source path. A path
    /// without a dot makes parts[1] throw.
    /// </summary>
    public string GetCurrentStitch()
    {
        string currentStitch;
        if (currentStory.state.currentPathString != null)
        {
            currentStitch = currentStory.state.currentPathString;
        }
        else if (currentStory.currentChoices.Count == 0)
        {
            // The story has ended and its pointer is gone, so the last stitch visited stands for it.
            return routeRegistry.GetCurrentRouteProgression().visitedStitches.LastOrDefault();
        }
        else
        {
            //here we use currentChoise at index 0, as it is local to the passage we are on. Typically, any kind of stitch navigation involving changing HOMEs/chats uses non-choices, 
            //so this should always bring us the right path pip is on.
            currentStitch = currentStory.currentChoices[0].sourcePath;
        }

        var parts = currentStitch.Split('.');
        currentStitch = parts[0] + "." + parts[1];
        return currentStitch;
    }
    /// <summary>
    /// Returns the trimmed value of the first "chat:NAME" tag at the stitch, e.g. "chat: group"
    /// gives "group". Tags with more than one colon are skipped.
    /// </summary>
    string GetChatFromCurrentPosition()
    {
        string currentStitch = GetCurrentStitch();

        foreach (var tag in currentStory.TagsForContentAtPath(currentStitch))
        {
            if (tag.Contains(":"))
            {
                var parts = tag.Split(':');
                if (parts.Length == 2 && parts[0] == "chat")
                    return parts[1].Trim();
            }
        }
        throw new Exception("No #chat tag at " + currentStitch);
    }

    /// <summary>
    /// A new handler is added to activeChats before the backlog loads its history. Later calls
    /// return the cached handler.
    /// </summary>
    ChatHandler GetOrCreateChat(string chatId)
    {
        if (!activeChats.TryGetValue(chatId, out ChatHandler handler))
        {
            var def = routeRegistry.GetChat(chatId);

            handler = Instantiate(chatPrefab, chatContainer);
            handler.Initialize(def, ChatAppAnimationComponent, PhoneCamera);

            activeChats.Add(chatId, handler);
            ServerLocator.Instance.BacklogManager.LoadChatHistory(handler);

        }

        return handler;
    }
    #endregion

    #region Day Skip
    /// <summary>
    /// "Monday_8" skips to Monday with setTime 8, and "Monday" uses 0. int.Parse throws if the part
    /// after the first underscore is not a number.
    /// </summary>
    public void HandleDaySkip(string value, bool goHome = false)
    {
        if (value.Contains("_"))
        {
            string[] dayString = value.Split("_");
            SetDaySkip(dayString[0], int.Parse(dayString[1]), goHome);
        }
        else
        {
            SetDaySkip(value, 0, goHome);
        }
    }
    void SetDaySkip(string day = "Sunday", int setTime = 0, bool goHome = false)
    {
        lockScreenGO.SetActive(true);
        lockScreen.PlayDaySkip(day, setTime, OnDaySkipFinished, goHome);
    }
    /// <summary>
    /// Releases whichever chat is active when the animation ends, which may not be the one active
    /// when it started.
    /// </summary>
    void OnDaySkipFinished()
    {
        activeChat.ReleaseDayskip();
    }
    #endregion
    #region Visibility Callbacks

    /// <summary>
    /// Only stops the animation; visibleChat stays set until NotifyChatHidden clears it.
    /// </summary>
    public void HideVisibleChat()
    {
        if (visibleChat == null)
            return;

        visibleChat.AppAnimationReference.DisableAnimation();

    }
    #endregion
    #region New Route, Restore Route


    /// <summary>
    /// Restores the backlog snapshot, reloads the route without replaying a line, then swaps in the
    /// jump's story state and continues one line from its stitch.
    /// </summary>
    public void RestoreJump(string routeId, JumpPointData jump)
    {
        isRestoringJump = true;
        ServerLocator.Instance.BacklogManager.RestoreBacklogSnapshot(jump.backlogChats);
        if (ServerLocator.Instance.ActivePopup != null)
        {
            ServerLocator.Instance.ActivePopup.RemovePopup();
        }

        if (currentActiveRoute != routeId)
        {
            LoadExistingRoute(routeId, false); // no repeat chat, we set chat manually
        }
        else
        {
            LoadExistingRoute(routeId, false);
        }

        // Without a snapshot, the route's saved state is kept and every contact is unlocked.
        if (!string.IsNullOrEmpty(jump.storyStateJson))
        {
            currentStory.state.LoadJson(jump.storyStateJson);
        }
        else
        {
            Debug.LogWarning($"Jump {jump.stitchPath} has no snapshot.");
            contactsPanel.ForceUnlockAll();
        }
        // Set again because loading state JSON replaces the story's variables.
        currentStory.variablesState["PatreonMode"] = ServerLocator.Instance.PatreonMode;
        currentStory.ChoosePathString(jump.stitchPath);
        ContinueChat();
        isRestoringJump = false;
    }

    /// <summary>
    /// Logs are cleared first so chats created during the load pull no old history.
    /// </summary>
    public void StartNewRoute(string routeId)
    {
        ServerLocator.Instance.BacklogManager.ClearAllChatLogs();
        LoadRouteInternal(routeId, isNew: true);
    }

    public void LoadExistingRoute(string routeId, bool repeatChat = true)
    {
        LoadRouteInternal(routeId, isNew: false, repeatChat);
    }
    #endregion
    #region Helpers

    /// <summary>
    /// Steps 5, 10, 15… advance the clock; the counter only grows, so it carries across routes.
    /// </summary>
    void ProgressClock()
    {
        ClockCounter++;
        if (ClockCounter % 5 == 0)
        {
            cornerClock.ProgressTime(1);
        }
    }

    /// <summary>
    /// Stored state is refreshed in memory on every call but written to storage only when a stitch,
    /// jump point or node is newly recorded.
    /// </summary>
    void RegisterProgressForCurrentPosition()
    {
        if (isRestoringJump) return;

        // Always track stitch
        var currentProgress = routeRegistry.GetCurrentRouteProgression();
        string currentStitch = GetCurrentStitch();
        // Always save story state
        currentProgress.storyStateJson = currentStory.state.ToJson();

        bool changed = false;

        // Track visited stitches
        if (currentProgress.visitedStitches.Add(currentStitch))
            changed = true;


        // Unlock jump points in nodes
        foreach (var node in currentProgress.nodes.Values)
        {
            foreach (var jump in node.jumpPoints)
            {
                if (!jump.unlocked && jump.stitchPath == currentStitch)
                {
                    jump.unlocked = true;
                    // Captures state and backlog at this very line so RestoreJump can return here
                    // later.
                    jump.storyStateJson = currentStory.state.ToJson();
                    jump.backlogChats = ServerLocator.Instance.BacklogManager.CaptureBacklogSnapshot();
                    changed = true;
                }
            }
        }

        // Unlock nodes if *any* jump is unlocked
        foreach (var node in currentProgress.nodes.Values)
        {
            if (!node.isUnlocked)
            {
                // Runs after the jump pass, so a jump unlocked in this call unlocks its node in
                // the same call.
                if (node.jumpPoints.Any(j => j.unlocked))
                {
                    node.isUnlocked = true;
                    changed = true;

                    if (node.isEnding)
                        currentProgress.unlockedEndings.Add(node.endingId);
                }
            }
        }

        if (changed)
        {
            RouteProgressStorage.Save(currentProgress);
        }
    }

    /// <summary>
    /// Null items are dropped; repeats are queued but UnlockGalleryItem ignores them.
    /// </summary>
    public void QueueGalleryUnlock(GalleryItemSO item)
    {
        if (item != null)
            pendingGalleryUnlocks.Add(item);
    }

    void FlushGalleryUnlocks()
    {
        foreach (var item in pendingGalleryUnlocks)
        {
            ServerLocator.Instance.GalleryManager.UnlockGalleryItem(item);
        }
        pendingGalleryUnlocks.Clear();
    }

    /// <summary>
    /// Handlers leave the dictionary at once, although Unity destroys their objects at the end of
    /// the frame.
    /// </summary>
    public void ResetCurrentStory()
    {
        currentStory = null;

        foreach (var (_, handler) in activeChats)
        {
            Destroy(handler.gameObject);
        }
        activeChats.Clear();
        activeChat = null;
    }

    #endregion

    #region Visibility Callbacks

    public void NotifyChatBecameVisible(ChatHandler chat)
    {
        if (visibleChat == chat) return;
        visibleChat = chat;

    }

    /// <summary>
    /// A hide from a chat that is no longer the visible one leaves visibleChat as it is.
    /// </summary>
    public void NotifyChatHidden(ChatHandler chat)
    {
        if (visibleChat == chat)
            visibleChat = null;
    }

    /// <summary>
    /// Lets the contact list preview the latest printed line.
    /// </summary>
    public void NotifyMessagePrinted(string chatId, string text)
    {
        contactsPanel.UpdateLastMessage(chatId, text);
    }

    public bool CompareVisibleChat(ChatHandler chat)
    {
        return visibleChat == chat;
    }

    public bool AmIActive(ChatHandler chat)
    {
        return activeChat == chat;
    }
    #endregion
}
