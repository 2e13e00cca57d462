/*
 * Builds a route's progress graph from its compiled ink story and its ink source text. Build lists
 * every stitch in the compiled story and reads progress: tags to create nodes. It then scans the
 * source lines for -> jumps to give each stitch its targets, and spreads each tagged node's
 * ownership along those targets by depth-first search. Jumps between different nodes become node
 * edges, and a last pass adds ending marks and jump points to each owned stitch. BuildJumpPoint
 * runs the story forward from a stitch, so it moves the story's position.
 */
using Ink.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public static class InkInspector
{
    /// <summary>
    /// Yields "Knot.Stitch" for each named child of each knot container. Knots without stitches,
    /// and named content that isn't a Container, yield nothing.
    /// </summary>
    public static IEnumerable<string> GetAllStitches(Story story)
    {
        foreach (string knot in story.mainContentContainer.namedContent.Keys)
        {
            if (story.mainContentContainer.namedContent[knot] is not Container c)
                continue;

            foreach (string stitch in c.namedContent.Keys)
                yield return $"{knot}.{stitch}";
        }
    }
}
/// <summary>
/// Working record for one stitch during Build: its bare name, any node id from an explicit progress
/// tag, and the full paths its jumps lead to, with duplicates allowed.
/// </summary>
class RuntimeStitch
{
    public string fullPath; // "Knot.Stitch" dot notation
    public string stitchName;
    public string progressNodeId;
    public List<string> targets = new();
}
public static class RouteProgressBuilder
{
    /// <summary>
    /// Needs both inkAsset (compiled story) and inkSourceFile (source text); a missing one throws
    /// before any data is built.
    /// </summary>
    public static RouteProgressData Build(RouteDefinition route)
    {

        Story story = new(route.inkAsset.text);
        RouteProgressData data = new RouteProgressData
        {
            routeId = route.routeId
        };

        // Parse all stitches
        Dictionary<string, RuntimeStitch> stitchGraph = new(); // fullPath -> info
        // Filled only by DFSAssign, so a stitch missing here has no owning node.
        Dictionary<string, string> stitchToNode = new(); // fullPath -> node
        // Helper: DFS unlock assignment

        void DFSAssign(string stitch, string nodeId)
        {

            // First writer wins. Once a stitch is owned, later walks stop there, which also ends
            // cycles in the jump graph.
            if (stitchToNode.ContainsKey(stitch)) return;
            // Indexes stitchGraph directly, so every caller passes an existing key; the target
            // loop below checks that. A stitch tagged with a different node ends the walk, leaving
            // it and what follows to that node's own walk.
            RuntimeStitch info = stitchGraph[stitch];

            // override with explicit progress assignment
            if (!string.IsNullOrEmpty(info.progressNodeId) && info.progressNodeId != nodeId)
                return;

            stitchToNode[stitch] = nodeId;
            // The node always exists here, because every nodeId passed in comes from a progress
            // tag that registered it.
            data.nodes[nodeId].ownedStitches.Add(stitch);

            foreach (var target in info.targets)
            {
                if (stitchGraph.ContainsKey(target))
                    DFSAssign(target, nodeId);
            }
        }

        // Keyed by bare stitch name. If two knots share a stitch name, the one enumerated later
        // wins: "Intro.Home" then "Park.Home" leaves "Home" mapped to "Park.Home".
        Dictionary<string, string> stitchNameToPath = new(); // "Home" -> "Knot.Home"

        foreach (string stitch in InkInspector.GetAllStitches(story))
        {
            data.orderedStitches.Add(stitch);
            string fullPath = stitch;
            // Takes the text after the last dot, so "Day1.Home" gives "Home".
            string name = stitch.Contains(".") ? stitch.Substring(stitch.LastIndexOf('.') + 1) : stitch;
            stitchNameToPath[name] = fullPath; // for resolving target names

            RuntimeStitch info = new RuntimeStitch { fullPath = fullPath, stitchName = name };
            stitchGraph.Add(fullPath, info);

            // Parse tags
            List<string> tags = story.TagsForContentAtPath(stitch);
            if (tags != null)
            {
                foreach (string tag in tags)
                {
                    if (tag.StartsWith("progress:"))
                    {
                        // "progress:day1.Morning.dright" splits into node "day1", title "Morning"
                        // and direction DownRight. With two parts, or four or more, the direction
                        // stays Down.
                        string[] split = tag.Substring("progress:".Length).Split('.');

                        if (split.Length < 2)
                        {
                            Debug.LogError($"Invalid progress tag format: {tag}");
                            continue;
                        }

                        string nodeId = split[0].Trim();
                        string title = split[1].Trim();
                        FlowDirection progDir = FlowDirection.Down;
                        if (split.Length == 3)
                        {
                            progDir = ParseDirection(split[2]);
                        }

                        // Register node if not already created
                        if (!data.nodes.TryGetValue(nodeId, out var node))
                        {
                            // The first tag seen for a node id fixes its title and direction;
                            // later tags with the same id only mark their own stitch.
                            node = new ProgressNodeData
                            {
                                nodeId = nodeId,
                                title = title,
                                flowDirection = progDir
                            };
                            data.nodes.Add(nodeId, node);
                        }

                        // A stitch with several progress tags keeps the last one.
                        info.progressNodeId = nodeId;
                    }
                }
            }
        }

        // Jump origins come from the latest single-"=" stitch header above the jump. Lines
        // starting with "===" are not tracked.
        string[] knotLines = route.inkSourceFile.text.Split('\n');
        string currentKnot = null;

        foreach (string rawLine in knotLines)
        {
            string trimmed = rawLine.Trim();
              // Track knot name
            if (trimmed.StartsWith("=") && !trimmed.StartsWith("==="))
            {
                // A header such as "= Home =" gives "Home", which is later resolved to its full
                // path by name.
                currentKnot = trimmed.Substring(1).Trim().TrimEnd('=').Trim();
                continue;
            }

            // Lines before any stitch header and lines marked //IGNORE add no target. Only the
            // first arrow on a line is read.
            if (trimmed.Contains("->") && currentKnot != null && !trimmed.Contains("//IGNORE"))
            {
                int arrowIndex = trimmed.IndexOf("->");
                if (arrowIndex >= 0)
                {
                    // From "* [Go] -> Park # x", this gives "Park # x"; the # cut and the
                    // first-word split then leave "Park".
                    string targetPart = trimmed.Substring(arrowIndex + 2).Trim();

                    if (!string.IsNullOrEmpty(targetPart))
                    {
                        // Strip inline comments (# xyz)
                        int commentIndex = targetPart.IndexOf('#');
                        if (commentIndex >= 0)
                            targetPart = targetPart.Substring(0, commentIndex).Trim();

                        // Take only the first token (stop at space)
                        string targetName = targetPart.Split(' ')[0].Trim();

                        // A jump to END adds no target.
                        if (targetName == "END")
                            continue;
                        // Both must exist in our stitch resolution map; a "Knot.Stitch" target
                        // is a path already.
                        string toPath = targetName;
                        // The origin's stitch name must resolve to a path. The target resolves
                        // either as a full "Knot.Stitch" path or by bare stitch name. Jumps that
                        // resolve to neither, such as to a bare knot, are dropped.
                        if (stitchNameToPath.TryGetValue(currentKnot, out string fromPath) &&
                            (stitchGraph.ContainsKey(toPath) || stitchNameToPath.TryGetValue(targetName, out toPath)))
                        {
                            stitchGraph[fromPath].targets.Add(toPath);
                        }
                    }
                }
                continue;
            }

        }

        // Resolve node assignment (explicit and inherited)
        foreach (var kvp in stitchGraph)
        {
            // Every tagged stitch starts a walk with its own node. Dictionary order decides which
            // node first claims an untagged stitch reachable from two nodes.
            if (!string.IsNullOrEmpty(kvp.Value.progressNodeId))
            {
                DFSAssign(kvp.Key, kvp.Value.progressNodeId);
            }
        }

        // Build node edges based on jumps
        foreach (var info in stitchGraph.Values)
        {
            string originNode;

            if (!stitchToNode.TryGetValue(info.fullPath, out originNode))
                continue; // Don't build edge from an unowned stitch

            // An edge is made only from an owned stitch to an owned stitch of a different node. A
            // target whose path contains "loop" or "Loop" never makes an edge.
            foreach (var target in info.targets)
            {
                if (stitchToNode.TryGetValue(target, out string targetNodeId)
                    && originNode != targetNodeId
                    && !target.Contains("loop") && !target.Contains("Loop"))
                {
                    RegisterEdge(originNode, targetNodeId, data);
                }
            }
        }

        // Assign jump points and ending nodes
        foreach (string stitch in InkInspector.GetAllStitches(story))
        {
            // Unowned stitches and loop-named stitches get no ending mark or jump point.
            if (!stitchToNode.TryGetValue(stitch, out string nodeId))
                continue;
            if(stitch.Contains("loop") || stitch.Contains("Loop"))
                continue;


            List<string> sTags = story.TagsForContentAtPath(stitch);
            // A stitch with no tags at all gets no jump point and no ending mark.
            if (sTags == null)
                continue;

            ProgressNodeData nodeData = data.nodes[nodeId];

            // Tag check for endingNode
            foreach (var tag in sTags)
            {
                // Within a stitch the first endingNode: tag wins. A node owning several ending
                // stitches keeps the id of the last one processed.
                if (tag.StartsWith("endingNode:"))
                {
                    string endingId = tag.Substring("endingNode:".Length).Trim();
                    nodeData.isEnding = true;
                    nodeData.endingId = endingId;
                    break;
                }
            }

            // Create a jump point unless disabled
            if (!sTags.Any(tag => tag.StartsWith("noJumpPoint:")))
            {
                // Each owned, tagged stitch without a noJumpPoint: tag adds one jump point, so a
                // node can hold several, in stitch order.
                nodeData.jumpPoints.Add(BuildJumpPoint(story, stitch, sTags));
            }
        }
        // Warns for each non-loop stitch that no walk reached, such as an untagged stitch with no
        // resolved jump from an owned stitch.
        foreach (var stitch in stitchGraph.Keys)
        {
            if (!stitch.Contains("loop") && !stitch.Contains("Loop"))
            {
                if (!stitchToNode.ContainsKey(stitch))
                    Debug.LogWarning($"Stitch '{stitch}' is not owned by any progress node.");
            }
        }
        return data;
    }

