/*
 * Plays the chat story through scripted steps on a Game and checks the dumps of messages,
 * contacts, input bar and choices, along with unlocked gallery items and the corner clock.
 * Route1ToSelfie and Route1Photos are step lists from Game that several tests replay, whole or
 * split with Take and Skip, to reach the same point in route1. Static Settings flags are switched
 * mid-test to change what Skip does, and Restart checks that a chat is rebuilt from saved data.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 2 to 6: the story read, answered, photographed, skipped and moved on in time.</summary>
public class ChatJobTests
{
    [Fact]
    public void StoryLinesArriveAfterTypingAndRevealContactsNewestFirst()
    {
        var game = new Game("route1");
        game.Do("click LockScreen", "click MessengerIcon", "wait 0.3");
        // Sam must not be listed yet; he appears only once his line arrives below.
        Assert.DoesNotContain("Sam", game.Show("Contacts"));
        game.Do("click Contact#1", "wait 0.3");
        Assert.Contains("Typing \"typing...\"", game.Show("Chat"));
        // After 0.3 seconds the typing line shows, but the greeting has not arrived yet.
        Assert.DoesNotContain("Hey, it's Mia!", game.Show("Chat"));

        game.Do("wait 2");
        string chat = game.Show("Chat/Messages");
        // The location line must come before Mia's greeting; the dump is passed so that a failure
        // prints it.
        Assert.True(chat.IndexOf("Mia shared a location.") < chat.IndexOf("Hey, it's Mia!"), chat);

        game.Do("click Send", "wait 5");
        string contacts = game.Show("Contacts");
        Assert.Contains("LastMessage \"Hi, Sam here.\"", contacts);
        // Sam's newer line must put him above Mia in the list.
        Assert.True(contacts.IndexOf("Sam") < contacts.IndexOf("Mia"), contacts);
        Assert.Contains("Picture [mia_1.png]", game.Show("Chat/Messages"));

        // A line in a chat not on screen plays a banner, which opens that chat.
        game.Do("click Banner", "wait 1");
        Assert.Contains("ContactName \"Sam\"", game.Show("Chat"));
    }

    [Fact]
    public void TheReplyWaitsInTheInputAndTheChosenOneIsPrintedAsThePlayersAndKept()
    {
        var game = new Game("route1");
        // The first four steps stop with the reply still waiting in the input bar; Skip(4) then
        // runs the rest, which sends it.
        game.Do(Game.Route1ToSelfie.Take(4).ToArray());
        Assert.Contains("Input \"Hi Mia!\"", game.Show("Chat/InputBar"));
        game.Do(Game.Route1ToSelfie.Skip(4).ToArray());
        Assert.Contains("MyMessage\nText \"Hi Mia!\"", game.Show("Chat/Messages"));
        game.Do(Game.Route1Photos);
        game.Do("click Send", "wait 4");
        Assert.Contains("ChoiceB\nLabel \"That's all\"", game.Show("Chat/Choices"));
        game.Do("click ChoiceA", "wait 0.2");
        Assert.Contains("MyMessage\nText \"Tell me about you.\"\nMessage\nText \"Anything else?\"", game.Show("Chat/Messages"));
        // Once a choice is made, the choices panel is hidden.
        Assert.Contains("no visible object", game.Show("Chat/Choices"));

        game.Restart();
        game.Do("click LockScreen", "click MessengerIcon", "wait 0.3", "click Contact#1", "wait 0.3");
        string rebuilt = game.Show("Chat/Messages");
        // After Restart each line must appear exactly once and in its first order, so the rebuilt
        // chat repeats nothing.
        Assert.Single(Regex.Matches(rebuilt, "Tell me about you"));
        Assert.Single(Regex.Matches(rebuilt, "Anything else"));
        Assert.Contains("SystemMessage\nText \"Mia pinned your photo.\"", rebuilt);
        Assert.True(rebuilt.IndexOf("Tell me about you") < rebuilt.IndexOf("Anything else"), rebuilt);
    }

    [Fact]
    public void PhotosAndTheCameraSendTheShotUnlockTheGalleryAndOpenFullScreen()
    {
        var game = new Game("route1");
        game.Do(Game.Route1ToSelfie);
        Assert.Contains("Input \"photo.png\"", game.Show("Chat/InputBar"));
        game.Do("click Send", "wait 3", "click CameraButton", "wait 1");
        Assert.Contains("Shot [mia_3.png]", game.Show("Camera"));
        game.Do("click Shutter", "wait 1", "click Send", "wait 3");
        string chat = game.Show("Chat/Messages");
        Assert.Contains("MyPhoto\nBubble\nPicture [mia_3.png]", chat);
        Assert.Contains("MyPhoto\nBubble\nPicture [mia_2.png]", chat);
        Assert.Contains("SystemMessage #FF8800", chat);
        var unlocked = Game.Locator.RouteRegistry.GetRouteProgression("route1").unlockedGalleryItems;
        // OrderBy makes the check independent of the order in which the items were unlocked.
        Assert.Equal(new[] { "mia_1", "mia_2", "mia_3" }, unlocked.OrderBy(x => x));

        game.Do("click Picture#3", "wait 1");
        Assert.Contains("Photo [mia_1.png]", game.Show("FullScreen"));
    }

    [Fact]
    public void SkipSendsRepliesHonouringItsSettingsAndForwardFinishesATypingLine()
    {
        var game = new Game();
        game.Do("click LockScreen", "click MessengerIcon", "wait 0.2", "click Contact#1", "click Forward");
        Assert.Contains("Hi! I'm your guide.", game.Show("Chat/Messages"));

        Settings.SkipPlayerInput = false;
        // With SkipPlayerInput off, Skip stops with the reply typed in the input; with it on, the
        // reply is sent.
        game.Do("click Skip", "wait 1");
        Assert.Contains("Input \"Got it, thanks!\"", game.Show("Chat/InputBar"));
        Settings.SkipPlayerInput = true;
        game.Do("click Skip", "click Skip", "wait 1");
        Assert.Contains("Got it, thanks!", game.Show("Chat/Messages"));
        Assert.Contains("Label \"Yes\"", game.Show("Chat/Choices"));

        // A choice ends fast mode unless SkipAfterChoice is on; Forward then sends the waiting photo.
        game.Do("click ChoiceA", "wait 3");
        Assert.Contains("Input \"photo.png\"", game.Show("Chat/InputBar"));
        game.Do("click Forward", "wait 0.5");
        Assert.Contains("Picture [guide_1.png]", game.Show("Chat/Messages"));
    }

    [Fact]
    public void DaySkipRollsTheClockToTheNextDayAndAnAwaitedReplyRaisesAnAlert()
    {
        var game = new Game("route1");
        var clock = Game.Locator.CornerClock;
        game.Do(Game.Route1ToSelfie);
        game.Do(Game.Route1Photos);
        int[] before = clock.GetTime();
        game.Do("click Send", "wait 1");
        // Sending must move the minutes on by 5 or 6, the extra one leaving room for a tick of the
        // running clock.
        Assert.InRange(clock.GetTime()[1] - before[1], 5, 6);
        before = clock.GetTime();

        game.Do("wait 4", "click ChoiceB", "click HomeButton", "wait 1.5");
        Assert.Contains("LockScreen", game.Show("Canvas"));
        Assert.True(game.WaitFor("AlertBanner", 12));
        // The roll goes round a whole day and lands on the time it left, give or take a tick.
        Assert.InRange(clock.GetTime()[0] * 60 + clock.GetTime()[1] - (before[0] * 60 + before[1]), 0, 1);
        Assert.Contains("Name \"Contact Mia\"", game.Show("AlertBanner"));
        game.Do("click AlertBanner", "wait 0.5");
        Assert.Contains("SystemMessage\nText \"Tuesday\"", game.Show("Chat/Messages"));
        int[] tuesday = clock.GetTime();
        game.Do("click Send", "wait 0.5");
        int[] target = clock.GetTime();
        // The target is thirty minutes on, wrapped at 1440 minutes a day: from 07:00, 420 + 30 =
        // 450, which is 07:30; from 23:50, 1430 + 30 = 1460 % 1440 = 20, which is 00:20.
        Assert.Equal((tuesday[0] * 60 + tuesday[1] + 30) % 1440, target[0] * 60 + target[1]);
        // Thirty minutes roll on over a second, one at a time.
        string shown = $"Clock \"{target[0]:00}:{target[1]:00}\"";
        // The target time must not show yet, and it must show once the second has passed.
        Assert.DoesNotContain(shown, game.Show("Clock"));
        game.Do("wait 1");
        Assert.Contains(shown, game.Show("Clock"));

        game.Do("wait 3", "click LockScreen", "wait 1");
        // A click unlocks early at the target time; a tick of the clock may follow.
        Assert.InRange(clock.GetTime()[0] * 60 + clock.GetTime()[1], 7 * 60 + 30, 7 * 60 + 31);
        game.Do("wait 3");
        Assert.Contains("Dinner tonight?", game.Show("Chat/Messages"));
    }
}
