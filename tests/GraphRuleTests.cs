/*
 * Facts on the route progress graph built from a route's ink story. RouteProgressBuilder turns
 * tags and diverts into nodes, edges and jump points. FlowchartLayoutBuilder places the reachable
 * nodes on a depth and lane grid, and FlowchartValidator reports coverage, cycle, duplicate and
 * branch problems. RouteProgressStorage saves and reloads progress under the persistent data path.
 * Hand-made graphs from the Graph helper let the layout and validator rules be checked apart from
 * any story. The storage facts first point persistentDataPath at a fresh temporary folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules of the progress graph: builder, layout, validator and saved progress.</summary>
public class GraphRuleTests
{
    /// <summary>
    /// Picks route1 out of a new Data by routeId; Single throws if it is missing or appears twice.
    /// </summary>
    static RouteDefinition Route1() => new Data().routes.Single(r => r.routeId == "route1");

    [Fact]
    public void BuilderReadsProgressTagsDivertsAndJumpPointsFromTheStory()
    {
        var data = RouteProgressBuilder.Build(Route1());

        // Maps each node id to its flow direction; ToDictionary would throw on a repeated node id.
        var directions = data.nodes.Values.ToDictionary(n => n.nodeId, n => n.flowDirection);
        Assert.Equal(FlowDirection.Down, directions["A"]);
        Assert.Equal(FlowDirection.Right, directions["B"]);
        Assert.Equal(FlowDirection.DownLeft, directions["C"]);
        Assert.Equal(FlowDirection.Down, directions["D"]);
        Assert.Equal(FlowDirection.DownRight, directions["good"]);
        Assert.Equal(FlowDirection.Left, directions["bad"]);
        // Node C's title is expected to be the day name Tuesday.
        Assert.Equal("Tuesday", data.nodes["C"].title);

        // Untagged stitches belong to the node that diverts to them; a loop adds no edge.
        Assert.Equal(new[] { "route1.chat_loop", "route1.sam_intro", "route1.selfie" }, data.nodes["B"].ownedStitches.OrderBy(s => s));
        // A leads only to B and B only to C, so the stitches B owns add no edges of their own.
        Assert.Equal(new[] { "B" }, data.nodeEdges["A"]);
        Assert.Equal(new[] { "C" }, data.nodeEdges["B"]);
        Assert.Equal(new[] { "bad", "good" }, data.nodeEdges["D"].OrderBy(s => s));
        // The divert marked //IGNORE adds no edge back from the bad ending.
        Assert.False(data.nodeEdges.ContainsKey("bad"));

        // The good node is marked as an ending, and its ending id matches the node id.
        Assert.True(data.nodes["good"].isEnding);
        Assert.Equal("good", data.nodes["good"].endingId);
        // No jump point on a loop or a #noJumpPoint: stitch.
        Assert.Equal(new[] { "route1.good_end" }, data.nodes["good"].jumpPoints.Select(j => j.stitchPath));
        Assert.DoesNotContain(data.nodes["B"].jumpPoints, j => j.stitchPath == "route1.chat_loop");

        // D has exactly one jump point. Its chat, time label and first message come from the
        // build; the message is trimmed before the check.
        var decision = data.nodes["D"].jumpPoints.Single();
        Assert.Equal(("mia", "Wednesday 07:30", "Dinner tonight?"), (decision.chatId, decision.timeLabel, decision.firstMessage.Trim()));
        var intro = data.nodes["A"].jumpPoints.Single();
        // Where the intro carries no time, the label is Unknown.
        Assert.Equal(("Unknown", "Hey, it's Mia!"), (intro.timeLabel, intro.firstMessage.Trim()));
    }

    [Fact]
    public void WithoutTheIgnoreMarkOrWrittenInFullADivertAddsItsEdge()
    {
        // Removing the //IGNORE marker gives the bad ending its edge back to D. Writing the short
        // divert as the full path route1.sam_intro still leaves A with its single edge to B.
        var route = Route1();
        route.inkSourceFile = new TextAsset(route.inkSourceFile.text.Replace("//IGNORE", "")
            .Replace("-> sam_intro", "-> route1.sam_intro"));
        var data = RouteProgressBuilder.Build(route);
        Assert.Equal(new[] { "D" }, data.nodeEdges["bad"]);
        Assert.Equal(new[] { "B" }, data.nodeEdges["A"]);
    }

    /// <summary>
    /// Builds a route r by hand. Each node gets one jump point k.&lt;id&gt;, which covers that
    /// stitch for the validator. A node gets an edge set only when it has children, so leaves have
    /// no nodeEdges key.
    /// </summary>
    static RouteProgressData Graph(params (string id, FlowDirection dir, string[] to)[] nodes)
    {
        var data = new RouteProgressData { routeId = "r" };
        foreach (var (id, dir, to) in nodes)
        {
            data.nodes[id] = new ProgressNodeData { nodeId = id, flowDirection = dir };
            data.nodes[id].jumpPoints.Add(new JumpPointData { stitchPath = "k." + id });
            if (to.Length > 0)
                data.nodeEdges[id] = new HashSet<string>(to);
        }
        return data;
    }

    [Fact]
    public void LayoutPlacesEachChildByItsDirectionAndLeavesUnreachableNodesOut()
    {
        var layout = FlowchartLayoutBuilder.Build(Graph(
            ("P", FlowDirection.Down, new[] { "D", "L", "R", "DL", "DR" }),
            ("D", FlowDirection.Down, new string[0]),
            ("L", FlowDirection.Left, new string[0]),
            ("R", FlowDirection.Right, new string[0]),
            ("DL", FlowDirection.DownLeft, new string[0]),
            ("DR", FlowDirection.DownRight, new[] { "X" }),
            ("X", FlowDirection.Down, new string[0]),
            ("Lost", FlowDirection.Down, new[] { "Gone" }),
            ("Gone", FlowDirection.Down, new string[0])));

        // P sits at depth 0, lane 0. Down adds one to depth, Left and Right move the lane by one
        // at the same depth, and the diagonals do both. X, Down from DR at (1,1), lands at (2,1).
        var cells = layout.nodes.Values.ToDictionary(n => n.nodeId, n => (n.depth, n.lane));
        Assert.Equal((0, 0), cells["P"]);
        Assert.Equal((1, 0), cells["D"]);
        Assert.Equal((0, -1), cells["L"]);
        Assert.Equal((0, 1), cells["R"]);
        Assert.Equal((1, -1), cells["DL"]);
        Assert.Equal((1, 1), cells["DR"]);
        Assert.Equal((2, 1), cells["X"]);
        // Lost and Gone can't be reached from P, the first node, so they get no cell. Lost's edge
        // is not among the six, which are P's five plus DR to X.
        Assert.False(cells.ContainsKey("Lost"));
        Assert.False(cells.ContainsKey("Gone"));
        Assert.Equal(6, layout.edges.Count);
        // A graph with no nodes yields an empty layout rather than an error.
        Assert.Empty(FlowchartLayoutBuilder.Build(new RouteProgressData()).nodes);
    }

    [Fact]
    public void LayoutOfACycleStartsFromTheFirstNode()
    {
        var layout = FlowchartLayoutBuilder.Build(Graph(
            ("A", FlowDirection.Down, new[] { "B" }),
            ("B", FlowDirection.Right, new[] { "A" })));
        // A is placed first at the origin and B, Right of it, at lane 1. B's edge back to A is
        // kept as the second edge but does not move A.
        Assert.Equal((0, 0), (layout.nodes["A"].depth, layout.nodes["A"].lane));
        Assert.Equal((0, 1), (layout.nodes["B"].depth, layout.nodes["B"].lane));
        Assert.Equal(2, layout.edges.Count);
    }

    [Fact]
    public void ValidatorReportsCoverageCyclesAndDuplicateStitches()
    {
        // An empty graph has nothing to report and no errors.
        var empty = FlowchartValidator.Validate(new RouteProgressData());
        Assert.False(empty.hasErrors);

        // A and B point at each other, B also branches to C and E, and E loses its only jump
        // point.
        var data = Graph(("A", FlowDirection.Down, new[] { "B" }), ("B", FlowDirection.Down, new[] { "A", "C", "E" }),
            ("C", FlowDirection.Down, new string[0]), ("E", FlowDirection.Down, new string[0]));
        data.nodes["E"].jumpPoints.Clear();
        // k.A is covered by A's jump point; k.hidden belongs to no node, so only it is reported as
        // uncovered.
        data.visitedStitches.Add("k.A");
        data.visitedStitches.Add("k.hidden");
        // Adding k.A to B and C gives that stitch three owners, and each later owner is reported
        // paired with A.
        data.nodes["B"].jumpPoints.Add(new JumpPointData { stitchPath = "k.A" });
        data.nodes["C"].jumpPoints.Add(new JumpPointData { stitchPath = "k.A" });

        var result = FlowchartValidator.Validate(data);
        Assert.True(result.hasErrors);
        Assert.Contains("[Flowchart] Stitch 'k.hidden' is not covered by any progress node.", result.warnings);
        Assert.DoesNotContain(result.warnings, w => w.Contains("'k.A' is not covered"));
        Assert.Contains("[Flowchart] Cycle detected involving node 'A'.", result.warnings);
        Assert.Contains("[Flowchart] Stitch 'k.A' belongs to both 'A' and 'B'.", result.warnings);
        Assert.Contains("[Flowchart] Stitch 'k.A' belongs to both 'A' and 'C'.", result.warnings);
        // B branches to A, C and E; only E declares no jump point.
        Assert.Single(result.warnings, w => w.Contains("Branch from"));
        Assert.Contains("[Flowchart] Branch from 'B' leads to 'E' but no progress node was declared after branching.", result.warnings);

        // The diverts of a story without loops make no cycle.
        Assert.False(FlowchartValidator.Validate(RouteProgressBuilder.Build(Route1())).hasErrors);
    }

    [Fact]
    public void ValidationAtStartLogsTheProblemsOfSavedProgress()
    {
        // A fresh folder keeps saves from other facts out of this start.
        string dir = Path.Combine(Path.GetTempPath(), "phone-chat-tests", System.Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = dir;
        var saved = new RouteProgressData { routeId = "route1" };
        saved.visitedStitches.Add("route1.chat_loop");
        // route1.chat_loop is a loop stitch with no jump point, so the validator that runs while
        // the scene starts finds it uncovered.
        RouteProgressStorage.Save(saved);

        var log = new StringWriter();
        var stderr = System.Console.Error;
        // Console.Error is swapped for a StringWriter only around the start and restored in
        // finally, so a throw from Start does not leave the error stream captured.
        System.Console.SetError(log);
        try { SceneBuilder.Start(dir); }
        finally { System.Console.SetError(stderr); }
        Assert.Contains("[Flowchart] Stitch 'route1.chat_loop' is not covered by any progress node.", log.ToString());
    }

    [Fact]
    public void SavedProgressRoundTripsAndASaveOfAnotherRouteIsIgnored()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "phone-chat-tests", System.Guid.NewGuid().ToString("N"));
        var route = Route1();
        // The jump point, node lock, visited stitches, endings, gallery items and story state are
        // all set before the save, so each can be checked after the load.
        var played = RouteProgressBuilder.Build(route);
        var jump = played.nodes["D"].jumpPoints.Single();
        jump.unlocked = true;
        jump.storyStateJson = "{state}";
        jump.backlogChats.Add(new BacklogChatSave { chatId = "mia", lines = { "Text|Contact|Hi" } });
        played.nodes["D"].isUnlocked = true;
        played.visitedStitches.Add("route1.decision");
        played.unlockedEndings.Add("good");
        played.unlockedGalleryItems.Add("mia_1");
        played.storyStateJson = "{story}";
        RouteProgressStorage.Save(played);

        // Load fills a freshly built graph in place; A was never unlocked, so it stays locked.
        var loaded = RouteProgressBuilder.Build(route);
        RouteProgressStorage.Load(loaded);
        Assert.Equal("{story}", loaded.storyStateJson);
        Assert.True(loaded.nodes["D"].isUnlocked);
        Assert.False(loaded.nodes["A"].isUnlocked);
        var restored = loaded.nodes["D"].jumpPoints.Single();
        Assert.Equal("{state}", restored.storyStateJson);
        Assert.Equal("Text|Contact|Hi", restored.backlogChats.Single().lines.Single());
        Assert.Equal(new[] { "route1.decision" }, loaded.visitedStitches);
        Assert.Equal(new[] { "good" }, loaded.unlockedEndings);
        Assert.Equal(new[] { "mia_1" }, loaded.unlockedGalleryItems);

        string path = Path.Combine(Application.persistentDataPath, "route_progress", "route1.json");
        // Renaming the route id inside route1.json makes the file claim another route, and Load
        // then leaves the new graph empty of saved state.
        File.WriteAllText(path, File.ReadAllText(path).Replace("\"route1\"", "\"route2\""));
        var other = RouteProgressBuilder.Build(route);
        RouteProgressStorage.Load(other);
        Assert.Null(other.storyStateJson);
        Assert.Empty(other.visitedStitches);
    }
}
