/*
 * Keeps each chat's history as a text file named by chat id in a backlog folder under the
 * persistent data path, one event per line as type|speaker|content. WriteEvent appends lines, and
 * LoadChatHistory replays a file into its ChatHandler and reports the last text or photo as the
 * chat's preview. The snapshot pair copies the tail of every active chat's file into save data and
 * writes it back. The clear methods remove files, on-screen message objects, or both.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;

public class BacklogManager : MonoBehaviour
{
    private string backlogDirectory;
    /// <summary>
    /// Most lines kept per chat in a snapshot: a 100-line file keeps its last 70, and a 40-line
    /// file keeps all 40.
    /// </summary>
    private const int SNAPSHOT_MESSAGE_CAP = 70;

    private void Awake()
    {
        backlogDirectory = Path.Combine(Application.persistentDataPath, "backlog");
        EnsureBacklogDirectory();
    }

    private void EnsureBacklogDirectory()
    {
        if (!Directory.Exists(backlogDirectory))
        {
            Directory.CreateDirectory(backlogDirectory);
        }
    }

    public void WriteEvent(string chatId, ChatEvent evt)
    {
        // Checked again on each write so the append still works if the folder was removed after
        // Awake.
        EnsureBacklogDirectory();

        string path = GetPath(chatId);

        // Trim acts on the whole line, so whitespace at the end of the content is not stored.
        string line =
            $"{evt.type}|{evt.speaker}|{evt.content}".Trim();

        using (StreamWriter sw = File.AppendText(path))
        {
            sw.WriteLine(line);
        }
    }

    public void LoadChatHistory(ChatHandler chat)
    {
        string path = GetPath(chat.ChatId);
        if (!File.Exists(path)) return;

        // Tracks the newest text or photo event; photo and camera events are reported as the word
        // Photo.
        string lastPrintedRealText = null;

        using (StreamReader sr = File.OpenText(path))
        {
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (TryParseEvent(line, out ChatEvent evt))
                {
                    chat.RebuildFromBacklog(evt);

                    if (evt.type == ChatEventType.Text)
                        lastPrintedRealText = evt.content;

                    if (evt.type == ChatEventType.Photo || evt.type == ChatEventType.Camera)
                        lastPrintedRealText = "Photo";
                }
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(chat.ChatWindow.GetComponent<RectTransform>());

        if (!string.IsNullOrWhiteSpace(lastPrintedRealText))
        {
            ServerLocator.Instance.ChatManager.NotifyMessagePrinted(
                chat.ChatId,
                ChatHandler.FixRedactedUnityProblemsWithText(lastPrintedRealText)
            );
        }
    }

    private bool TryParseEvent(string line, out ChatEvent evt)
    {
        evt = default;

        string[] split = line.Split('|');
        // Exactly three fields are required, so a line whose content contains a pipe, or any
        // malformed line, is skipped by LoadChatHistory rather than stopping it.
        if (split.Length != 3)
            return false;

        if (!System.Enum.TryParse(split[0], out ChatEventType type))
            return false;

        if (!System.Enum.TryParse(split[1], out ChatSpeaker speaker))
            return false;

        evt = new ChatEvent
        {
            type = type,
            speaker = speaker,
            content = split[2]
        };

        return true;
    }

    public List<BacklogChatSave> CaptureBacklogSnapshot()
    {
        List<BacklogChatSave> snapshot = new List<BacklogChatSave>();

        foreach (var kvp in ServerLocator.Instance.ChatManager.ActiveChats)
        {
            string chatId = kvp.Key;
            string path = GetPath(chatId);

            BacklogChatSave backlogSave = new BacklogChatSave
            {
                chatId = chatId
            };

            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                // The skip count is the length minus the cap, floored at zero so that short files
                // keep every line.
                backlogSave.lines = lines
                    .Skip(Mathf.Max(0, lines.Length - SNAPSHOT_MESSAGE_CAP))
                    .ToList();
            }

            snapshot.Add(backlogSave);
        }

        return snapshot;
    }

    public void RestoreBacklogSnapshot(List<BacklogChatSave> snapshot)
    {
        if (snapshot == null)
            return;

        // Every .txt file is deleted first, so chats missing from the snapshot or saved with no
        // lines end up with no file.
        ClearAllChatLogs();

        foreach (BacklogChatSave save in snapshot)
        {
            string path = GetPath(save.chatId);

            EnsureBacklogDirectory();

            if (save.lines != null && save.lines.Count > 0)
            {
                File.WriteAllLines(path, save.lines);
            }
        }

        // Only the on-screen messages are cleared here; the restored files are shown again only
        // when LoadChatHistory runs for each chat.
        ClearChatsForCurrentRoute();
    }

    public void ClearAllChatLogs()
    {
        if (!Directory.Exists(backlogDirectory))
            return;

        string[] files = Directory.GetFiles(backlogDirectory, "*.txt");

        foreach (string file in files)
        {
            File.Delete(file);
        }
    }

    public void ClearChatLog(ChatHandler chat)
    {
        string path = GetPath(chat.ChatId);
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        ClearChatUI(chat);
    }

    public void ClearLogsForRoute(RouteDefinition route)
    {
        foreach (var chat in route.chats)
        {
            string path = GetPath(chat.chatId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    public void ClearChatsForCurrentRoute()
    {
        foreach (var chat in ServerLocator.Instance.ChatManager.ActiveChats)
        {
            ClearChatUI(chat.Value);
        }
    }

    private string GetPath(string chatId)
    {
        return Path.Combine(backlogDirectory, chatId + ".txt");
    }

    private void ClearChatUI(ChatHandler chat)
    {
        Transform window = chat.ChatWindow.transform;

        // Destroy takes effect at the end of the frame, so indices stay valid while the loop walks
        // back from the last child.
        for (int i = window.childCount - 1; i >= 0; i--)
        {
            Destroy(window.GetChild(i).gameObject);
        }

        chat.ResetChat();
    }
}
