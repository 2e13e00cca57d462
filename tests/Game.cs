using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene as the host builds it, on a data folder of its own, driven by the host's commands.
/// </summary>
public class Game
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "phone-chat-tests", Guid.NewGuid().ToString("N"));
    readonly Commands commands = new();

    /// <summary>A first start, or one that resumes the route saved by an earlier play.</summary>
    public Game(string savedRoute = null)
    {
        if (savedRoute != null)
        {
            Application.persistentDataPath = Data;
            PlayerPrefs.SetInt("tutorialCompleted", 1);
            PlayerPrefs.SetString("currentRoute", savedRoute);
        }
        Restart();
    }

    /// <summary>A new scene on the same data folder; the player acts once the apps have closed.</summary>
    public void Restart()
    {
        SceneBuilder.Start(Data);
        Runtime.Run(0.2f);
    }

    public string Do(params string[] lines) => string.Concat(lines.Select(commands.Execute));

    /// <summary>Runs frames until the named object is on screen (showing text, if given), at most the given seconds.</summary>
    public bool WaitFor(string name, float seconds, string text = "")
    {
        for (float t = 0; t < seconds; t += 0.25f)
        {
            string shown = Show(name);
            if (!shown.StartsWith("no visible object") && shown.Contains(text))
                return true;
            Runtime.Run(0.25f);
        }
        return false;
    }

    /// <summary>What show prints, each line without its indent.</summary>
    public string Show(string name = null) => string.Join("\n",
        commands.Execute(name == null ? "show" : "show " + name).Split('\n').Select(l => l.Trim()));

    public static ServerLocator Locator => ServerLocator.Instance;

    /// <summary>Every component of this type on an active object, in scene order.</summary>
    public static List<T> All<T>()
    {
        var found = new List<T>();
        void Walk(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
                Walk(child.gameObject);
        }
        foreach (var root in Runtime.Roots)
            Walk(root);
        return found;
    }

    /// <summary>Route 2 from its start to its ending, with the chat on screen.</summary>
    public void PlayRoute2() => Do("click LockScreen", "wait 2", "click Banner", "wait 1", "click Send", "wait 3", "click Send",
        "wait 1");

    /// <summary>Route 1 from its start to Mia's request for the player's photo.</summary>
    public static readonly string[] Route1ToSelfie =
    {
        "click LockScreen", "wait 2", "click Banner", "wait 1", "click Send", "wait 6", "click Banner", "wait 1",
        "click Send", "wait 2", "click Banner", "wait 2"
    };

    /// <summary>From the selfie request: the player's photo, then the camera shot, waiting to be sent.</summary>
    public static readonly string[] Route1Photos =
    {
        "click Send", "wait 3", "click CameraButton", "wait 1", "click Shutter"
    };

    /// <summary>Plays the tutorial to its end, as the README's example does.</summary>
    public void PlayTutorial() => Do("click LockScreen", "wait 2", "click Banner", "wait 4", "click Send", "wait 3",
        "click ChoiceA", "wait 3", "click Send", "wait 3");
}
