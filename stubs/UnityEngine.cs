// Stand-in for the Unity engine's scripting types (the engine and its renderer are not rebuilt
// here): plain objects that hold what the scripts set, with no parent transforms and no drawing.
// Engine.cs runs their frames.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        // As in Unity, an object tests true when it exists.
        public static implicit operator bool(Object exists)
        {
            // Only null tests false here; Unity's operator also gives false for an object that has
            // been destroyed.
            return !ReferenceEquals(exists, null);
        }
    }

    public class GameObject : Object
    {
        public string name;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes here: behaviours on an inactive object still get Update, where
        /// Unity would stop calling it.
        /// </summary>
        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            this.components.Add(component);
            // The behaviour only joins the frame list, so its Awake runs at the next Engine.Step;
            // Unity calls Awake inside AddComponent on an active object.
            if (component is MonoBehaviour behaviour)
                Engine.Add(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class RectTransform : Component
    {
        public Vector3 position;
        public Rect rect;

        /// <summary>
        /// Without parents this is the same field as position, unlike Unity, where localPosition is
        /// relative to the parent.
        /// </summary>
        public Vector3 localPosition
        {
            get { return this.position; }
            set { this.position = value; }
        }
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }

        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (var component in this.gameObject.components)
                if (component is MonoBehaviour behaviour && Engine.Send(behaviour, methodName))
                    received = true;
            if (!received)
                Debug.Log("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class Sprite : Object
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white
        {
            get { return new Color { r = 1, g = 1, b = 1, a = 1 }; }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = System.Math.Clamp(t, 0f, 1f);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }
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

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }
    }

    public struct Rect
    {
        public Vector2 min, max;

        public float width
        {
            get { return this.max.x - this.min.x; }
        }

        public float height
        {
            get { return this.max.y - this.min.y; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= this.min.x && point.x < this.max.x && point.y >= this.min.y && point.y < this.max.y;
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            // Never returns max here, while Unity's float Range includes it.
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Nothing reads this here: Time.time advances by frames whatever it holds, while Unity's
        /// scaled time follows it.
        /// </summary>
        public static float timeScale = 1f;

        public static float time { get; internal set; }

        public static float deltaTime
        {
            get { return 1f / 30; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13
    }

    public static class Input
    {
        // The host sets one frame's input through Engine; it is cleared after that frame.
        internal static int buttonUp = -1;
        internal static KeyCode keyDown = KeyCode.None;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonUp(int button)
        {
            return buttonUp == button;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDown == key;
        }
    }

    /// <summary>
    /// Kept as key=value lines in FileName, in the working directory, so values survive a relaunch.
    /// </summary>
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.txt";
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static PlayerPrefs()
        {
            Load();
        }

        internal static void Load()
        {
            values.Clear();
            if (File.Exists(FileName))
                foreach (var line in File.ReadAllLines(FileName))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static float GetFloat(string key)
        {
            return values.TryGetValue(key, out var value) ? float.Parse(value, CultureInfo.InvariantCulture) : 0f;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static int GetInt(string key)
        {
            return values.TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(FileName, lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class HideInInspector : System.Attribute
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public bool enabled = true;
        public RectTransform rectTransform;
    }
}
