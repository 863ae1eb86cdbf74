// Stand-in for Unity's value types and services: vectors, colours, PlayerPrefs, Input, Screen, Application, Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public class Sprite : Object { }
    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    /// <summary>Kept in a JSON file, written on every Set. The player and the tests choose the file.</summary>
    public static class PlayerPrefs
    {
        static string file = "playerprefs.txt";
        static Dictionary<string, string> values;

        public static string path
        {
            get => file;
            set { file = value; values = null; }
        }

        static Dictionary<string, string> data()
        {
            if (values == null)
                values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            return values;
        }

        public static string GetString(string key, string defaultValue = "") => data().TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => data().TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void SetString(string key, string value)
        {
            data()[key] = value;
            // Every set rewrites the whole JSON file at once, while Unity keeps changes in memory
            // until PlayerPrefs.Save or the application quits.
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }

    /// <summary>
    /// Tab and Return take the values 1 and 2 here, whereas in Unity KeyCode.Tab is 9 and
    /// KeyCode.Return is 13, so casting a key to int differs from Unity.
    /// </summary>
    public enum KeyCode { None, Tab, Return }

    /// <summary>A key pressed by the player is down for one frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static void press(KeyCode key) => next.Add(key);
        internal static void nextframe() { down = next; next = new HashSet<KeyCode>(); }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int width = 1280, height = 800;
        public static int sleepTimeout;
        /// <summary>
        /// Derived here from the fixed width and height: taller than wide gives Portrait, and
        /// anything else gives LandscapeLeft. In Unity the property can be set and reports the
        /// device orientation.
        /// </summary>
        public static ScreenOrientation orientation => height > width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
    }

    public static class Application
    {
        public static string productName = "Billetterie";
        public static string version = "1.0";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERREUR: " + message);
    }
}
