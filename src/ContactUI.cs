/*
 * One row in a phone contact list, filled from a ContactDefinition's chat data. Outside callers
 * toggle its visibility and unread marker. A click on a visible row clears its unread marker and
 * asks the chat manager to show that contact's chat.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContactUI : MonoBehaviour
{
    [SerializeField] private Image avatar;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI lastMessageText;
    [SerializeField] private GameObject unreadIndicator;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Button button;

    private ContactDefinition def;

    public bool visible { get; private set; }

    public string ContactId => def.contactId;

    /// <summary>
    /// Must run before the other members are used, because ContactId and OnClick read def. The row
    /// starts hidden and read, and any earlier click listener is removed first, so re-initializing
    /// never leaves two handlers.
    /// </summary>
    public void Initialize(ContactDefinition definition)
    {
        def = definition;
        ChatDefinition chatDef = definition.chat;

        avatar.sprite = chatDef.avatar;
        nameText.text = chatDef.displayName;

        SetVisible(false);
        SetUnread(false);

        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Hiding goes through the CanvasGroup instead of deactivating the object, so a hidden row
    /// keeps its place in the layout but is transparent and ignores pointer input.
    /// </summary>
    public void SetVisible(bool isVisible)
    {
        visible = isVisible;
        canvasGroup.alpha = isVisible ? 1f : 0f;
        canvasGroup.interactable = isVisible;
        canvasGroup.blocksRaycasts = isVisible;
    }

    public void SetLastMessage(string message)
    {
        if (lastMessageText == null)
            return;

        // A null or empty message clears the preview text.
        if (string.IsNullOrEmpty(message))
        {
            lastMessageText.text = "";

            return;
        }

        lastMessageText.text = message;
    }

    public void SetUnread(bool unread)
    {
        if (unreadIndicator != null)
            unreadIndicator.SetActive(unread);
    }

    private void OnClick()
    {
        // Hidden rows ignore clicks even if the button event still fires.
        if (!visible) return;
        SetUnread(false);
        ServerLocator.Instance.ChatManager.ChangeVisibleChat(def.chat.chatId);
    }
}
