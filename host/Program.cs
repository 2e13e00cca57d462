/*
 * Starts the scene on a data folder, by default "PhoneChat" under local application data, then
 * passes each standard-input line to one Commands instance and writes what it returns.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Does Unity's part: builds the scene, then reads one command a line from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneChat");
        int i = Array.IndexOf(args, "--data");
        // A trailing "--data" with no value after it leaves the default folder in place.
        if (i >= 0 && i + 1 < args.Length)
            data = args[i + 1];

        SceneBuilder.Start(data);
        var commands = new Commands();
        Console.WriteLine("Phone started; commands: wait S, click NAME, slide NAME V, hover NAME, leave NAME, drag NAME, key KEY, show [NAME], quit");
        string line;
        // Reading ends at end of input, once Application.quitRequested is set, or on a line that
        // trims to "quit".
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
                break;
            Console.Write(commands.Execute(line));
        }
    }
}