    static bool HasChatTag(List<string> tags) =>
        tags.Any(t => t.StartsWith("chat:"));

    static JumpPointData BuildJumpPoint(Story story, string stitch, List<string> sTags)
    {
        JumpPointData jp = new();
        jp.stitchPath = stitch;

        // Read tags for chatId
        foreach (var tag in sTags)
        {
            // Only tags with exactly one colon are read, so "chat:a:b" is skipped; a later chat:
            // tag replaces an earlier one.
            var parts = tag.Split(':');
            if (parts.Length != 2)
                continue;

            switch (parts[0])
            {
                case "chat":
                    jp.chatId = parts[1];
                    break;
            }
        }

        // Simulate reading ALL text from this stitch (ignoring choices)
        // This moves the Story that Build goes on using; the tag lookups that follow there pass
        // explicit paths.
        story.ChoosePathString(stitch, true);

        bool foundMessage = false;
        // The story continues until a line carries an sp: tag, the story cannot continue, or
        // eleven lines pass with no message (safety reaches 11). On each line, whichever of
        // dayskip: and sp: comes first in the tag list is the only one seen.
        int safety = 0;

        while (story.canContinue)
        {
            string line = story.Continue().Trim();

            foreach (var tag in story.currentTags)
            {
                if(tag.StartsWith("dayskip:"))
                {
                    jp.timeLabel = line;
                    break;
                }
                if (!foundMessage && tag.StartsWith("sp:"))
                {
                    foundMessage = true;
                    jp.firstMessage = line;
                    break;
                }
            }
            if (foundMessage ) break;

            if (++safety > 10) {
                Debug.Log("JumpPoint Failed to find Message in 10 lines");
                break;
            }
               
        }
        // Without a dayskip: line the label becomes "Unknown". The error below can then only come
        // from a missing chat tag or message, and the jump point is returned either way.
        if(jp.timeLabel == null)
        {
            jp.timeLabel = "Unknown";
        }
        if(jp.chatId == null || jp.timeLabel == null || jp.firstMessage == null)
        {
            Debug.LogError($"Jump point couldn't initialize at {stitch}");
        }
        return jp;
    }

    /// <summary>
    /// Creates the target set on first use; the HashSet drops repeated edges between the same two
    /// nodes.
    /// </summary>
    static void RegisterEdge(string from, string to, RouteProgressData data)
    {
        if (!data.nodeEdges.ContainsKey(from))
            data.nodeEdges[from] = new HashSet<string>();

        data.nodeEdges[from].Add(to);

    }

    static FlowDirection ParseDirection(string dirString)
    {
       
        // Matching ignores case and surrounding spaces, so " DRight " gives DownRight. Any other
        // text logs a warning and gives Down.
        switch (dirString.Trim().ToLowerInvariant())
        {
            case "down":
                return FlowDirection.Down;

            case "left":
                return FlowDirection.Left;

            case "right":
                return FlowDirection.Right;

            case "dleft":
                return FlowDirection.DownLeft;

            case "dright":
                return FlowDirection.DownRight;

            default:
                Debug.LogWarning($"Invalid flow direction '{dirString}'. Defaulting to Down.");
                return FlowDirection.Down;
        }
    }
}
