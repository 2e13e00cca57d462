/*
 * Drives one chat conversation as a small state machine: Execute takes a ChatEvent built from an
 * Ink line and either prints it after a typing delay or waits for the player to confirm input,
 * take a camera shot, pick a choice or be released from a day skip. Every path that completes an
 * event ends in FinishEvent, which returns the chat to Idle, writes the event to the backlog and
 * asks ChatManager for the next line, or shows choices that were queued while the event ran. Skip
 * mode shortens the delays and can stop running delays and print their message at once.
 * RebuildFromBacklog spawns saved bubbles directly, with no delays, sounds or state changes.
 */
using Ink.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ChatHandler : MonoBehaviour
{
    // FlowState:
    private enum FlowState
    {
        /// <summary>
        /// The only state in which Execute accepts a new event; every other state makes it return
        /// without doing anything.
        /// </summary>
        Idle,
        Typing,
        WaitingForInput,
        WaitingForChoice,
        WaitingForCamera,
        WaitingForDayskip,
        Blocked
    }
    // Input type
    private enum PendingInput
    {
        /// <summary>
        /// Says what confirming the input field sends: the current text line or a photo.
        /// </summary>
        None,
        Text,
        Photo
    }

    [Header("UI")]
    public GameObject ChatWindow;
    /// <summary>
    /// Cached in Initialize and rebuilt after each printed bubble so the chat layout updates in the
    /// same frame.
    /// </summary>
    private RectTransform _cwindowRT;
    [SerializeField]
    private RectTransform viewport;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private TextMeshProUGUI inputField;
    [SerializeField]
    private GameObject typingIndicator;
    [SerializeField]
    private GameObject ChoiceUI;
    [SerializeField]
    private ChoiceButton choiceA, choiceB;
    /// <summary>
    /// Set by SetPendingChoices while an event is still running and used up by FinishEvent, so
    /// choices appear only after the current message has been shown.
    /// </summary>
    private List<Choice> pendingChoices;
    Vector2 viewportBaseSizeDelta = new Vector2(0, -143f); // Inputfield hidden -> +52
    /// <summary>
    /// 57 units shorter than the base size, leaving room for the choice panel; PrintCallAfterChoice
    /// and ResetChat restore the base size.
    /// </summary>
    Vector2 viewportChoiceSizeDelta = new Vector2(0, -200f);
    /// <summary>
    /// Placeholder colour that ClearInput applies to the input field.
    /// </summary>
    Color UIgrey = new Color32(109, 127, 143, 255);

    [SerializeField]
    private Image skipButtonImage;
    [SerializeField]
    private Button CamButton;
    private Image CamButtonImage;
    [SerializeField]
    private Image CamShade;
    [SerializeField]
    private Button homePageButton;
    private Color defaultButtonColor, activeButtonColor;
    private ButtonInteraction skipButtonColorHandler, cameraButtonColorHandler;

    [Header("Top bar")]
    [SerializeField]
    private Image contactPic;
    [SerializeField]
    private TextMeshProUGUI contactName;

    [Header("Animation")]
    private AppAnimation MessangerAnimationComponent;

    [Header("Prefab")]
    [SerializeField]
    private Transform msgPrefab;
    [SerializeField]
    private Transform mcMsgPrefab;
    [SerializeField]
    private Transform systemPrefab;
    [SerializeField]
    private Transform photoPrefab;
    [SerializeField]
    private Transform mcPhotoPrefab;

    // Public:
    public bool IsBusy => state != FlowState.Idle;
    public string ChatId { get; private set; }
    /// <summary>
    /// Decides whether a printed message plays a sound (chat on screen) or raises a popup (chat in
    /// the background).
    /// </summary>
    private bool CurrentlyDisplayed => chatManager.CompareVisibleChat(this);
    public AppAnimation AppAnimationReference { get; private set; }

    // Refs:
    private ChatManager chatManager;
    private BacklogManager backlog;
    private GalleryManager gallery;
    private PhoneCamera cam;

    // State:
    private FlowState state = FlowState.Idle;
    private PendingInput pendingInput;
    private bool skipActive = false;
    private Story currentStory;
    private ChatEvent currentEvent;

    /// <summary>
    /// Handles for the running delay coroutines, kept so SkipActive can stop a delay and print its
    /// message at once; each coroutine clears its own handle before printing so the message is not
    /// printed twice.
    /// </summary>
    private Coroutine activeMessageCoroutine;
    private Coroutine activePhotoCoroutine;

    /// <summary>
    /// Must run before anything else uses the handler, because it resolves the managers and the
    /// button handlers; ResetChat at the end calls SkipActive, which needs the skip button handler
    /// assigned a few lines earlier.
    /// </summary>
    public void Initialize(ChatDefinition def, AppAnimation chatAnimComponent, PhoneCamera pCam)
    {
        ChatId = def.chatId;

        contactName.text = def.displayName;
        contactPic.sprite = def.avatar;
        MessangerAnimationComponent = chatAnimComponent;

        cam = pCam;

        _cwindowRT = ChatWindow.GetComponent<RectTransform>();
        AppAnimationReference = GetComponent<AppAnimation>();

        gallery = ServerLocator.Instance.GalleryManager;
        chatManager = ServerLocator.Instance.ChatManager;
        backlog = ServerLocator.Instance.BacklogManager;

        Toggle cameraToggle = pCam.GetComponent<Toggle>();
        // The chat's camera button flips the camera's Toggle, so both controls stay in the same
        // on/off state.
        CamButton.onClick.AddListener(() =>
        {
            cameraToggle.isOn = !cameraToggle.isOn;
        });
        CamButtonImage = CamButton.GetComponent<Image>();
        defaultButtonColor = CamButtonImage.color;
        activeButtonColor = Color.cyan;
        cameraButtonColorHandler = CamButton.GetComponent<ButtonInteraction>();

        skipButtonColorHandler = skipButtonImage.GetComponent<ButtonInteraction>();
        // The camera button stays unclickable and unshaded until HandleCamera asks for a shot.
        CamButtonImage.raycastTarget = false;
        CamShade.enabled = false;
        ChoiceUI.SetActive(false);
        typingIndicator.SetActive(false);
        ResetChat();
    }

    private void Start()
    {
        homePageButton.onClick.AddListener(ServerLocator.Instance.HPManager.HomeButton);
    }

    public void ShowChat()
    {
        // Registers this chat as the visible one before its animation runs, so CurrentlyDisplayed
        // is already true for any message printed afterwards.
        chatManager.NotifyChatBecameVisible(this);
        MessangerAnimationComponent.EnableNoAnimation();
        AppAnimationReference.EnableAnimation();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_cwindowRT);
    }

    // Main event router
    public void Execute(ChatEvent evt, Story story)
    {
        if (state != FlowState.Idle) return;    // skip any command if the chat is busy
        currentStory = story;
        currentEvent = evt;

        // Event types without a case leave the chat Idle, but they still replace currentStory and
        // currentEvent.
        switch (evt.type)
        {
            case ChatEventType.Text:
            case ChatEventType.Flag:
                HandleText(evt);
                break;

            case ChatEventType.Photo:
                HandlePhoto(evt);
                break;

            case ChatEventType.Camera:
                HandleCamera(evt);
                break;

            case ChatEventType.Dayskip:
                HandleDayskip();
                break;
        }
    }

    #region Handlers

    private void HandleText(ChatEvent evt)
    {
        if (evt.speaker == ChatSpeaker.MC)
        {
            state = FlowState.WaitingForInput;
            if (skipActive && Settings.SkipPlayerInput) // skip input text, display it if skip is active
            {
                StartCoroutine(MCMessageDelay(evt));
            }
            else // give player text input field
            {
                pendingInput = PendingInput.Text;
                // The MC's scripted line is placed in the input field as if typed, in white
                // instead of the grey placeholder; it is sent only when OnInputConfirm runs.
                inputField.text = FixRedactedUnityProblemsWithText(evt.content);
                inputField.color = Color.white;
                if (!CurrentlyDisplayed)
                {
                    PopupMessage.CreateAlert(this, contactPic.sprite, contactName.text);
                }
            }
        }
        else
        {
            // System lines wait a short fixed time with no typing indicator; contact lines show
            // the indicator for a time based on their length.
            if (evt.speaker == ChatSpeaker.System)
                activeMessageCoroutine = StartCoroutine(SystemMessageDelay(evt));
            else
                activeMessageCoroutine = StartCoroutine(TypeThenPrint(evt));
        }
            
    }

    private IEnumerator SystemMessageDelay(ChatEvent evt)
    {
        state = FlowState.Typing;

        // Fixed pause of 0.2 s, or 0.1 s in skip mode.
        float delay = skipActive ? 0.1f : 0.2f;
        yield return new WaitForSeconds(delay);
        activeMessageCoroutine = null;
        PrintText(evt);
    }

    private IEnumerator TypeThenPrint(ChatEvent evt)
    {
        state = FlowState.Typing;
        typingIndicator.SetActive(true);

        // Delay grows 0.08 s per character within 0.5 to 2 s: 5 characters give 0.4 s, raised to
        // 0.5; 20 give 1.6 s; 40 give 3.2 s, cut to 2.0.
        float delay = skipActive ? 0.1f : Mathf.Clamp(evt.content.Length * 0.08f, 0.5f, 2.0f);

        yield return new WaitForSeconds(delay);
        activeMessageCoroutine = null;
        typingIndicator.SetActive(false);
        PrintText(evt);
    }

    private IEnumerator MCMessageDelay(ChatEvent evt)
    {
        // Tiny delay for visual feedback
        yield return new WaitForSeconds(0.1f);
        PrintText(evt);
    }

    // Did not yet make core seperated from spawn like photos
    private void PrintText(ChatEvent evt)
    {
        // MC, System and all other speakers each get their own bubble prefab.
        Transform prefab = (evt.speaker == ChatSpeaker.MC) ? mcMsgPrefab : (evt.speaker == ChatSpeaker.System) ? systemPrefab : msgPrefab;
        Transform sent = Instantiate(prefab, ChatWindow.transform, false);
        // Each new bubble becomes the first child of the chat window; backlog spawns do the same,
        // so older messages follow it in sibling order.
        sent.SetAsFirstSibling();
        sent.GetComponentInChildren<TextMeshProUGUI>().text = FixRedactedUnityProblemsWithText(evt.content);
        // Flag events tint the first Image found in the bubble with the colour from the flag tag.
        if(evt.type == ChatEventType.Flag)
            sent.GetComponentInChildren<Image>().color = evt.textboxColor;

        // The window is rebuilt for every bubble; MC and System bubbles also rebuild their own
        // RectTransform so their size fits the text straight away.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_cwindowRT);
        if (evt.speaker == ChatSpeaker.MC || evt.speaker == ChatSpeaker.System)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(sent.GetComponent<RectTransform>());
        }

        // if this is different chat, send message notification
        if (evt.speaker != ChatSpeaker.System)
        {
            // Sound and popup are skipped for System lines; a contact or MC line plays a sound if
            // this chat is on screen and raises a popup with the text otherwise.
            if (CurrentlyDisplayed)
            {
                ServerLocator.Instance.AudioManager.Play("msg", 1f);
            }
            else
            {
                PopupMessage.Create(this, contactPic.sprite, contactName.text, evt.content);
            }
        }

        // update preview in HomePage for message sent / recieved
        if (evt.speaker == ChatSpeaker.MC || evt.speaker == ChatSpeaker.Contact) 
            chatManager.NotifyMessagePrinted(ChatId, FixRedactedUnityProblemsWithText(evt.content));
        // Printing always ends the event, which moves the story on.
        FinishEvent();
    }

    private void HandlePhoto(ChatEvent evt)
    {
        // The event content is the gallery item id; surrounding whitespace is trimmed before the
        // lookup.
        var item = gallery.GetItem(evt.content.Trim());
        chatManager.QueueGalleryUnlock(item);


        // A missing item is logged and the event is finished anyway, so the story keeps going
        // without a photo.
        if (item == null)
        {
            Debug.LogError("Gallery item not found: " + evt.content);
            FinishEvent();
            return;
        }
        if (evt.speaker == ChatSpeaker.MC)
        {
            if (skipActive && Settings.SkipCameraInput) // skip input text, display it if skip is active
            {
                StartCoroutine(MCPhotoDelay(evt));
            }
            else
            {
                // The player has to confirm the fake "photo.png" entry before the MC photo is
                // posted.
                state = FlowState.WaitingForInput;
                pendingInput = PendingInput.Photo;
                inputField.text = "photo.png";
                inputField.color = Color.white;
                if (!CurrentlyDisplayed)
                {
                    PopupMessage.CreateAlert(this, contactPic.sprite, contactName.text);
                }
            }
        }
        else
        {
            // Contact photos are posted after a typing delay, the same way contact text is.
            activePhotoCoroutine = StartCoroutine(PhotoDelay(evt, item));
        }

    }

    private IEnumerator PhotoDelay(ChatEvent evt, GalleryItemSO item)
    {
        state = FlowState.Typing;
        typingIndicator.SetActive(true);

        // Fixed delay of 0.8 s, or 0.1 s in skip mode.
        float delay = skipActive ? 0.1f : 0.8f;

        yield return new WaitForSeconds(delay);
        activePhotoCoroutine = null;
        typingIndicator.SetActive(false);
        PrintPhoto(evt, item);
    }

    private IEnumerator MCPhotoDelay(ChatEvent evt)
    {
        // Tiny delay for visual feedback
        yield return new WaitForSeconds(0.1f);
        PrintPhoto(evt);
    }

    private void PrintPhoto(ChatEvent evt, GalleryItemSO item = null)
    {
        // Callers that only have the event (the skip, forward and MC delay paths) pass no item, so
        // it is looked up again from the event content.
        if (item == null)
            item = gallery.GetItem(evt.content.Trim());
        // Instantiate Photo prefab
        Transform prefab = (evt.speaker == ChatSpeaker.MC) ? mcPhotoPrefab : photoPrefab;
        Transform p = Instantiate(prefab, ChatWindow.transform, false);
        p.SetAsFirstSibling();
        p.GetComponent<ChatPhoto>().SetChatPhoto(item);

        // if this is different chat, send message notification
        
        if (CurrentlyDisplayed)
        {
            ServerLocator.Instance.AudioManager.Play("msg", 1f);
        }
        else
        {
            // In the background the popup shows "photo.png", while the home page preview shows
            // "Photo".
            PopupMessage.Create(this, contactPic.sprite, contactName.text, "photo.png");
        }
        
        // update preview in HomePage
        chatManager.NotifyMessagePrinted(ChatId, "Photo");
        FinishEvent();
    }

    private void HandleCamera(ChatEvent evt)
    {
        // Set before the lookup, but a missing item finishes the event and returns the chat to
        // Idle.
        state = FlowState.WaitingForCamera;
        var item = gallery.GetItem(evt.content.Trim());
        if (item == null)
        {
            Debug.Log("Gallery Item not found:" + evt.content);
            FinishEvent();
            return;
        }

        if (skipActive && Settings.SkipCameraInput) // skip input text, display it if skip is active
        {
            // The unlock is queued here because this path never reaches OnInputConfirm, which
            // queues it otherwise.
            chatManager.QueueGalleryUnlock(item);
            StartCoroutine(MCPhotoDelay(evt));
        }
        else
        {

            // Skip mode is turned off so the player has to take the shot; the camera button and
            // shade are turned on to show that a photo is expected.
            SkipActive(false);
            CamButtonImage.raycastTarget = true;
            cameraButtonColorHandler.SetColor(activeButtonColor);
            CamShade.enabled = true;
            // Passes the target sprite and this handler to the camera, which is expected to call
            // OnCameraShot once the photo is taken.
            cam.SetupCamera(item.sprite, this);
            if (!CurrentlyDisplayed)
            {
                PopupMessage.CreateAlert(this, contactPic.sprite, contactName.text);
            }
        }
    }
    #endregion

    #region Input manager
    public void OnCameraShot()
    {
        // Shots taken when no camera event is waiting are ignored.
        if (state != FlowState.WaitingForCamera) return;
        cameraButtonColorHandler.SetColor(defaultButtonColor);
        CamButtonImage.raycastTarget = false;
        CamShade.enabled = false;

        // The shot is not posted yet; it becomes a pending photo input that the player confirms
        // like any other message.
        state = FlowState.WaitingForInput;
        pendingInput = PendingInput.Photo;
        inputField.text = "photo.png";
        inputField.color = Color.white;
    }

    public void OnInputConfirm()
    {
        // Confirms only while input is awaited, so repeated calls from Forward, SkipActive or the
        // UI have no effect in other states.
        if (state != FlowState.WaitingForInput)
            return;

        switch (pendingInput)
        {
            case PendingInput.Text:
                ClearInput();
                pendingInput = PendingInput.None;
                // Continue using the exact ChatEvent Ink defined
                PrintText(currentEvent);
                break;
            case PendingInput.Photo:
                var item = gallery.GetItem(currentEvent.content.Trim());
                // If the gallery item cannot be found, the input stays pending and the chat
                // remains in WaitingForInput.
                if (item != null)
                {
                    ClearInput();
                    pendingInput = PendingInput.None;
                    chatManager.QueueGalleryUnlock(item);
                    // Posts a new MC photo event built from the item's id instead of reusing the
                    // current event.
                    PrintPhoto(
                        ChatEvent.Photo(ChatId, item.FullItemId, ChatSpeaker.MC), item);
                }
                break;
        }
    }
    #endregion

    #region  Skip
    public void Skip()
    {
        // Only the chat that ChatManager reports as active can toggle skip mode.
        if (!chatManager.AmIActive(this)) return;
        SkipActive(!skipActive);
    }

    /// <summary>
    /// Turning skip on ends any running delay by printing its message at once, then sends waiting
    /// input if the player-input skip setting allows it; turning it off only changes the button
    /// colour.
    /// </summary>
    public void SkipActive(bool on)
    {
        skipActive = on;
        skipButtonColorHandler.SetColor(skipActive ? activeButtonColor : defaultButtonColor);

        if (skipActive)
        {
            if(activeMessageCoroutine != null)
            {
                StopCoroutine(activeMessageCoroutine);
                activeMessageCoroutine = null;
                PrintText(currentEvent);
            }

            if (activePhotoCoroutine != null)
            {
                StopCoroutine(activePhotoCoroutine);
                activePhotoCoroutine = null;
                PrintPhoto(currentEvent);
            }


            if (state == FlowState.WaitingForInput && Settings.SkipPlayerInput)
            {
                OnInputConfirm();
            }
        }
    }
    #endregion

    #region MouseScrollForwardOrStartSkip
    public void Forward()
    {
        if(state == FlowState.Typing)
        {
            // Stops every coroutine on this handler, so any delay that was still running ends here
            // before the current event is printed.
            StopAllCoroutines();
            activeMessageCoroutine = null;
            activePhotoCoroutine = null;
            typingIndicator.SetActive(false);
            // Text and Flag events are printed as text and Photo events as photos; other event
            // types print nothing here.
            if (currentEvent.type == ChatEventType.Text || currentEvent.type == ChatEventType.Flag)
            {
                PrintText(currentEvent);
            }
            else if (currentEvent.type == ChatEventType.Photo)
            {
                PrintPhoto(currentEvent);
            }
        }
        else if (state == FlowState.WaitingForInput)
        {
            // While input is awaited, forwarding works the same as pressing confirm.
            OnInputConfirm();
        }
    }
    #endregion

    #region Choice
    public void ShowChoices(List<Choice> choices)
    {
        // The chat stays out of Idle until a choice is picked, so Execute ignores new events while
        // the choices are shown.
        state = FlowState.WaitingForChoice;
        if (!Settings.SkipAfterChoice) // choice continues skip unless these settings active
        {
            SkipActive(false);
        }

        // Only a log entry; the first two choices are shown and any others cannot be picked.
        if(choices.Count > 2)
        {
            Debug.LogError("Ink produced more than 2 choices!");
        }

        ChoiceUI.SetActive(true);
        viewport.sizeDelta = viewportChoiceSizeDelta;
        SetupChoice(choiceA, choices, 0);
        SetupChoice(choiceB, choices, 1);
    }

    /// <summary>
    /// A button whose index has no matching choice is hidden, so a single choice shows only
    /// choiceA.
    /// </summary>
    private void SetupChoice(ChoiceButton btn, List<Choice> choices, int index)
    {
        if (index >= choices.Count)
        {
            btn.gameObject.SetActive(false);
            return;
        }

        btn.gameObject.SetActive(true);

        btn.SetText(FixRedactedUnityProblemsWithText(choices[index].text));

        // The index is captured by the lambda, so each button always picks its own choice; the
        // state goes back to Idle before ContinueChatAfterChoice, because Execute would reject the
        // next line otherwise.
        btn.SetAction(() =>
            {
                HideChoices();
                currentStory.ChooseChoiceIndex(index);
                state = FlowState.Idle;
                chatManager.ContinueChatAfterChoice();
            });
    }

    private void HideChoices()
    {
        ChoiceUI.SetActive(false);
        choiceA.gameObject.SetActive(false);
        choiceB.gameObject.SetActive(false);
    }

    public void PrintCallAfterChoice(string line)
    {
        // Restores the viewport height that ShowChoices reduced and stops any scrolling still in
        // progress.
        viewport.sizeDelta = viewportBaseSizeDelta;
        scrollRect.StopMovement();

        // Force layout rebuild
        scrollRect.enabled = false;
        scrollRect.enabled = true;

        // Leave input event in Idle
        currentEvent = ChatEvent.Text(ChatId, line, ChatSpeaker.MC);
        PrintText(currentEvent);
    }

    public void SetPendingChoices(List<Choice> choices)
    {
        pendingChoices = choices;
    }
    #endregion

    #region Archieves
    // Prewriting backlog
    public void RebuildFromBacklog(ChatEvent evt)
    {
        // Only rebuilds bubbles: Dayskip lines appear as text and Camera events as photos, with no
        // sounds, popups, backlog writes or state changes.
        switch (evt.type)
        {
            case ChatEventType.Text:
            case ChatEventType.Flag:
                SpawnText(evt, true);
                break;
            case ChatEventType.Dayskip:
                SpawnText(evt, true);
                break;

            case ChatEventType.Photo:
                SpawnPhoto(evt, true);
                break;

            case ChatEventType.Camera:
                SpawnPhoto(evt, true);
                break;
        }
    }

    private void SpawnText(ChatEvent evt, bool fromBacklog)
    {
        // MC and Contact lines get their own prefab; every other speaker gets the system bubble.
        Transform prefab = (evt.speaker == ChatSpeaker.MC) ? mcMsgPrefab : (evt.speaker == ChatSpeaker.Contact) ? msgPrefab : systemPrefab;
        Transform sent = Instantiate(prefab, ChatWindow.transform);
        sent.GetComponentInChildren<TextMeshProUGUI>().text = FixRedactedUnityProblemsWithText(evt.content);
        sent.SetAsFirstSibling();
    }

    private void SpawnPhoto(ChatEvent evt, bool fromBacklog)
    {
        Transform prefab = (evt.speaker == ChatSpeaker.MC)? mcPhotoPrefab : photoPrefab;
        
        var item = gallery.GetItem(evt.content.Trim());
        // A missing gallery item is logged and nothing is spawned, so the rest of the backlog
        // still rebuilds.
        if (item == null)
        {
            Debug.LogError("Missing gallery item " + evt.content);
            return;
        }
        Transform p = Instantiate(prefab, ChatWindow.transform);
        p.GetComponent<ChatPhoto>().SetChatPhoto(item);
        p.SetAsFirstSibling();
    }
    #endregion

    #region Dayskip
    private void HandleDayskip()
    {
        // The day skip line is held back until ReleaseDayskip prints it as text and finishes the
        // event.
        state = FlowState.WaitingForDayskip;
    }

    public void ReleaseDayskip()
    {
        PrintText(currentEvent);
    }
    #endregion

    #region Helper
    private void FinishEvent()
    {
        // Idle is set before anything else so that the ContinueChat or ShowChoices calls below can
        // start the next step.
        state = FlowState.Idle;

        // Use backlog to store the event
        backlog.WriteEvent(ChatId, currentEvent);

        // Show choices queued during the event
        if (pendingChoices != null)
        {
            // When choices are waiting, the story resumes from the choice button instead of from
            // ContinueChat, so this path returns early.
            ShowChoices(pendingChoices);
            pendingChoices = null;
            return;
        }

        // Just clear input if needed
        ClearInput();

        // Run next event
        chatManager.ContinueChat();
    }

    public void ClearInput()
    {
        // Puts back the grey "Message" placeholder.
        inputField.text = "Message";
        inputField.color = UIgrey;
    }
    #endregion

    public void OnChatHidden()
    {
        SkipActive(false);
    }

    public static string FixRedactedUnityProblemsWithText(string m_Label)
    {
        if (!m_Label.Contains("\\"))
            return m_Label;
        m_Label = new Regex(@"(?<!\\)(?:\\u[0-9a-fA-F]{4}|\\U[0-9a-fA-F]{8})").Replace(m_Label,
            match => !match.Value.StartsWith("\\U")
        ? char.ConvertFromUtf32(int.Parse(match.Value.Replace(@"\u", ""), System.Globalization.NumberStyles.HexNumber))
        : char.ConvertFromUtf32(int.Parse(match.Value.Replace(@"\U", ""), System.Globalization.NumberStyles.HexNumber)));
        return m_Label;
    }

    public void ResetChat()
    {
        // Resets only the flow state and the controls; spawned bubbles, the current event and
        // pending choices stay as they are.
        state = FlowState.Idle;
        SkipActive(false);
        typingIndicator.SetActive(false);
        ClearInput();
        viewport.sizeDelta = viewportBaseSizeDelta;
    }
}
