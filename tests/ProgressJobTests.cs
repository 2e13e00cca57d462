/*
 * End-to-end facts that play routes through the host's commands. They check endings, resuming
 * after Restart, the flowchart layout, jumping back to a saved moment and the route cards on the
 * SMG screen. Each fact starts from its own Game. A Game given a route id begins with that route
 * saved and the tutorial marked done. State built during play is read back after Restart or from
 * the files under the data folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7 to 11: endings, save and resume, the flowchart, jumps back and the route cards.</summary>
public class ProgressJobTests
{
    [Fact]
    public void AnEndingShowsItsBannerIsListedUnlockedBesideLockedAndPatronOnesAndStaysEnded()
    {
        var game = new Game("route1");
        game.Do(Game.Route1ToSelfie);
        game.Do(Game.Route1Photos);
        // Choice B and then choice A lead route1 to its good ending, Dinner date.
        game.Do("click Send", "wait 5", "click ChoiceB", "wait 10", "click Send", "wait 12", "click ChoiceA", "wait 3",
            "click Banner", "wait 1", "click Send");
        Assert.True(game.WaitFor("EndingBanner", 3));
        Assert.Contains("Name \"Dinner date\"", game.Show("EndingBanner"));

        game.Do("wait 3", "click HomeButton", "click SMGIcon", "wait 0.5", "click Card_route1/EndingsButton", "wait 0.5");
        string route1 = game.Show("Endings");
        Assert.Contains("EndingImage [ending_good]\nEndingName \"Dinner date\"", route1);
        // While PatreonMode is off, one locked ending shows as ??? and the patron-only one shows
        // its label and mark.
        Assert.Single(Regex.Matches(route1, "EndingName \"\\?\\?\\?\""));
        Assert.Contains("EndingName \"Patreon Exclusive\"\nPatreonMark", route1);
        Assert.True(RouteProgressService.IsEndingUnlocked("route1", "good"));
        Assert.False(RouteProgressService.IsEndingUnlocked("route1", "bad"));

        // With PatreonMode on, the patron ending is listed as a second locked ??? entry.
        Game.Locator.PatreonMode = true;
        game.Do("click Endings/Close", "wait 0.5", "click Card_route1/EndingsButton", "wait 0.5");
        Assert.Equal(2, Regex.Matches(game.Show("Endings"), "EndingName \"\\?\\?\\?\"").Count);

        // After a restart the route stays ended and none of it is played again.
        game.Restart();
        game.Do("click LockScreen", "wait 3");
        Assert.True(Game.Locator.ChatManager.CheckIfStoryEnded("route1"));
        // sam.txt still has the five lines written during play, so nothing is appended after the
        // restart.
        Assert.Equal(5, File.ReadAllLines(Path.Combine(game.Data, "backlog", "sam.txt")).Length);
    }

    [Fact]
    public void ARestartResumesTheRouteAndRebuildsEachChatFromItsHistory()
    {
        var game = new Game("route2");
        game.PlayRoute2();
        // Playing route2 writes both the progress save and Lena's history file.
        Assert.True(File.Exists(Path.Combine(game.Data, "route_progress", "route2.json")));
        Assert.True(File.Exists(Path.Combine(game.Data, "backlog", "lena.txt")));

        game.Restart();
        Assert.Equal("route2", Game.Locator.ChatManager.currentActiveRoute);
        Assert.Equal(new[] { "end" }, Game.Locator.RouteRegistry.GetRouteProgression("route2").unlockedEndings);
        game.Do("click LockScreen", "click MessengerIcon", "wait 0.3");
        // Contacts show the newest line from history. The rebuilt chat keeps both sides and the
        // picture, and the input bar is back on its placeholder.
        Assert.Contains("LastMessage \"You too!\"", game.Show("Contacts"));
        game.Do("click Contact#1", "wait 0.3");
        string chat = game.Show("Chat/Messages");
        Assert.Contains("Text \"Hi, I'm Lena.\"", chat);
        Assert.Contains("MyMessage\nText \"Nice to meet you!\"", chat);
        Assert.Contains("Picture [lena_1.png]", chat);
        Assert.Contains("Input \"Message\"", game.Show("Chat/InputBar"));
    }

    [Fact]
    public void TheFlowchartLaysNodesOutByDirectionWithEdgesAndCoversLockedOnes()
    {
        var game = new Game("route1");
        game.Do("click SMGIcon", "wait 0.5", "click Card_route1/FlowchartButton", "wait 0.5");
        var nodes = Game.All<ProgNodeView>().ToDictionary(n => n.NodeId, n => n.RectTransform.anchoredPosition);
        // Positions step by 100 units: x is 100 times the lane, and y is minus 100 times one more
        // than the depth. So D, at depth 2 lane 0, sits at (0,-300), and bad, Left of D, sits at
        // (-100,-300).
        Assert.Equal(new Vector2(0, -100), nodes["A"]);
        Assert.Equal(new Vector2(100, -100), nodes["B"]);
        Assert.Equal(new Vector2(0, -200), nodes["C"]);
        Assert.Equal(new Vector2(0, -300), nodes["D"]);
        Assert.Equal(new Vector2(100, -400), nodes["good"]);
        Assert.Equal(new Vector2(-100, -300), nodes["bad"]);

        string chart = game.Show("Flowchart");
        // Five edges draw five lines. Five nodes carry the locked cover, and one carries the
        // patron lock.
        Assert.Equal(5, Regex.Matches(chart, "^Line$", RegexOptions.Multiline).Count);
        Assert.Equal(5, Regex.Matches(chart, "Cover \\[locked\\]").Count);
        Assert.Single(Regex.Matches(chart, "PatreonLock\nPatreonText \"Patrons only\""));
    }

    [Fact]
    public void AJumpPointRestartsTheStoryThereWithTheHistoryOfThatMoment()
    {
        var game = new Game("route2");
        game.PlayRoute2();
        game.Do("wait 3", "click HomeButton", "click SMGIcon", "wait 0.5", "click Card_route2/FlowchartButton", "wait 0.5",
            "click Node#2", "wait 0.2");
        // Node#2 opens the jump panel with the chat's name, its time label and its first message.
        Assert.Contains("Name \"Lena\"\nDate \"Unknown\"\nFirstMessage \"Take care!\"", game.Show("JumpPanel"));
        // A drag on the list is passed up to JumpPanel.
        Assert.Equal("handled by JumpPanel\n", game.Do("drag JumpList"));

        game.Do("click JumpPoint", "wait 2", "click MessengerIcon", "wait 0.3", "click Contact#1", "wait 0.3");
        string chat = game.Show("Chat/Messages");
        // After the jump each line appears once, because the history saved with the jump point
        // replaces the chat instead of adding to it.
        Assert.Single(Regex.Matches(chat, "Take care!"));
        Assert.Single(Regex.Matches(chat, "Hi, I'm Lena."));
        Assert.Contains("Picture [lena_1.png]", chat);
    }

    [Fact]
    public void RouteCardsFollowTheRouteStateAndTheirPromptStartsARoute()
    {
        var game = new Game();
        game.Do("click SMGIcon", "wait 0.5");
        // Until the tutorial is finished, route1's card is disabled.
        Assert.Contains("(not interactable)\nRouteButtonLabel \"Complete tutorial\"", game.Show("Card_route1"));
        game.PlayTutorial();
        game.Do("click HomeButton", "wait 0.5", "click SMGIcon", "wait 0.5");
        Assert.Contains("RouteButtonLabel \"Begin assignment\"", game.Show("Card_route1"));
        Assert.Contains("GalleryCount \"0/4\"", game.Show("Card_route1"));

        game.Do("click Card_route1/RouteButton");
        Assert.Contains("PromptText", game.Show("RoutePrompt"));
        // Confirming the prompt makes route1 the active route, while route2, never played, still
        // offers Begin.
        game.Do("click Confirm", "wait 1", "click SMGIcon", "wait 0.5");
        Assert.Equal("route1", Game.Locator.ChatManager.currentActiveRoute);
        Assert.Contains("RouteButtonLabel \"Current assignment\"", game.Show("Card_route1"));
        Assert.Contains("RouteButtonLabel \"Begin assignment\"", game.Show("Card_route2"));

        game.Do("click Card_route1/GalleryButton", "wait 0.5");
        Assert.Contains("RouteGalleryCount \"0/4\"", game.Show("RouteGallery"));
    }
}
