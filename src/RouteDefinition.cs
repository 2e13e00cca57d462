/*
 * Holds the authored data for one route, as an asset made from the Phone/Route menu: its ink story
 * assets, chats, contacts, endings, display details and flags, plus the progress data built for
 * it. GetEnding looks up an ending by id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
[CreateAssetMenu(menuName = "Phone/Route")]
public class RouteDefinition : ScriptableObject
{
    #region Identity
    [Header("Identity")]
    public string routeId;
    public string heroineId;
    public string[] subRoutes;
    public TextAsset inkAsset;
    public TextAsset inkSourceFile ;
    public string entryKnot;

    #endregion
    #region Content
    [Header("Content")]
    public List<ChatDefinition> chats;
    public List<ContactDefinition> contacts;
    public RouteProgressData progressData;
    public List<EndingDefinition> endings;
    public Color flowchartColor;
    #endregion
    #region Descriptions
    [Header("Descriptions")]
    public Sprite routeIcon;
    public string routeName;
    #endregion 
    #region Flags
    [Header("Flags")]
    public bool isTutorial;
    public bool isLimitedEvent;

    #endregion 

    public EndingDefinition GetEnding(string id)
    {
        // Returns null when no ending has the id, and the first in list order when several share
        // it. Throws if endings is null.
        return endings.FirstOrDefault(e => e.endingId == id);
    }

    public List<PatreonProgressNode> patreonProgressNodes = new();

}
