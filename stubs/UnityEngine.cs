// Stand-in for the engine's API that the modules call (namespace UnityEngine): only the members the
// files use. Drawing calls are answered by the stand-in editor (Host): they take its typed text,
// clicks and toggles, and print what they draw while it shows a window.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            live.Add(instance);
            return instance;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The live objects of the type, in an array of that type.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<ScriptableObject> found = ScriptableObject.live.FindAll(type.IsInstanceOfType);
            Array result = Array.CreateInstance(type, found.Count);
            ((System.Collections.IList)found).CopyTo(result, 0);
            return (Object[])result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, LinuxEditor }

    public static class Application
    {
        /// <summary>
        /// Fixed at LinuxEditor, unlike Unity, which reports the platform the editor actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum FontStyle { Normal, Bold, Italic }

    public enum EventType { Layout, Repaint }

    public class Event
    {
        public static Event current = new Event();
        public bool shift;
        public EventType type;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent(String.Empty);
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public FontStyle fontStyle;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontStyle = other.fontStyle; }
        /// <summary>
        /// The name is ignored and a default style is returned, unlike Unity, which looks the name
        /// up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string name) { return new GUIStyle(); }

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            Host.Print("(selected) row " + position.y);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, GUIContent content, GUIStyle style) { Host.Print(content.text); }
    }

    public static class GUILayout
    {
        public static void Label(GUIContent content, params GUILayoutOption[] options) { Host.Print(content.text); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { Host.Print(content.text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return Host.Field(String.Empty, text, false); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Host.Button(content.text); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Always an empty rect, unlike Unity, which reserves layout space for the content.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style) { return new Rect(); }
    }
}
