/*
 * Serializable save records: a jump point's resume position, label, unlock state and serialized
 * story state, plus per-chat backlog line snapshots.
 */
using System.Collections.Generic;

[System.Serializable]
public class JumpPointData
{
    public string stitchPath;
    public string chatId;
    public string timeLabel;
    public string firstMessage;
    public bool unlocked;

    public string storyStateJson;

    public List<BacklogChatSave> backlogChats = new List<BacklogChatSave>();
}

[System.Serializable]
public class BacklogChatSave
{
    public string chatId;
    public List<string> lines = new List<string>();
}
