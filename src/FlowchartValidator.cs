/*
 * Checks route progress data for authoring problems and collects them as warning strings. Validate
 * runs four independent checks in a fixed order: stitch coverage, branching, cycles and duplicate
 * stitches. The result is flagged as having errors whenever any check added a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlowchartValidationResult
{
    public bool hasErrors;
    public List<string> warnings = new();
}

public static class FlowchartValidator
{
    public static FlowchartValidationResult Validate(RouteProgressData progress)
    {
        var result = new FlowchartValidationResult();

        ValidateNodeCoverage(progress, result);
        ValidateBranching(progress, result);
        ValidateCycles(progress, result);
        ValidateDuplicateStitches(progress, result);

        // There is no separate severity level, so any single warning sets hasErrors.
        result.hasErrors = result.warnings.Count > 0;
        return result;
    }

    // ---------------------------------------------------------
    // 1. Every VisitedStitch must appear in at least one jump point
    //    across all nodes.
    // ---------------------------------------------------------
    private static void ValidateNodeCoverage(
        RouteProgressData progress,
        FlowchartValidationResult result)
    {
        HashSet<string> declaredStitches = new();

        // Collect all JumpPointData.stitchPath entries
        foreach (var node in progress.nodes.Values)
        {
            foreach (var jp in node.jumpPoints)
            {
                // The set ignores repeats here, and stitches declared by more than one node are
                // reported by ValidateDuplicateStitches instead.
                declaredStitches.Add(jp.stitchPath);
            }
        }

        // Any visited stitch not declared = warning
        foreach (var stitch in progress.visitedStitches)
        {
            // Matching is an exact string comparison against the declared stitch paths.
            if (!declaredStitches.Contains(stitch))
            {
                result.warnings.Add(
                    $"[Flowchart] Stitch '{stitch}' is not covered by any progress node.");
            }
        }
    }

    // ---------------------------------------------------------
    // 2. Branching requires explicit progress nodes.
    //    If a progress node has multiple outgoing edges,
    //    each target node must have jump points.
    // ---------------------------------------------------------
    private static void ValidateBranching(
        RouteProgressData progress,
        FlowchartValidationResult result)
    {
        var outgoing = ProgressGraphUtils.BuildOutgoingEdges(progress);

        foreach (var (from, targets) in outgoing)
        {
            // A node with zero or one target is not a branch and is skipped.
            if (targets.Count <= 1)
                continue;

            // Multiple child nodes = branching
            foreach (var t in targets)
            {
                // Each branch target without jump points adds its own warning, so a three-way
                // branch can add up to three.
                if (progress.nodes[t].jumpPoints.Count == 0)
                {
                    result.warnings.Add(
                        $"[Flowchart] Branch from '{from}' leads to '{t}' " +
                        $"but no progress node was declared after branching.");
                }
            }
        }
    }

    // ---------------------------------------------------------
    // 3. Cycles detection (infinite loops)
    // ---------------------------------------------------------
    private static void ValidateCycles(
        RouteProgressData progress,
        FlowchartValidationResult result)
    {
        var outgoing = ProgressGraphUtils.BuildOutgoingEdges(progress);
        // visited is shared across all start nodes, so each node is explored once overall, while
        // stack holds only the nodes on the current search path.
        HashSet<string> visited = new();
        HashSet<string> stack = new();

        foreach (var nodeId in progress.nodes.Keys)
        {
            // The check stops at the first cycle found. The node id reported is the start node
            // from which the cycle was reached, which may lie outside the cycle itself.
            if (DetectCycle(nodeId, outgoing, visited, stack))
            {
                result.warnings.Add(
                    $"[Flowchart] Cycle detected involving node '{nodeId}'.");
                return; // Only log once
            }
        }
    }

    /// <summary>
    /// Depth-first search that returns true on reaching a node already on the current path. For
    /// example, with A→B→A, A and B are pushed and then A is found in stack. On a true result the
    /// stack is left as is, since ValidateCycles stops at the first true and never reads it again.
    /// </summary>
    private static bool DetectCycle(
        string   node,
        Dictionary<string, List<string>> outgoing,
        HashSet<string> visited,
        HashSet<string> stack)
    {
        if (stack.Contains(node))
            return true;

        // A node finished in an earlier search with no cycle below it is not explored again.
        if (visited.Contains(node))
            return false;

        visited.Add(node);
        stack.Add(node);

        if (outgoing.TryGetValue(node, out var children))
        {
            foreach (var c in children)
            {
                if (DetectCycle(c, outgoing, visited, stack))
                    return true;
            }
        }

        // A node is popped only after all its children return, so two branches that meet at the
        // same node are not mistaken for a cycle.
        stack.Remove(node);
        return false;
    }

    // ---------------------------------------------------------
    // 4. Prevent duplicate jump point declarations
    //    (Same stitch defined in multiple nodes)
    // ---------------------------------------------------------
    private static void ValidateDuplicateStitches(
        RouteProgressData progress,
        FlowchartValidationResult result)
    {
        // Maps each stitch path to the first node declaring it. Every later declaration, including
        // a repeat inside the same node, adds a warning naming that first node.
        Dictionary<string, string> seen = new();
        foreach (var node in progress.nodes.Values)
        {
            foreach (var jp in node.jumpPoints)
            {
                if (seen.TryGetValue(jp.stitchPath, out var prevNode))
                {
                    result.warnings.Add(
                        $"[Flowchart] Stitch '{jp.stitchPath}' belongs to both " +
                        $"'{prevNode}' and '{node.nodeId}'.");
                }
                else
                {
                    seen[jp.stitchPath] = node.nodeId;
                }
            }
        }
    }
}
