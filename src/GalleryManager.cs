/*
 * Records gallery unlocks and builds two gallery views. An unlock stores the item's full id in a
 * route's progress and saves that progress. It then adds the item to the global view at once, and
 * a repeat unlock stops early. The route view lists every registry item for one route, with
 * placeholders for locked ones. The global view lists only unlocked items across all routes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GalleryManager : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] Transform globalGalleryContentRoot;
    [SerializeField] Transform routeGalleryContentRoot;


    [SerializeField] GalleryItem galleryItemPrefab;
    [SerializeField] Sprite lockedPlaceholderSprite;
    [SerializeField] Sprite patreonLockedPlaceholderSprite;

    GalleryRegistry Registry => ServerLocator.Instance.GalleryRegistry;

    public void UnlockGalleryItem(GalleryItemSO item)
    {
        if (item == null)
        {
            Debug.LogError("[Gallery] Tried to unlock NULL item");
            return;
        }

        if (string.IsNullOrEmpty(item.routeId))
        {
            Debug.LogError($"[Gallery] Item {item.name} has no routeId");
            return;
        }

        // Unlocks go into the progress of the route named by item.routeId, where the galleries
        // look for them.
        var route = ServerLocator.Instance.RouteRegistry.GetRouteProgression(item.routeId);

        // Add returns false for an id already present, so a repeat neither saves nor spawns a
        // second tile.
        bool newlyUnlocked = route.unlockedGalleryItems.Add(item.FullItemId);
        if (!newlyUnlocked)
        {
            return;
        }

        RouteProgressStorage.Save(route);
        // Appends to the global view without clearing it; ShowGlobalGallery rebuilds the view from
        // progress.
        SpawnGlobalGalleryItem(item);
    }

    public GalleryItemSO GetItem(string subRouteId, string itemId)
    {
        return Registry.GetItem(subRouteId, itemId);
    }

    public GalleryItemSO GetItem(string fullItemId)
    {
        return Registry.GetItem(fullItemId);
    }

    public void ShowRouteGallery(string routeId)
    {
        ClearRouteGalleryItems();
        var route = ServerLocator.Instance.RouteRegistry.GetRouteProgression(routeId);

        foreach (var item in Registry.GetItemsForRoute(routeId))
        {
            bool unlocked = route.unlockedGalleryItems.Contains(item.FullItemId);
            SpawnRouteGalleryItem(item, unlocked);
        }
    }

    public void ShowGlobalGallery()
    {
        ClearGlobalGalleryItems();

        foreach (var item in Registry.GetAllItems())
        {
            // Each item is checked in the progress of its own routeId.
            if (ServerLocator.Instance.RouteRegistry.GetRouteProgression(item.routeId).unlockedGalleryItems.Contains(item.FullItemId))
            {
                SpawnGlobalGalleryItem(item);
            }
        }
    }

    public void ClearGlobalGalleryItems()
    {
        for (int i = globalGalleryContentRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(globalGalleryContentRoot.GetChild(i).gameObject);
        }
    }

    public void ClearRouteGalleryItems()
    {
        for (int i = routeGalleryContentRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(routeGalleryContentRoot.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// An item marked patreonExclusive while PatreonMode is off shows the patreon placeholder even
    /// if unlocked. Otherwise an unlocked item shows itself and a locked one shows the plain
    /// placeholder.
    /// </summary>
    void SpawnRouteGalleryItem(GalleryItemSO item, bool unlocked)
    {
        var go = Instantiate(galleryItemPrefab, routeGalleryContentRoot);

        // Patreon-locked (hard block)
        if (item.patreonExclusive && !ServerLocator.Instance.PatreonMode)
        {
            go.SetLockedItem(patreonLockedPlaceholderSprite);
            return;
        }

        if (unlocked)
        {
            go.SetGalleryItem(item);
        }
        else
        {
            go.SetLockedItem(lockedPlaceholderSprite);
        }
    }

    /// <summary>
    /// Global tiles always show the item, with no exclusivity check.
    /// </summary>
    void SpawnGlobalGalleryItem(GalleryItemSO item)
    {
        var go = Instantiate(galleryItemPrefab, globalGalleryContentRoot);
        go.SetGalleryItem(item);
    }
}
