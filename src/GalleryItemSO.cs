using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GalleryItem", menuName = "ScriptableObjects/GalleryItem", order = 1)]
public class GalleryItemSO : ScriptableObject
{
    public string routeId;
    public string subRouteId;

    public string itemId;

    // cached formatted ID
    private string _fullItemId;
    /// <summary>
    /// Returns ItemId formatted as subRouteID_itemID.
    /// Cached after first read.
    /// </summary>
    public string FullItemId
    {
        get
        {
            // Built on first read, so later edits to subRouteId or itemId are not reflected. For
            // example, subRouteId "a" and itemId "3" give "a_3".
            if (string.IsNullOrEmpty(_fullItemId))
                _fullItemId = $"{subRouteId}_{itemId}";
            return _fullItemId;
        }
    }
    public Sprite sprite;
    public bool isHorisontal;
    public bool patreonExclusive;

    //possible filtering tags
    public List<string> tags;
}
