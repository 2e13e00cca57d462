/*
 * Serializable description of one ending: its id, shown name, image, exclusivity flag and optional
 * flowchart data.
 */
using UnityEngine;

[System.Serializable]
public class EndingDefinition
{
    public string endingId;

    public string displayName;
    public Sprite image;
    public bool patreonExclusive;

    [Header("Optional")]
    public Sprite flowchartIcon;
    public string unlockNodeId;
}
