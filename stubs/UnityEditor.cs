// Stand-in for the editor's API that the modules call (namespaces UnityEditor, UnityEditor.Modules and
// UnityEditor.Utils): only the members the files use. Settings and preferences are held in memory for
// the session; file panels take the answers given to the stand-in editor (Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityEditor
{
    public enum BuildTarget { iOS, BB10 }

    [Flags]
    public enum BuildOptions { None = 0, Development = 1, AutoRunPlayer = 4 }

    public class RuntimeClassRegistry
    {
    }

    public static class BuildPipeline
    {
        /// <summary>
        /// The stand-in keeps a target's build tools and its player package in one folder.
        /// </summary>
        public static string GetBuildToolsDirectory(BuildTarget target)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../stubs/PlaybackEngines/" + target));
        }
    }

    public static class EditorUserBuildSettings
    {
        static readonly Dictionary<BuildTarget, string> locations = new Dictionary<BuildTarget, string>();

        public static string GetBuildLocation(BuildTarget target)
        {
            string location;
            return locations.TryGetValue(target, out location) ? location : String.Empty;
        }

        public static void SetBuildLocation(BuildTarget target, string location) { locations[target] = location; }
    }

    public static class EditorPrefs
    {
        static readonly Dictionary<string, bool> values = new Dictionary<string, bool>();

        public static bool GetBool(string key, bool defaultValue)
        {
            bool value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetBool(string key, bool value) { values[key] = value; }
    }

    public static class PlayerSettings
    {
        public static class BlackBerry
        {
            public static string cskPassword = "", deviceAddress = "", devicePassword = "", authorId = "";
            public static string tokenPath = "", tokenAuthor = "", tokenAuthorId = "", tokenExpires = "";
            public static bool authorIdOverride;

            public static bool IsAuthorIDOverride() { return authorIdOverride; }
        }
    }

    public static class EditorUtility
    {
        /// <summary>
        /// Only the title is used, and the next answer queued in Host is returned, unlike Unity,
        /// which opens a native dialog at the directory with the default name and extension; an
        /// empty queue returns an empty path, as a cancel does.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) { return Host.Panel(title); }
        public static string OpenFilePanel(string title, string directory, string extension) { return Host.Panel(title); }
        /// <summary>
        /// Prints the title and info and ignores progress, unlike Unity, which shows a progress
        /// bar; clearing it does nothing here.
        /// </summary>
        public static void DisplayProgressBar(string title, string info, float progress) { Console.WriteLine(title + ": " + info); }
        public static void ClearProgressBar() { }
    }

    public static class FileUtil
    {
        public static string UnityGetFileName(string path) { return Path.GetFileName(path); }

        public static void DeleteFileOrDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                File.Delete(path);
        }

        public static void CopyFileOrDirectory(string source, string destination)
        {
            if (File.Exists(source))
            {
                File.Copy(source, destination);
                return;
            }
            Directory.CreateDirectory(destination);
            foreach (string entry in Directory.GetFileSystemEntries(source))
                CopyFileOrDirectory(entry, Path.Combine(destination, Path.GetFileName(entry)));
        }
    }

    public static class EditorGUIUtility
    {
        /// <summary>
        /// The key is answered as the text: the strings behind the keys are the editor's.
        /// </summary>
        public static GUIContent TextContent(string key) { return new GUIContent(key); }
    }

    public static class EditorGUI
    {
        public static bool actionKey;
    }

    public static class EditorGUILayout
    {
        public static void Space() { }
        public static bool Toggle(string label, bool value) { return Host.Toggle(label, value); }
        public static string TextField(GUIContent label, string text) { return Host.Field(label.text, text, false); }
        public static string PasswordField(GUIContent label, string password) { return Host.Field(label.text, password, true); }
        public static void LabelField(GUIContent label, GUIContent label2) { Host.Print(label.text + ": " + label2.text); }
    }

    public class EditorWindow : ScriptableObject
    {
        public string title;
        public Rect position;
        public Vector2 minSize, maxSize;

        public void ShowUtility() { Host.windows.Add(this); }
        /// <summary>
        /// An empty body here, unlike Unity, where it gives the window keyboard focus.
        /// </summary>
        public void Focus() { }

        public void Close()
        {
            Host.windows.Remove(this);
            live.Remove(this);
        }
    }

    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject, new()
    {
        static T s_Instance;

        public static T instance { get { return s_Instance ?? (s_Instance = new T()); } }
    }

    [Flags]
    public enum ListViewOptions { wantsReordering = 1, wantsExternalFiles = 2 }

    public class ListViewState
    {
        public int row = -1;
        public int totalRows;
    }

    public class ListViewElement
    {
        public int row;
        public Rect position;
    }

    public static class ListViewGUILayout
    {
        /// <summary>
        /// One element a row; a row's position holds its index.
        /// </summary>
        public static IEnumerable ListView(ListViewState state, ListViewOptions options, GUIStyle style)
        {
            for (int row = 0; row < state.totalRows; row++)
                yield return new ListViewElement { row = row, position = new Rect(0, row, 0, 0) };
        }

        public static bool HasMouseDown(Rect position) { return Host.selectRow == (int)position.y; }
        /// <summary>
        /// Always false here, unlike Unity, which reports a mouse release over the rect; a
        /// selection comes only from HasMouseDown matching Host's selected row.
        /// </summary>
        public static bool HasMouseUp(Rect position) { return false; }

        /// <summary>
        /// A plain click selects the clicked row alone; with the action key it toggles that row.
        /// </summary>
        public static void MultiSelection(int prevSelected, int clicked, ref int initialSelected, ref bool[] selectedItems)
        {
            bool on = !EditorGUI.actionKey || !selectedItems[clicked];
            if (!EditorGUI.actionKey)
                Array.Clear(selectedItems, 0, selectedItems.Length);
            selectedItems[clicked] = on;
            initialSelected = clicked;
        }
    }
}

