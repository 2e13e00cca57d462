// Stand-in for Unity's engine services: Debug to standard error, Application (Quit and OpenURL are
// only recorded), PlayerPrefs kept in a file under persistentDataPath, JsonUtility handing on to
// System.Text.Json, Resources reading the Resources folder copied beside the program, Input, and
// the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "phone-chat-data");

        public static string persistentDataPath
        {
            get => dataPath;
            // Unity's persistentDataPath is read-only; here it can be set, and setting it drops
            // the cached prefs so the next read loads the file under the new folder.
            set
            {
                dataPath = value;
                PlayerPrefs.Reload();
            }
        }

        public static int targetFrameRate { get; set; }
        public static bool quitRequested { get; internal set; }
        public static List<string> openedURLs { get; } = new();

        public static void Quit() => quitRequested = true;

        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Reload() => values = null;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each Set, DeleteKey and DeleteAll writes the file at once, while Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static class JsonUtility
    {
        /// <summary>Public and [SerializeField] fields only, as Unity serializes them.</summary>
        static readonly JsonSerializerOptions options = new()
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
        };

        static readonly JsonSerializerOptions pretty = new(options) { WriteIndented = true };

        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();
            foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // A public field marked [NonSerialized] is still written and read here, unlike
                // Unity's JsonUtility, which skips it.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    continue;
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text) => this.text = text;
    }

    public static class Resources
    {
        /// <summary>Reads Resources/&lt;path&gt;.* beside the program; only text assets are kept there.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            // Any type but TextAsset gives null here, unlike Unity, which also loads sprites,
            // prefabs and other assets; a missing file gives null in both.
            if (file == null || typeof(T) != typeof(TextAsset))
                return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public enum KeyCode { None, Return, Escape, Space }

    public static class Input
    {
        internal static KeyCode pressed;

        /// <summary>Stand-in only: the host presses a key for the next frame.</summary>
        public static void Press(KeyCode key) => pressed = key;

        public static bool GetKeyDown(KeyCode key) => pressed == key;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
