/*
 * Serializable snapshot of one route's progress, written to and read from JSON by
 * RouteProgressStorage; version holds whatever the caller passed to ToSave.
 */
using System.Collections.Generic;
using UnityEngine;
using Ink.Runtime;

[System.Serializable]
public class RouteProgressSave
{
    public string routeId;
    public int version;

    public string storyStateJson;

    public List<string> visitedStitches = new();
    public List<string> unlockedNodes = new();
    public List<string> unlockedEndings = new();
    public List<string> unlockedGalleryItems = new();

    public List<JumpPointData> jumpPoints = new();

}
