using System.Collections.Generic;
using System.Linq;

public static class ProgressGraphUtils
{
    /// <summary>
    /// Maps each node to the distinct nodes owning a stitch its jump points reach; nodes with no
    /// resolvable target get no entry.
    /// </summary>
    public static Dictionary<string, List<string>> BuildOutgoingEdges(RouteProgressData progress)
    {
        var edges = new Dictionary<string, List<string>>();

        foreach (var node in progress.nodes.Values)
        {
            foreach (var jp in node.jumpPoints)
            {
                string targetNode =
                    FindNodeContainingStitch(progress, jp.stitchPath);

                if (targetNode == null)
                    continue;

                if (!edges.TryGetValue(node.nodeId, out var list))
                {
                    list = new();
                    edges[node.nodeId] = list;
                }

                // Duplicate targets are dropped, so several jump points to one node give one edge.
                if (!list.Contains(targetNode))
                    list.Add(targetNode);
            }
        }

        return edges;
    }

    /// <summary>
    /// Returns the first node that has a jump point with this exact stitch path, or null; a node
    /// can match its own stitch.
    /// </summary>
    private static string FindNodeContainingStitch(RouteProgressData progress, string stitch)
    {
        foreach (var node in progress.nodes.Values)
        {
            if (node.jumpPoints.Any(j => j.stitchPath == stitch))
                return node.nodeId;
        }

        return null;
    }
}
