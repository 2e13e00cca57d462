using System.Collections.Generic;

public static class ProgressGraphUtils
{
    /// <summary>
    /// Maps each node to the distinct nodes that the builder found its stitches divert to; nodes
    /// with no such target get no entry.
    /// </summary>
    public static Dictionary<string, List<string>> BuildOutgoingEdges(RouteProgressData progress)
    {
        var edges = new Dictionary<string, List<string>>();

        foreach (var node in progress.nodes.Values)
        {
            if (!progress.nodeEdges.TryGetValue(node.nodeId, out var targets))
                continue;

            foreach (var targetNode in targets)
            {
                if (!edges.TryGetValue(node.nodeId, out var list))
                {
                    list = new();
                    edges[node.nodeId] = list;
                }

                // Duplicate targets are dropped, so each target gives one edge.
                if (!list.Contains(targetNode))
                    list.Add(targetNode);
            }
        }

        return edges;
    }
}