namespace UnityEditor.Modules
{
    public interface IPlatformSupportModule
    {
        string TargetName { get; }
        string JamTarget { get; }
        IBuildPostprocessor CreateBuildPostprocessor();
        ISettingEditorExtension CreateSettingsEditorExtension();
        IPreferenceWindowExtension CreatePreferenceWindowExtension();
    }

    public interface IBuildPostprocessor
    {
        void LaunchPlayer(BuildLaunchPlayerArgs args);
        void PostProcess(BuildPostProcessArgs args);
        bool SupportsInstallInBuildFolder();
        string GetExtension();
        string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure);
    }

    public interface ISettingEditorExtension
    {
        /// <summary>
        /// Draws the target's settings; the editor calls it once a GUI pass.
        /// </summary>
        void OnGUI();
    }

    public interface IPreferenceWindowExtension
    {
        void ReadPreferences();
        void WritePreferences();
        bool HasExternalApplications();
        void ShowExternalApplications();
    }

    public struct BuildLaunchPlayerArgs
    {
        public BuildTarget target;
        public string installPath;
    }

    public struct BuildPostProcessArgs
    {
        public BuildTarget target;
        public string stagingAreaData, stagingArea, stagingAreaDataManaged, playerPackage, installPath, companyName, productName;
        public BuildOptions options;
        public RuntimeClassRegistry usedClassRegistry;
    }
}

namespace UnityEditor.Utils
{
    /// <summary>
    /// Runs a process and collects its output.
    /// </summary>
    public class Program : IDisposable
    {
        readonly Process _process = new Process();
        Task<string> _output, _error;

        public Program(ProcessStartInfo startInfo) { _process.StartInfo = startInfo; }

        public void Start()
        {
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.Start();
            _output = _process.StandardOutput.ReadToEndAsync();
            _error = _process.StandardError.ReadToEndAsync();
        }

        public bool WaitForExit(int milliseconds) { return _process.WaitForExit(milliseconds); }
        public string[] GetStandardOutput() { return Lines(_output.Result); }
        public string[] GetErrorOutput() { return Lines(_error.Result); }
        public void Dispose() { _process.Dispose(); }

        static string[] Lines(string text) { return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }
    }
}
