/*
 * Serializable progress node records: the full node with its jump points and owned stitches, a
 * reduced record holding only the id and isPatreonOnly, and the FlowDirection values.
 */
using System.Collections.Generic;

[System.Serializable]
public class ProgressNodeData
{
    public string nodeId;
    public string title;
    public bool isPatreonOnly;
    public bool isUnlocked;
    public bool isVisited;
    public bool isEnding;
    public string endingId;
    public FlowDirection flowDirection;


    public List<JumpPointData> jumpPoints = new();
    public HashSet<string> ownedStitches = new();

}

[System.Serializable]
public class PatreonProgressNode
{
    public string nodeId;
    public bool isPatreonOnly;
}

public enum FlowDirection
{
    Down,
    Left,
    Right,
    DownLeft,
    DownRight
}
