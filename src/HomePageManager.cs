/*
 * Runs the home screen: it closes apps and chats, switches menu toggles and sets the wallpaper.
 * The wallpaper is saved in PlayerPrefs as an item's full id and looked up through the gallery on
 * Awake. It falls back to the default item when the key is missing or the id no longer resolves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomePageManager : MonoBehaviour
{
    [SerializeField] List<AppAnimation> AppAnimatorList;

    const string WallpaperKey = "wallpaper";
    [SerializeField] Image wallpaperImage;
    [SerializeField] GalleryItemSO defaultWallpaper;

    GalleryManager gallery;

    private void Awake()
    {
        gallery = ServerLocator.Instance.GalleryManager;
        HomeButton();
        LoadWallpaper();
    }

    void LoadWallpaper()
    {
        if (!PlayerPrefs.HasKey(WallpaperKey))
        {
            ApplyWallpaper(defaultWallpaper);
            return;
        }

        string savedId = PlayerPrefs.GetString(WallpaperKey);
        var item = gallery.GetItem(savedId);

        if (item == null)
        {
            Debug.LogWarning("[Wallpaper] Item not found, resetting");
            // Deletes the stale key so later loads go straight to the default.
            ResetWallpaper();
            return;
        }

        ApplyWallpaper(item);
    }
    public void SetWallpaper(GalleryItemSO item)
    {
        ApplyWallpaper(item);

        // Store a permanent ID
        PlayerPrefs.SetString(WallpaperKey, item.FullItemId);
    }

    public void ResetWallpaper()
    {
        PlayerPrefs.DeleteKey(WallpaperKey);
        ApplyWallpaper(defaultWallpaper);
    }

    void ApplyWallpaper(GalleryItemSO item)
    {
        wallpaperImage.sprite = item.sprite;
    }

    /// <summary>
    /// _menuId indexes AppAnimatorList, so an out-of-range id throws.
    /// </summary>
    public void SetMenuToggleOn(int _menuId)
    {
        AppAnimatorList[_menuId].GetComponent<Toggle>().isOn = true;
    }
    /// <summary>
    /// Each chat and each listed app must carry the component fetched here. Every app's toggle is
    /// set off before ToggleMenu runs for it.
    /// </summary>
    public void HomeButton()
    {
        foreach (var (_, chat) in ServerLocator.Instance.ChatManager.ActiveChats)
        {
            chat.GetComponent<AppAnimation>().DisableAnimation();
        }

        if (AppAnimatorList == null)
            return;
        foreach (AppAnimation AA in AppAnimatorList)
        {
            AA.GetComponent<Toggle>().isOn = false;
            AA.ToggleMenu();
        }

    }
    public void OpenURL(string _url)
    {
        Application.OpenURL(_url);
    }
}
