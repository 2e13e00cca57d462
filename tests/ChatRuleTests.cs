/*
 * Xunit facts that drive the scene through Game and check the chat rules through what show prints
 * and through services on Game.Locator. Each fact starts from its own Game with a fresh data
 * folder. Some facts write history files or route state, then call Restart or a card refresh so
 * the change is read back. The escape fact calls the static ChatHandler helper directly. The facts
 * run one at a time because Game can set process-wide player prefs and the persistent data path.
 */
using System;
using System.IO;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The rules the chat jobs rest on: history, clock, text escapes, route cards and day skips.</summary>
public class ChatRuleTests
{
    /// <summary>
    /// Of the eight lines written, only the two well-formed Text lines and both Photo lines are
    /// expected to show. The lines with a wrong field count, an unknown sender or an unknown kind
    /// yield no message.
    /// </summary>
    [Fact]
    public void HistorySkipsMalformedLinesAndItsSnapshotKeepsTheNewestSeventy()
    {
        var game = new Game("route2");
        string path = Path.Combine(game.Data, "backlog", "lena.txt");
        File.WriteAllLines(path, new[]
        {
            "Text|Contact|Hello there", "garbage", "Text|Nobody|Who?", "Bogus|MC|What?", "Text|MC|Hi|again",
            "Photo|Contact|lena_1", "Photo|Contact| lena_1", "Text|MC|Last words"
        });
        // The restart makes the new scene read the history file written just above.
        game.Restart();
        game.Do("click LockScreen", "click MessengerIcon", "wait 0.2");
        Assert.Contains("LastMessage \"Last words\"", game.Show("Contacts"));
        game.Do("click Contact#1", "wait 0.2");
        string chat = game.Show("Chat/Messages");
        // l[6..^1] cuts the six-character prefix (Text, a space and the opening quote) and the
        // closing quote, which leaves the bare message. The newest line is expected first.
        Assert.Equal(new[] { "Last words", "Hello there" }, chat.Split('\n').Where(l => l.StartsWith("Text")).Select(l => l[6..^1]));
        // Splitting on the picture marker gives one more piece than there are matches, so three
        // pieces mean two pictures. The Photo line whose name starts with a space still resolves
        // to lena_1.png.
        Assert.Equal(2, chat.Split("Picture [lena_1.png]").Length - 1);

        File.WriteAllLines(path, Enumerable.Range(0, 100).Select(i => $"Text|Contact|line {i}"));
        var lines = Game.Locator.BacklogManager.CaptureBacklogSnapshot().Single(s => s.chatId == "lena").lines;
        Assert.Equal(70, lines.Count);
        Assert.Equal("Text|Contact|line 30", lines[0]);
    }

    [Fact]
    public void TheClockRollsOverMidnightAndAnimatesLongSkips()
    {
        new Game();
        var clock = Game.Locator.CornerClock;
        var display = clock.GetComponent<TextMeshProUGUI>();
        // 23:55 plus 11 minutes is 24:06, which wraps to 00:06.
        clock.SetTime(23, 55);
        clock.ProgressTime(11);
        Assert.Equal("00:06", display.text);

        clock.ProgressTime(70);
        // GetTime already holds 01:16 (00:06 plus 70 minutes) while the display is still animating
        // toward it.
        Assert.Equal(new[] { 1, 16 }, clock.GetTime());
        Runtime.Run(0.5f);
        Assert.NotEqual("01:16", display.text);
        // After 1.5 seconds in all the animation is over, and the font size is expected back at
        // 36.
        Runtime.Run(1f);
        Assert.Equal("01:16", display.text);
        Assert.Equal(36, display.fontSize);
    }

    [Fact]
    public void EscapedCharactersInStoryTextAreDecoded()
    {
        Assert.Equal("plain", ChatHandler.FixRedactedUnityProblemsWithText("plain"));
        // A backslash-u with four hex digits and a backslash-U with eight are both decoded to
        // their characters.
        Assert.Equal("A-\U0001F600", ChatHandler.FixRedactedUnityProblemsWithText("\\u0041-\\U0001F600"));
        // A doubled backslash before u is left as written, so an escaped escape stays literal.
        Assert.Equal("\\\\u0041", ChatHandler.FixRedactedUnityProblemsWithText("\\\\u0041"));
    }

