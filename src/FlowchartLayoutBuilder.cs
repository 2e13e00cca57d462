/*
 * Turns route progress data into grid coordinates for drawing a flowchart. Build first derives
 * outgoing edge lists and in-degree counts and picks an entry node with no predecessors. It then
 * walks the graph breadth-first from that node, placing each node relative to the parent it was
 * first reached from, according to the node's own flow direction. Only nodes reachable from the
 * entry are laid out, and an edge is kept only when both its ends were placed. Overlapping cells
 * are logged as errors but still recorded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Result of Build, holding the placed nodes keyed by node id plus the edges between them.
/// </summary>
public class FlowchartLayout
{
    public Dictionary<string, FlowchartNodeLayout> nodes = new();
    public List<FlowchartEdge> edges = new();
}

public class FlowchartNodeLayout
{
    public string nodeId;
    /// <summary>
    /// depth is the row counted from the entry node at 0, and lane is the sideways column, negative
    /// to the left and positive to the right.
    /// </summary>
    public int depth;
    public int lane;
    public bool isEnding;
}

public class FlowchartEdge
{
    public string fromNodeId;
    public string toNodeId;
}

public static class FlowchartLayoutBuilder
{
    public static FlowchartLayout Build(RouteProgressData progress)
    {
        var layout = new FlowchartLayout();

        // A null progress object, a null node table or an empty one yields an empty layout with a
        // warning instead of an exception.
        if (progress == null ||
            progress.nodes == null ||
            progress.nodes.Count == 0)
        {
            Debug.LogWarning("FlowchartLayoutBuilder: No nodes in progress.");
            return layout;
        }

        // ---------------------------------------------------------
        // 1. Build adjacency + incoming edge tables
        // ---------------------------------------------------------
        var outgoing = BuildOutgoingEdges(progress);
        var incoming = BuildIncomingEdges(outgoing);

        // ---------------------------------------------------------
        // 2. Identify entry node
        // ---------------------------------------------------------
        string entryNodeId = FindEntryNode(progress, incoming);

        // ---------------------------------------------------------
        // 3. Assign depth + lane using BFS
        // ---------------------------------------------------------
        AssignLayoutBFS(entryNodeId, progress, outgoing, layout);

        // ---------------------------------------------------------
        // 4. Build edges
        // ---------------------------------------------------------
        foreach (var (from, targets) in outgoing)
        {
            foreach (var to in targets)
            {
                // Edges touching a node the walk never reached are dropped, so nodes unreachable
                // from the entry leave no lines behind.
                if (layout.nodes.ContainsKey(from) && layout.nodes.ContainsKey(to))
                {
                    layout.edges.Add(new FlowchartEdge
                    {
                        fromNodeId = from,
                        toNodeId = to
                    });
                }
            }
        }

        return layout;
    }

    // ---------------------------------------------------------
    // Build adjacency lists
    // ---------------------------------------------------------
    private static Dictionary<string, List<string>> BuildOutgoingEdges(RouteProgressData progress)
    {
        var outgoing = new Dictionary<string, List<string>>();

        foreach (var nodeId in progress.nodes.Keys)
        {
            // Every node gets an entry even without outgoing edges, so later lookups by node id
            // succeed. ToList copies each list, so later work on these lists never touches
            // progress.nodeEdges.
            outgoing[nodeId] = progress.nodeEdges.ContainsKey(nodeId)
                ? progress.nodeEdges[nodeId].ToList()
                : new List<string>();
        }

        return outgoing;
    }

    private static Dictionary<string, int> BuildIncomingEdges(Dictionary<string, List<string>> outgoing)
    {
        // Counts incoming edges per node. For example, edges A→B, A→C and B→C give A 0, B 1 and C
        // 2. Sources get an explicit 0, and targets that are not keys of progress.nodes are
        // counted as well.
        var incoming = new Dictionary<string, int>();

        foreach (var (from, targets) in outgoing)
        {
            if (!incoming.ContainsKey(from))
                incoming[from] = 0;

            foreach (var to in targets)
            {
                if (!incoming.ContainsKey(to))
                    incoming[to] = 0;

                incoming[to]++;
            }
        }

        return incoming;
    }

    // ---------------------------------------------------------
    // Entry node = node with no predecessors
    // ---------------------------------------------------------
    private static string FindEntryNode(RouteProgressData progress,
                                        Dictionary<string, int> incoming)
    {
        // Returns the first node, in progress.nodes key order, with no incoming edges, so with
        // several roots only that one and what it reaches are laid out. If every node has a
        // predecessor, as when all nodes form one cycle, the first key is used.
        foreach (var nodeId in progress.nodes.Keys)
        {
            if (!incoming.ContainsKey(nodeId) || incoming[nodeId] == 0)
                return nodeId;
        }

        Debug.LogWarning("No entry node found, using first node.");
        return progress.nodes.Keys.First();
    }

    // ---------------------------------------------------------
    // Find node that owns a given VisitedStitch
    // ---------------------------------------------------------
    private static string FindNodeOwningStitch(string stitch,
                                            RouteProgressData progress)
    {
        foreach (var node in progress.nodes.Values)
        {
            if (node.ownedStitches.Contains(stitch))
                return node.nodeId;
        }
        return null;
    }

    // ---------------------------------------------------------
    // BFS layout expansion
    // Depth = path length
    // Lane = vertical offset
    // ---------------------------------------------------------
    private static void AssignLayoutBFS(
        string entryNodeId,
        RouteProgressData progress,
        Dictionary<string, List<string>> outgoing,
        FlowchartLayout layout)
    {
        // visited is checked on dequeue, not on enqueue, so a node with several parents may be
        // queued more than once but is placed only at the first of those positions dequeued.
        // occupied maps each grid cell to the last node placed there.
        var visited = new HashSet<string>();
        var queue = new Queue<(string nodeId, int depth, int lane)>();
        var occupied = new Dictionary<(int depth, int lane), string>();

        // The entry node sits at depth 0, lane 0.
        queue.Enqueue((entryNodeId, 0, 0));

        while (queue.Count > 0)
        {
            var (nodeId, depth, lane) = queue.Dequeue();
            if (visited.Contains(nodeId)) continue;

            visited.Add(nodeId);

            var key = (depth, lane);
            // A collision is only logged. The new node is still placed and replaces the earlier
            // owner in occupied, so a third node landing there names the second one.
            if (occupied.TryGetValue(key, out var existing))
            {
                Debug.LogError(
                    $"Flowchart overlap at depth {depth}, lane {lane}. " +
                    $"Nodes '{existing}' and '{nodeId}' collide.");
            }
            occupied[key] = nodeId;

            layout.nodes[nodeId] = new FlowchartNodeLayout
            {
                nodeId = nodeId,
                depth = depth,
                lane = lane,
                isEnding = progress.nodes[nodeId].isEnding
            };

            if (outgoing.TryGetValue(nodeId, out var children) && children.Count > 0)
            {
                foreach (var child in children)
                {
                    // The offset comes from the child's flowDirection, not from the edge, so a
                    // node reached from two parents moves the same way from either. For example, a
                    // parent at depth 2, lane 0 places a DownLeft child at depth 3, lane -1 and a
                    // Right child at depth 2, lane 1.
                    var childNode = progress.nodes[child];

                    // A direction not handled below leaves the child on its parent's cell, which
                    // is then reported as an overlap.
                    int nextDepth = depth;
                    int nextLane = lane;

                    switch (childNode.flowDirection)
                    {
                        case FlowDirection.Down:
                            nextDepth = depth + 1;
                            nextLane = lane;
                            break;

                        case FlowDirection.Left:
                            nextDepth = depth;
                            nextLane = lane - 1;
                            break;

                        case FlowDirection.Right:
                            nextDepth = depth;
                            nextLane = lane + 1;
                            break;

                        case FlowDirection.DownLeft:
                            nextDepth = depth + 1;
                            nextLane = lane - 1;
                            break;

                        case FlowDirection.DownRight:
                            nextDepth = depth + 1;
                            nextLane = lane + 1;
                            break;
                    }

                    queue.Enqueue((child, nextDepth, nextLane));
                }
            }
        }
    }
}
