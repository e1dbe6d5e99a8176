// Stand-in of the Unity engine: not Unity. The small engine classes that the game's code calls.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) { Console.WriteLine(message); }
    }

    /// <summary>Kept in memory while the program runs.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static int GetInt(string key) { return values.TryGetValue(key, out object value) && value is int number ? number : 0; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are serialized too, unlike Unity's JsonUtility, which handles only
        /// fields.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    /// <summary>Game time: EngineHost advances it by a fixed step each frame.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone { get { return task.IsCompleted; } }
    }

    public enum RuntimePlatform { WindowsEditor, Android }

    public static class Application
    {
        /// <summary>
        /// Always Android in this stub, unlike Unity, where it names the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }
        /// <summary>
        /// The upper bound is never reached here, unlike Unity's float Range, which can return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return generator.Next(min, max); }
    }

    public static class Animator
    {
        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) hash = hash * 31 + c;
            return hash;
        }
    }
}

// Namespaces that the game's code imports and does not use.
namespace UnityEngine.UI { }
namespace UnityEngine.Advertisements { }
namespace UnityEngine.Purchasing { }
namespace UnityEngine.SocialPlatforms.GameCenter { }
