/*
 * Drives the phone through scripted clicks, waits, hovers and key presses on a Game, then checks
 * the text dumps from Show, components found through Game.All, and the files and PlayerPrefs under
 * the game's data folder. Each test builds its own Game, some on a route, and several call Restart
 * to check what must come back from saved data. A dump line names an object, with a sprite in
 * brackets, a text in quotes, or a state such as "(on)".
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 12 to 15: the gallery, settings, credits, and the home page with its apps.</summary>
public class AppJobTests
{
    [Fact]
    public void GalleriesShowUnlockedAndLockedItemsAndAWallpaperIsKeptAcrossRestarts()
    {
        var game = new Game("route2");
        game.PlayRoute2();
        game.Do("wait 3", "click HomeButton", "wait 0.5", "click GalleryIcon", "wait 0.5");
        // Assert.Equal needs the whole dump, so the grid must hold exactly one item, showing
        // lena_1.png.
        Assert.Equal("GalleryGrid\nGalleryItem\nImage [lena_1.png]\n", game.Show("GalleryGrid"));

        game.Do("click GalleryItem", "click Rotate");
        // One Rotate click must turn the photo to 90 degrees about z; Single also fails if more
        // than one Image is named Photo.
        Assert.Equal(90, Game.All<Image>().Single(i => i.name == "Photo").rectTransform.localRotation.eulerAngles.z);
        game.Do("click SetWallpaper", "click Back", "wait 0.5");
        Assert.Contains("Wallpaper [lena_1.png]", game.Show("Home"));
        // The wallpaper must still show after Restart, so it has to come from saved data rather
        // than memory.
        game.Restart();
        Assert.Contains("Wallpaper [lena_1.png]", game.Show("Home"));

        game.Do("click SMGIcon", "wait 0.5", "click Card_route1/GalleryButton", "wait 0.5");
        string route1 = game.Show("RouteGalleryGrid");
        // Splitting on a marker and subtracting one counts its uses: three "Image [locked]" give
        // four pieces, and 4 - 1 = 3.
        Assert.Equal(3, route1.Split("Image [locked]").Length - 1);
        Assert.Contains("Image [patreon_locked]", route1);

        // An item is unlocked in its own route, whichever route is current.
        Game.Locator.GalleryManager.UnlockGalleryItem(Game.Locator.GalleryManager.GetItem("mia_1"));
        // Closing the route gallery and opening it again builds a fresh grid, where the item
        // unlocked above now shows its picture.
        game.Do("click RouteGallery/Close", "wait 0.5", "click Card_route1/GalleryButton", "wait 0.5");
        Assert.Contains("Image [mia_1.png]", game.Show("RouteGalleryGrid"));
    }

    [Fact]
    public void SettingsAreKeptAndResetOneRouteTheCurrentRouteOrEverything()
    {
        var game = new Game("route2");
        game.PlayRoute2();
        game.Do("wait 3", "click HomeButton", "wait 0.5", "click SettingsIcon", "wait 0.5", "slide Volume 0.3",
            "click SkipAfterChoice");
        Game.Locator.AudioManager.Play("popup");
        // The slider value must reach a sound played later; the third argument rounds both values
        // to three decimal places before comparing.
        Assert.Equal(0.3f, Game.Locator.AudioManager.sounds.Single(s => s.name == "popup").source.volume, 3);

        // After Restart both settings must read back from saved data: the volume at 0.3 and
        // SkipAfterChoice on.
        game.Restart();
        game.Do("click SettingsIcon", "wait 0.5");
        string settings = game.Show("Settings");
        Assert.Contains("Volume = 0.3", settings);
        Assert.Contains("SkipAfterChoice (on)", settings);

        game.Do("click SimButton");
        Assert.DoesNotContain("LinkButton", game.Show("Home"));

        game.Do("click ResetRouteButton", "wait 0.2", "click HeroineReset#2");
        Assert.Contains("ConfirmText \"Reset progress for Lena?\"", game.Show("ConfirmPopup"));
        game.Do("click Yes", "wait 0.5");
        // The reset must reach both the saved route2 file and the progress held in memory, so both
        // are checked.
        Assert.DoesNotContain("\"end\"", File.ReadAllText(Path.Combine(game.Data, "route_progress", "route2.json")));
        Assert.Empty(Game.Locator.RouteRegistry.GetRouteProgression("route2").unlockedEndings);

        // Restarting the current route went home; Lena's route is played again, then reset from the settings.
        game.Do("click MessengerIcon", "wait 0.2", "click Contact#1", "wait 1", "click Send", "wait 3", "click Send",
            "wait 1", "click HomeButton", "wait 0.5", "click SettingsIcon", "wait 0.5", "click ResetCurrentButton",
            "wait 0.5", "click MessengerIcon", "wait 0.2", "click Contact#1", "wait 2");
        // Split('\n', 2)[1] drops the dump's first line and Trim removes the trailing line end, so
        // the rest must be a single Message with Lena's greeting.
        Assert.Equal("Message\nText \"Hi, I'm Lena.\"", game.Show("Chat/Messages#1").Split('\n', 2)[1].Trim());
        Assert.Empty(Game.Locator.RouteRegistry.GetRouteProgression("route2").unlockedEndings);
        // Lena's backlog must hold a single line, so lines from the earlier playthrough were not
        // kept.
        Assert.Single(File.ReadAllLines(Path.Combine(game.Data, "backlog", "lena.txt")));

        game.Do("click HomeButton", "wait 0.5", "click SettingsIcon", "wait 0.5", "click FullResetButton", "wait 0.5");
        Assert.Equal("route0", Game.Locator.ChatManager.currentActiveRoute);
        // GetInt gives 0 whether the key was deleted or set to 0, so either way of clearing the
        // tutorial flag passes.
        Assert.Equal(0, PlayerPrefs.GetInt("tutorialCompleted"));
    }

    [Fact]
    public void CreditsListTiersAndNamesStyledPerTier()
    {
        var game = new Game();
        game.Do("click CreditsIcon", "wait 0.5");
        string credits = game.Show("CreditsList");
        Assert.StartsWith("CreditsList\nHeader \"KING OF ALL BULLS\"\nName \"Ada Brook\"", credits);
        Assert.Contains("Header \"SUPPORTERS\"\nName \"Jun Park\"", credits);

        var headers = Game.All<TMP_Text>().Where(t => t.name == "Header").ToList();
        Assert.Equal(44, headers[0].fontSize);
        Assert.Equal(new Color(0.71f, 0.52f, 0.05f), headers[0].color);
        // Only names directly under CreditsList count, so Name objects elsewhere are left out.
        var names = Game.All<TMP_Text>().Where(t => t.name == "Name" && t.transform.parent.name == "CreditsList").ToList();
        Assert.Equal(36, names[0].fontSize);
        // The first and last names differ in height, 66 against 40, while the first name is 36
        // points.
        Assert.Equal(66, names[0].rectTransform.sizeDelta.y);
        Assert.Equal(40, names.Last().rectTransform.sizeDelta.y);
    }

    [Fact]
    public void AppsOpenAndCloseAndTheHomePageControlsWork()
    {
        var game = new Game();
        game.Do("click LockScreen", "click GalleryIcon", "wait 0.5");
        Assert.Contains("Gallery (on)", game.Show("Canvas"));
        game.Do("click Gallery", "wait 0.5");
        // A second click on the open Gallery closes it, so the Canvas dump must show no state for
        // it.
        Assert.DoesNotContain("Gallery (", game.Show("Canvas"));

        // A window closed with a callback opens the menu that asked for it.
        game.Do("click SettingsIcon", "click GalleryIcon", "wait 0.5");
        var apps = Game.All<AppAnimation>();
        game.Do("click Settings", "wait 0.5");
        var gallery = apps.Single(a => a.name == "Gallery");
        gallery.CallbackFromMenu(apps.Single(a => a.name == "Settings"));
        // SetIsOnWithoutNotify turns the toggle off without firing onValueChanged, so only
        // ToggleOffWithCallback closes the window and reopens Settings.
        gallery.GetComponent<Toggle>().SetIsOnWithoutNotify(false);
        gallery.ToggleOffWithCallback();
        game.Do("wait 0.5");
        Assert.Contains("Settings (on)", game.Show("Canvas"));
        Assert.DoesNotContain("Gallery (", game.Show("Canvas"));
        game.Do("click CameraIcon", "click MessengerIcon", "wait 0.2", "click Contact#1", "wait 0.5", "click HomeButton", "wait 0.5");
        Assert.DoesNotContain("Camera (", game.Show("Canvas"));
        Assert.Contains("no visible object", game.Show("Chat"));

        game.Do("click LinkButton");
        // openedURLs is static and never cleared in the shown code, so the last entry is the one
        // this click added.
        Assert.Equal("https://example.org/phone-chat", Application.openedURLs.Last());
        game.Do("wait 3", "click PopupButton");
        Assert.Contains("GenericPopup\nText \"Nothing new today\"", game.Show("PopupButton"));
        game.Do("wait 1");
        Assert.DoesNotContain("GenericPopup", game.Show("PopupButton"));

        game.Do("click MessengerIcon", "wait 0.2", "click Contact#1", "wait 0.5", "hover Skip");
        var skip = Game.All<ButtonInteraction>().First(b => b.name == "Skip").GetComponent<Image>();
        // Hovering paints the Skip image green, and leaving must change it back to another colour.
        Assert.Equal(Color.green, skip.color);
        game.Do("leave Skip");
        Assert.NotEqual(Color.green, skip.color);

        var bubble = Game.All<ContentSizeFitterEx>().First();
        // The bubble is oversized and the layout is rebuilt from its parent, which runs the
        // bubble's layout calls; the fitter must cut it down to 1920 by 1080.
        bubble.transform.sizeDelta = new Vector2(2500, 1500);
        LayoutRebuilder.ForceRebuildLayoutImmediate(bubble.transform.parent as RectTransform);
        Assert.Equal(new Vector2(1920, 1080), bubble.transform.sizeDelta);

        game.Do("key Escape");
        // Escape must end in Application.Quit, which the stub records in quitRequested.
        Assert.True(Application.quitRequested);
    }
}
