using System;
using UnityEngine;

/// <summary>
/// This scriptable object contains information for the Readme feature
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    /// <summary>
    /// Marked Serializable so that each section can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
}
