/*
 * Holds the serialized gallery items and groups them by trimmed routeId on Awake for per-route
 * queries. Lookups by sub-route plus item id, or by full id, scan the whole list and return the
 * first match, logging when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GalleryRegistry : MonoBehaviour
{
    [SerializeField] List<GalleryItemSO> allItems = new List<GalleryItemSO>();
    Dictionary<string, List<GalleryItemSO>> byRoute;

    public IReadOnlyList<GalleryItemSO> AllItems => allItems;

    void Awake()
    {
        byRoute = new();

        foreach (var item in allItems)
        {
            // Keys are trimmed here, but GetItemsForRoute looks up the id exactly as passed.
            string normalized = item.routeId.Trim();

            if (!byRoute.TryGetValue(normalized, out var list))
            {
                list = new List<GalleryItemSO>();
                byRoute[normalized] = list;
            }

            list.Add(item);
        }
    }

    public GalleryItemSO GetItem(string subRouteId, string itemId)
    {
        var item = allItems.FirstOrDefault(i => i.subRouteId == subRouteId && i.itemId == itemId);

        if (item == null)
        {
            Debug.Log($"ITEM WITH SUB ID:{subRouteId} AND ID:{itemId} NOT FOUND");
        }
        return item;
    }
    public GalleryItemSO GetItem(string fullItemId)
    {
        var item = allItems.FirstOrDefault(i => i.FullItemId == fullItemId);

        if (item == null)
        {
            Debug.Log($"ITEM WITH ID:{fullItemId} NOT FOUND");
        }
        return item;
    }

    public IEnumerable<GalleryItemSO> GetItemsForRoute(string routeId)
    {
        // An unknown route gives an empty sequence, not null.
        return byRoute.TryGetValue(routeId, out var list) ? list : Array.Empty<GalleryItemSO>();
    }
    public IEnumerable<GalleryItemSO> GetAllItems()
    {
        return allItems;
    }
}
