/*
 * Checks that a first start shows route0's tutorial behind the lock screen, and that a Restart on
 * the same data folder resumes route1 once it was chosen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartPlaysTheTutorialBehindTheLockScreenAndALaterStartResumes()
    {
        var game = new Game();
        // Every route has its progress nodes built at start.
        Assert.All(Game.Locator.RouteRegistry.Routes, r => Assert.NotEmpty(r.progressData.nodes));
        Assert.Equal("route0", Game.Locator.ChatManager.currentActiveRoute);
        Assert.Contains("LockClock \"01 : 01\"", game.Show("LockScreen"));
        Assert.Contains("Wallpaper [home_default.png]", game.Show("Home"));

        game.Do("click LockScreen", "wait 1");
        Assert.Contains("no visible object", game.Show("LockScreen"));

        game.PlayTutorial();
        game.Do("click HomeButton", "click SMGIcon", "click Card_route1/RouteButton", "click Confirm", "wait 1");
        game.Restart();
        Assert.Equal("route1", Game.Locator.ChatManager.currentActiveRoute);
    }
}
