/*
 * Static shortcuts to route progress held on RouteRegistry's definitions. A node counts as
 * unlocked when any of its jump points is unlocked, whatever its stored flag says. An ending
 * counts only if the node is an ending whose id is among the route's unlocked endings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RouteProgressService
{
    public static RouteProgressData Current => ServerLocator.Instance.RouteRegistry.CurrentRoute.progressData;

    public static IEnumerable<ProgressNodeData> GetNodes(string routeId)
    {
        return ServerLocator.Instance.RouteRegistry.GetRoute(routeId).progressData.nodes.Values;
    }

    public static bool IsNodeUnlocked(string routeId, string nodeId)
    {
        // An unknown node id makes the dictionary indexer throw.
        return ServerLocator.Instance.RouteRegistry.GetRoute(routeId).progressData.nodes[nodeId].jumpPoints.Any(j => j.unlocked);
    }
    public static bool IsNodeUnlocked(RouteDefinition route, string nodeId)
    {
        return route.progressData.nodes[nodeId].jumpPoints.Any(j => j.unlocked);
    }

    public static bool IsEndingUnlocked(string routeId, string nodeId)
    {
        // True for an ending node whose ending has been reached.
        var progress = ServerLocator.Instance.RouteRegistry.GetRoute(routeId).progressData;
        return progress.nodes.TryGetValue(nodeId, out var node) && node.isEnding && progress.unlockedEndings.Contains(node.endingId);
    }
}
