/*
 * Holds a route's built progress graph together with the player's progress on it, and converts
 * that progress to and from RouteProgressSave. ToSave copies only progress: unlocked node ids and
 * unlocked jump points, not the graph itself. ApplySave expects the graph to be built already. It
 * resets every node and jump point, then unlocks those the save names by node id or stitch path,
 * so saved entries the current graph lacks are dropped.
 */
using Ink.Runtime;
using System.Collections.Generic;
using System.Linq;
[System.Serializable]
public class RouteProgressData
{
    public string routeId;
    /// <summary>
    /// Keyed by the node id from progress tags; filled by RouteProgressBuilder.
    /// </summary>
    public Dictionary<string, ProgressNodeData> nodes = new();
    public string storyStateJson;
    public HashSet<string> visitedStitches = new();
    public HashSet<string> unlockedEndings = new();
    public HashSet<string> unlockedGalleryItems = new();
    /// <summary>
    /// Every stitch of the compiled story, in the order the builder enumerated them.
    /// </summary>
    public List<string> orderedStitches = new();
    /// <summary>
    /// Maps a node id to the ids of nodes reached from it by a jump; the builder never adds a node
    /// to its own set.
    /// </summary>
    public Dictionary<string,HashSet<string>> nodeEdges = new ();
    public bool completed;

    public RouteProgressSave ToSave(int version)
    {
        // Each backlog chat's lines are copied into a new list, so later changes to live jump
        // points don't reach the save object. The set-to-list conversions have no defined order.
        return new RouteProgressSave
        {
            routeId = routeId,
            version = version,
            storyStateJson = storyStateJson,

            visitedStitches = visitedStitches.ToList(),
            unlockedNodes = nodes.Values
                .Where(n => n.isUnlocked)
                .Select(n => n.nodeId)
                .ToList(),
            unlockedEndings = unlockedEndings.ToList(),
            unlockedGalleryItems = unlockedGalleryItems.ToList(),

            // Only save unlocked jump points
            jumpPoints = nodes.Values
                .SelectMany(n => n.jumpPoints)
                .Where(j => j.unlocked)
                .Select(j => new JumpPointData
                {
                    stitchPath = j.stitchPath,
                    chatId = j.chatId,
                    timeLabel = j.timeLabel,
                    unlocked = j.unlocked,
                    storyStateJson = j.storyStateJson,
                    backlogChats = j.backlogChats.Select(b =>
                        new BacklogChatSave
                        {
                            chatId = b.chatId,
                            lines = new List<string>(b.lines)
                        }).ToList()
                })
                .ToList()
        };
    }

    /// <summary>
    /// routeId, completed, nodes and edges are left unchanged; isVisited is cleared on every node
    /// and not restored.
    /// </summary>
    public void ApplySave(RouteProgressSave save)
    {
        storyStateJson = save.storyStateJson;
        visitedStitches = new HashSet<string>(save.visitedStitches);
        unlockedEndings = new HashSet<string>(save.unlockedEndings);
        unlockedGalleryItems = new HashSet<string>(save.unlockedGalleryItems);

        // Reset node states first
        foreach (var node in nodes.Values)
        {
            node.isUnlocked = false;
            node.isVisited = false;

            foreach (var jump in node.jumpPoints)
            {
                jump.unlocked = false;
                jump.storyStateJson = null;
                jump.backlogChats = new List<BacklogChatSave>();
            }
        }

        // Restore unlocked nodes
        foreach (string nodeId in save.unlockedNodes)
        {
            if (nodes.TryGetValue(nodeId, out ProgressNodeData node))
                node.isUnlocked = true;
        }

        // Restore jump points from save
        foreach (var savedJump in save.jumpPoints)
        {
            // Find the jump in the current route data
            foreach (var node in nodes.Values)
            {
                // Each node is searched, and within a node only the first jump point with that
                // stitch path is restored.
                var jump = node.jumpPoints.FirstOrDefault(j => j.stitchPath == savedJump.stitchPath);
                if (jump != null)
                {
                    jump.unlocked = true;
                    jump.storyStateJson = savedJump.storyStateJson;
                    jump.backlogChats = savedJump.backlogChats.Select(b => new BacklogChatSave
                    {
                        chatId = b.chatId,
                        lines = new List<string>(b.lines)
                    }).ToList();
                }
            }
        }
    }
}
