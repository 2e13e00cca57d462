using System;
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
        SceneBuilder.Start(Data);
    }

    public void Restart() => SceneBuilder.Start(Data);

    public string Do(params string[] lines) => string.Concat(lines.Select(commands.Execute));

    public string Show(string name = null) => commands.Execute(name == null ? "show" : "show " + name);

    public static ServerLocator Locator => ServerLocator.Instance;

    /// <summary>Plays the tutorial to its end, as the README's example does.</summary>
    public void PlayTutorial() => Do("click LockScreen", "wait 2", "click Banner", "wait 4", "click Send", "wait 3",
        "click ChoiceA", "wait 3", "click Send", "wait 3");
}
