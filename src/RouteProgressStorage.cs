/*
 * Stores each route's progress as an indented JSON file, named after its route id, in a
 * route_progress folder under Unity's persistent data path. Save converts the live data with
 * ToSave at format version 1. Load reads the file back and applies it only when it parses and
 * names the same route; otherwise the data stays untouched.
 */
using UnityEngine;
using System.IO;

public static class RouteProgressStorage
{
    /// <summary>
    /// Written into every save; Load never compares it.
    /// </summary>
    const int CURRENT_VERSION = 1;

    static string DirectoryPath =>
        Path.Combine(Application.persistentDataPath, "route_progress");

    static string GetPath(string routeId) =>
        Path.Combine(DirectoryPath, $"{routeId}.json");

    static void EnsureDirectory()
    {
        if (!Directory.Exists(DirectoryPath))
            Directory.CreateDirectory(DirectoryPath);
    }
    public static void Save(RouteProgressData data)
    {
        Debug.Log($"[RouteProgress] Saving {data.routeId}");
        EnsureDirectory();

        var saveObj = data.ToSave(CURRENT_VERSION);
        string json = JsonUtility.ToJson(saveObj, true);
        File.WriteAllText(GetPath(data.routeId), json);
    }

    public static void Load(RouteProgressData data)
    {
        EnsureDirectory();

        string path = GetPath(data.routeId);
        // With no file for the route, the data keeps whatever state it already has.
        if (!File.Exists(path)) return;

        string json = File.ReadAllText(path);
        RouteProgressSave save;
        try
        {
            save = JsonUtility.FromJson<RouteProgressSave>(json);
        }
        catch (System.Exception)
        {
            save = null;
        }

        if (save == null)
        {
            Debug.LogError($"[RouteProgress] Failed to deserialize {data.routeId}");
            return;
        }

        // Route mismatch check
        if (save.routeId != data.routeId)
        {
            // A file whose stored route id differs from its file name is skipped.
            Debug.LogError("[RouteProgress] Route mismatch in save file.");
            return;
        }

        data.ApplySave(save);
    }

    public static void Clear(string routeId)
    {
        string path = GetPath(routeId);
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Deletes only .json files; the folder itself stays.
    /// </summary>
    public static void ClearAll()
    {
        if (!Directory.Exists(DirectoryPath)) return;

        foreach (var file in Directory.GetFiles(DirectoryPath, "*.json"))
            File.Delete(file);
    }
}
