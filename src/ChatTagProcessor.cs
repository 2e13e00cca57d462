/*
 * Reads the tags on each Ink line and turns them into chat actions: switching the visible chat,
 * running a text, photo, camera, flag or day skip event on a ChatHandler, moving the corner clock
 * forward, unlocking endings and recording tutorial completion. Process handles all tags of a line
 * in order and then queues any choices the story offers, so the chat shows them once the line's
 * event has finished. Tags are split at ':' into a key and a value, so values that contain a colon
 * are not accepted.
 */
using System;
using Ink.Runtime;
using System.Collections.Generic;
using UnityEngine;

public class ChatTagProcessor
{
    private readonly ChatManager chatManager;

    public ChatTagProcessor(ChatManager chatManager)
    {
        this.chatManager = chatManager;
    }

    // ChatTag: '#chat:{chatId}' -> switches chat to different chat
    public void CheckForChatSwitch(ChatHandler chat, List<string> tags)
    {
        foreach (string tag in tags)
        {
            // Tags that do not split into exactly two parts are skipped without a message here;
            // Process logs them instead.
            string[] parts = tag.Split(':');
            if (parts.Length != 2) continue;

            if (parts[0] == "chat")
            {
                // The first "chat" tag decides: the method returns whether or not it switches, so
                // later chat tags are ignored.
                if (chat.ChatId == parts[1]) return;
                chatManager.ChangeChat(parts[1].Trim());
                return;
            }
        }
    }

    // Chattag switch
    public void Process(ChatHandler chat, Story story,
        string line, List<string> tags)
    {
        foreach (string tag in tags)
        {
            string[] parts = tag.Split(':');
            if (parts.Length != 2)
            {
                Debug.LogError("Wrong tag: " + tag);
                continue;
            }

            string key = parts[0].Trim();
            string value = parts[1].Trim();
            // ChatHandler.Execute ignores events while the chat is busy, so if one line carries
            // more than one event tag, only the first runs.
            HandleTag(chat, story, line, key, value);
        }

        // Choices:
        List<Choice> choices = story.currentChoices;
        // Choices are queued on the chat rather than shown here; FinishEvent displays them after
        // the current event has completed.
        if (choices.Count > 0)
        {
            chat.SetPendingChoices(choices);
        }
    }

    // Handles a single tag for the given chat
    private void HandleTag(ChatHandler chat, Story story,
        string line, string key, string value)
    {
        // Unknown keys fall through the switch and are ignored without a log message.
        switch (key)
        {
            case "sp": // Text message: '#sp:mc','#sp:speaker', '#sp:pause', '#sp:system'
                ChatSpeaker chatSpeaker;

                if (value == "mc")
                {
                    chatSpeaker = ChatSpeaker.MC;
                }
                else if (value == "speaker")
                {
                    chatSpeaker = ChatSpeaker.Contact;
                }
                
                else if(value == "pause" || value == "system")
                {
                    // "pause" and "system" both make a System line, which is printed without a
                    // typing indicator and without a sound or popup.
                    chatSpeaker = ChatSpeaker.System;
                }
                else
                {
                    Debug.LogError("Wrong text message tag");
                    return;
                }

                // Event and execute
                var newChatEvent = ChatEvent.Text(chat.ChatId, line, chatSpeaker);
                chat.Execute(newChatEvent, story);
                break;
                
            case "ph": // Photo message: '#ph:mc','#ph:speaker'
                if(value == "photo")
                {
                    // '#ph:photo'
                    chat.Execute(ChatEvent.Camera(chat.ChatId, line), story);
                    break;
                }
                else if (value == "mc")
                {
                    chatSpeaker = ChatSpeaker.MC;
                }
                else if (value == "speaker")
                {
                    chatSpeaker = ChatSpeaker.Contact;
                }
                else
                {
                    Debug.LogError("Wrong photo message tag");
                    return;
                }

                chat.Execute(ChatEvent.Photo(chat.ChatId, line, chatSpeaker), story);
                break;

            case "flagSet": // '#flagSet:hex' means set the color of the textbox
                // A colour that does not parse is reported; the line still plays, in a clear box.
                if (!ColorUtility.TryParseHtmlString("#"+value, out Color newColor))
                    Debug.LogError("Wrong flag color tag: " + value);

                var newFlagEvent = ChatEvent.Flag(chat.ChatId, line, newColor);
                chat.Execute(newFlagEvent, story);
                break;

            case "dayskip": // Moves the next day: '#dayskip:{day}'
                // Repurpose dayskip value to possibly  choice messages
                chat.Execute(ChatEvent.Dayskip(chat.ChatId, line), story);
                // Runs after the event was started, which left the chat in WaitingForDayskip; skip
                // mode is then turned off so the next day does not start in skip mode.
                chatManager.HandleDaySkip(value, false);
                chat.SkipActive(false);
                break;

            case "timeskip": // Adds time to clock: #timeskip:{minutes}
                // ChatEvents continue seemlessly loading buffered content.
                ServerLocator.Instance.CornerClock.ProgressTime(int.Parse(value));
                break;

            case "ending":
                UnlockEnding(value);
                break;
            case "tutorial":
                // Sets the key to 1 whether or not it was set before.
                PlayerPrefs.SetInt("tutorialCompleted", 1);
                break;
        }
    }

    private void UnlockEnding(string endingId)
    {
        var route = ServerLocator.Instance.RouteRegistry.CurrentRoute;
        var progression = route.progressData;
        EndingDefinition ending = route.GetEnding(endingId);
        // The popup appears only when the route defines the ending; the id is recorded either way.
        if(ending!= null)
            PopupMessage.CreateEnding(ending.image, ending.displayName);
        // Saved even when the ending is known, so the ended story state reaches the file.
        if (!progression.unlockedEndings.Contains(endingId))
            progression.unlockedEndings.Add(endingId);
        RouteProgressStorage.Save(progression);
    }
}
