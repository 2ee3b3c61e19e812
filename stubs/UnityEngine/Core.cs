// Stand-in for the Unity engine: values, logging, time, settings and saved preferences.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString()
        {
            return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ", " + z.ToString("0.0") + ")";
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR: " + message);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock counts from when this class is set up, not from player start as in Unity.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class LayerMask
    {
        // The project's layer settings: the engine's built-in layers and the user layer "NGUI".
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "NGUI" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layers, layerName);
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public static class Application
    {
        /// <summary>
        /// The player's settings; the host sets them as the project settings would.
        /// </summary>
        public static string version { get; set; } = "1.0";

        public static string identifier { get; set; } = string.Empty;

        public static string persistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-player");

        // A player on a device stand-in, not the editor.
        public static bool isEditor
        {
            get { return false; }
        }

        public static void OpenURL(string url)
        {
            // Only prints the address; Unity opens it.
            Console.WriteLine("OpenURL: " + url);
        }

        /// <summary>
        /// Renderer stand-in: the screenshot is a blank picture written as PNG.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            Directory.CreateDirectory(persistentDataPath);
            var shot = new Texture2D(16, 16, TextureFormat.ARGB32, false);
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), shot.EncodeToPNG());
        }
    }

    /// <summary>
    /// Saved preferences, kept in a file under Application.persistentDataPath.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                // Changing persistentDataPath reloads from the new file and drops unsaved changes.
                // Unity's prefs do not follow that path.
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split('\t', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // Every value is kept as text here, so a key set by SetString to digits reads back as
            // an int. Unity keeps the types apart and gives the default.
            return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }
}
