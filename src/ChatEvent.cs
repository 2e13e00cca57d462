/*
 * Holds one chat feed entry as a plain value. Each static factory sets the type and speaker for
 * its kind, and content holds either text or an item id, depending on type.
 */
using UnityEngine;

public struct ChatEvent {
    public ChatEventType type;
    public ChatSpeaker speaker;

    public string content;
    public string chatId;

    /// <summary>
    /// Only Flag sets this. Every other factory leaves the default Color, whose components are all
    /// zero.
    /// </summary>
    public Color textboxColor;

    public static ChatEvent Text(string chatId, string text, ChatSpeaker speaker) {
        return new ChatEvent {
            type = ChatEventType.Text,
            speaker = speaker,
            content = text,
            chatId = chatId
        };
    }
    /// <summary>
    /// Here content holds the full item id, not message text.
    /// </summary>
    public static ChatEvent Photo(string chatId, string itemFullId, ChatSpeaker speaker) {
        return new ChatEvent {
            type = ChatEventType.Photo,
            speaker = speaker,
            content = itemFullId,
            chatId = chatId
        };
    }
    public static ChatEvent Camera(string chatId, string itemId) {
        return new ChatEvent {
            type = ChatEventType.Camera,
            speaker = ChatSpeaker.MC,   // <--- always MC
            content = itemId,
            chatId = chatId
        };
    }
    /// <summary>
    /// Dayskip and Flag entries are always attributed to the System speaker.
    /// </summary>
    public static ChatEvent Dayskip(string chatId, string itemId) {
        return new ChatEvent {
            type = ChatEventType.Dayskip,
            speaker = ChatSpeaker.System,
            content = itemId,
            chatId = chatId
        };
    }
    public static ChatEvent Flag(string chatId, string text, Color textBoxColor) {
        return new ChatEvent {
            type = ChatEventType.Flag,
            speaker = ChatSpeaker.System,

            content = text,
            chatId = chatId,

            textboxColor = textBoxColor
        };
    }
}

public enum ChatEventType
{
    Text,
    Flag,
    Photo,
    Camera,
    Dayskip
}

public enum ChatSpeaker
{
    MC,
    Contact,
    System
}