    [Fact]
    public void RouteCardsTakeTheirStateInOrderAndShowProgressInBands()
    {
        var game = new Game("route2");
        game.Do("click SMGIcon", "wait 0.5");
        Assert.Contains("RouteButtonLabel \"Current assignment\"", game.Show("Card_route2"));
        Assert.Contains("RouteButtonLabel \"Begin assignment\"", game.Show("Card_route1"));

        // Visiting a single stitch of route1 is enough for its card to offer Switch instead of
        // Begin once SetRouteActivationButton runs again.
        var progress = Game.Locator.RouteRegistry.GetRouteProgression("route1");
        progress.visitedStitches.Add("route1.intro");
        var mia = Game.All<HeroineSMGCard>().Single(c => c.routeId == "route1");
        mia.SetRouteActivationButton();
        Assert.Contains("RouteButtonLabel \"Switch assignment\"", game.Show("Card_route1"));

        // Running the story from route1.epilogue until it can't continue gives a finished state.
        // Stored as the progression's state, it turns the card into a disabled completed label.
        var ended = new Story(Game.Locator.RouteRegistry.GetRoute("route1").inkAsset.text);
        ended.ChoosePathString("route1.epilogue");
        while (ended.canContinue)
            ended.Continue();
        progress.storyStateJson = ended.state.ToJson();
        mia.SetRouteActivationButton();
        Assert.Contains("(not interactable)\nRouteButtonLabel \"Assigment complete!\"", game.Show("Card_route1"));

        // With count 1/4 and fraction 0.45 the portrait is stage 2, and the next button cycles to
        // stage 1 and back. At 1 the portrait is stage 3; at 0 no next button is shown.
        mia.SetHeroineSMGGalleryInfo("1/4", 0.45f);
        Assert.Contains("Portrait [mia_stage2]\nNextPicture", game.Show("Card_route1"));
        game.Do("click Card_route1/NextPicture");
        Assert.Contains("Portrait [mia_stage1]", game.Show("Card_route1"));
        game.Do("click Card_route1/NextPicture");
        Assert.Contains("Portrait [mia_stage2]", game.Show("Card_route1"));
        mia.SetHeroineSMGGalleryInfo("4/4", 1f);
        Assert.Contains("Portrait [mia_stage3]", game.Show("Card_route1"));
        mia.SetHeroineSMGGalleryInfo("0/4", 0f);
        Assert.DoesNotContain("NextPicture", game.Show("Card_route1"));
    }

    [Fact]
    public void SwitchingBackToAPlayedRouteResumesIt()
    {
        var game = new Game("route2");
        // The saved route2 is left for route1 and then taken back. Lena's chat must still hold its
        // first line, so returning resumes the route rather than restarting it.
        game.Do("click LockScreen", "wait 2", "click SMGIcon", "wait 0.5", "click Card_route1/RouteButton", "click Confirm",
            "wait 0.5", "click SMGIcon", "wait 0.5");
        Assert.Equal("route1", Game.Locator.ChatManager.currentActiveRoute);
        Assert.Contains("RouteButtonLabel \"Switch assignment\"", game.Show("Card_route2"));
        game.Do("click Card_route2/RouteButton", "click Confirm", "wait 0.5");
        Assert.Equal("route2", Game.Locator.ChatManager.currentActiveRoute);
        game.Do("click MessengerIcon", "wait 0.2", "click Contact#1", "wait 2");
        Assert.Contains("Hi, I'm Lena.", game.Show("Chat/Messages"));
    }

    [Fact]
    public void DaySkipTakesADayAloneOrADayWithItsTime()
    {
        var game = new Game();
        game.Do("click LockScreen", "wait 1");
        var clock = Game.Locator.CornerClock;
        int[] before = clock.GetTime();
        // A bare day name changes only the day.
        Game.Locator.ChatManager.HandleDaySkip("Sunday");
        Assert.True(game.WaitFor("LockScreen", 12, "Day \"Sunday\""));
        // A day alone goes round to the same time, give or take a tick.
        Assert.InRange(clock.GetTime()[0] * 60 + clock.GetTime()[1] - (before[0] * 60 + before[1]), 0, 1);

        game.Do("wait 4");
        // Day_HHMM also sets the clock: 0915 becomes 09:15, with one minute of slack for ticks. A
        // non-numeric time part throws FormatException.
        Game.Locator.ChatManager.HandleDaySkip("Friday_0915");
        Assert.True(game.WaitFor("LockScreen", 12, "Day \"Friday\""));
        Assert.InRange(clock.GetTime()[0] * 60 + clock.GetTime()[1], 9 * 60 + 15, 9 * 60 + 16);
        Assert.Throws<FormatException>(() => Game.Locator.ChatManager.HandleDaySkip("Friday_morning"));
    }

    [Fact]
    public void ForwardPrintsAFlagLineAndEachLineOnceAndASkippedShotIsUnlocked()
    {
        var game = new Game("route1");
        game.Do(Game.Route1ToSelfie);
        game.Do(Game.Route1Photos);
        // Forward after the sent photo prints Mia's flag line.
        game.Do("click Send", "wait 0.7", "click Forward", "wait 0.3");
        Assert.Contains("Mia pinned your photo.", game.Show("Chat/Messages"));
        game.Do("click Forward", "click Skip", "wait 1");
        string chat = game.Show("Chat/Messages");
        // IndexOf equal to LastIndexOf means the line appears at most once, so Forward then Skip
        // does not print shown lines again.
        Assert.Equal(chat.IndexOf("Anything else?"), chat.LastIndexOf("Anything else?"));

        var skipped = new Game("route1");
        skipped.Do(Game.Route1ToSelfie);
        // Skipping at the selfie request, with no shot taken, still unlocks gallery item mia_3.
        skipped.Do("click Skip", "wait 3");
        Assert.Contains("mia_3", Game.Locator.RouteRegistry.GetRouteProgression("route1").unlockedGalleryItems);
    }
}
