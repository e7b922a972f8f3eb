// Stand-in for the editor program: the host's part and no more. It creates every IPlatformSupportModule
// class of the module assemblies beside it, then reads one action a line from standard input:
//   modules                                        the modules it loaded
//   build TARGET PATH COMPANY PRODUCT [OPTIONS]    a build (OPTIONS: Development,AutoRunPlayer; with
//                                                  AutoRunPlayer it is Build & Run)
//   remote on | remote off | player                the iOS port forwarding for the remote app or the player
//   prefs TARGET | settings TARGET                 opens a module's preferences or settings
//   type LABEL = TEXT | click LABEL | toggle LABEL | select ROW | show
//                                                  one GUI pass of the topmost window
//   panel PATH                                     the answer of the next file panel ("" cancels)
// A label that a window draws more than once is LABEL#2, LABEL#3 and so on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Modules;
using UnityEngine;

public static class Host
{
    public static readonly List<IPlatformSupportModule> modules = Load();
    internal static readonly List<EditorWindow> windows = new List<EditorWindow>();
    static readonly Queue<string> panelAnswers = new Queue<string>();
    static object settings;
    static string typeLabel, typeText, clickLabel, toggleLabel, done;
    internal static int selectRow = -1;
    static bool showing;
    static Dictionary<string, int> seen;

    static void Main()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length > 0 && !line.StartsWith("#"))
                Do(line);
        }
    }

    static List<IPlatformSupportModule> Load()
    {
        return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "UnityEditor.*.dll").OrderBy(f => f)
            .SelectMany(f => Assembly.Load(Path.GetFileNameWithoutExtension(f)).GetTypes())
            .Where(t => typeof(IPlatformSupportModule).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (IPlatformSupportModule)Activator.CreateInstance(t)).ToList();
    }

    static IPlatformSupportModule Module(string targetName)
    {
        return modules.First(m => m.TargetName == targetName);
    }

    public static void Do(string action)
    {
        Console.WriteLine("> " + action);
        string[] words = action.Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : String.Empty;
        try
        {
            switch (words[0])
            {
                case "modules":
                    foreach (IPlatformSupportModule module in modules)
                        Console.WriteLine(module.TargetName + " (" + module.JamTarget + ")");
                    break;
                case "build": Build(rest.Split(' ')); break;
                case "remote": Forward(rest == "off" ? "StopForRemote" : "LaunchForRemote"); break;
                case "player": Forward("LaunchForPlayer"); break;
                case "prefs":
                    IPreferenceWindowExtension prefs = Module(rest).CreatePreferenceWindowExtension();
                    prefs.ReadPreferences();
                    settings = prefs;
                    break;
                case "settings": settings = Module(rest).CreateSettingsEditorExtension(); break;
                case "panel": panelAnswers.Enqueue(rest); break;
                case "type":
                    typeLabel = rest.Substring(0, rest.IndexOf('=')).Trim();
                    typeText = rest.Substring(rest.IndexOf('=') + 1).Trim();
                    Pass(typeLabel);
                    break;
                case "click": clickLabel = rest; Pass(rest); break;
                case "toggle": toggleLabel = rest; Pass(rest); break;
                case "select": selectRow = int.Parse(rest); Pass(null); break;
                case "show": showing = true; Pass(null); break;
                default: Console.WriteLine("unknown action"); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception: " + (e.InnerException ?? e).ToString().Split('\n')[0]);
        }
        typeLabel = clickLabel = toggleLabel = null;
        selectRow = -1;
        showing = false;
    }

    /// <summary>
    /// Lays out the staging area as the editor's build pipeline does, then calls the module's
    /// postprocessor, and LaunchPlayer after it for AutoRunPlayer.
    /// </summary>
    static void Build(string[] words)
    {
        BuildTarget target = words[0] == "iOS" ? BuildTarget.iOS : BuildTarget.BB10;
        IBuildPostprocessor postprocessor = Module(words[0]).CreateBuildPostprocessor();
        BuildPostProcessArgs args = new BuildPostProcessArgs();
        args.target = target;
        args.stagingArea = Path.Combine(Path.GetTempPath(), "StagingArea");
        args.stagingAreaData = Path.Combine(args.stagingArea, "Data");
        args.stagingAreaDataManaged = Path.Combine(args.stagingAreaData, "Managed");
        args.playerPackage = BuildPipeline.GetBuildToolsDirectory(target);
        args.installPath = Path.GetFullPath(words[1]);
        args.companyName = words[2];
        args.productName = words[3];
        args.options = words.Length > 4 ? (BuildOptions)Enum.Parse(typeof(BuildOptions), words[4]) : BuildOptions.None;
        args.usedClassRegistry = new RuntimeClassRegistry();
        FileUtil.DeleteFileOrDirectory(args.stagingArea);
        Directory.CreateDirectory(Path.GetDirectoryName(args.installPath));
        Directory.CreateDirectory(args.stagingAreaDataManaged);
        File.WriteAllText(Path.Combine(args.stagingAreaData, "mainData"), args.productName);
        EditorUserBuildSettings.SetBuildLocation(target, args.installPath);
        postprocessor.PostProcess(args);
        Console.WriteLine("Build finished: " + args.installPath);
        if ((args.options & BuildOptions.AutoRunPlayer) != 0)
        {
            BuildLaunchPlayerArgs launchArgs = new BuildLaunchPlayerArgs();
            launchArgs.target = target;
            launchArgs.installPath = args.installPath;
            postprocessor.LaunchPlayer(launchArgs);
        }
    }

    static void Forward(string call)
    {
        modules.Select(m => m.GetType().Assembly.GetType("UnityEditor.iOS.IProxyController")).First(t => t != null)
            .GetMethod(call).Invoke(null, null);
    }

    /// <summary>
    /// One OnGUI pass of the topmost window: the last utility window shown, else the open settings or
    /// preferences. An exception in it is logged by Do and the editor goes on.
    /// </summary>
    static void Pass(string input)
    {
        object window = windows.Count > 0 ? windows[windows.Count - 1] : settings;
        if (window == null)
        {
            Console.WriteLine("No window is open");
            return;
        }
        seen = new Dictionary<string, int>();
        done = null;
        GUI.enabled = true;
        Event.current.type = showing ? EventType.Repaint : EventType.Layout;
        IPreferenceWindowExtension prefs = window as IPreferenceWindowExtension;
        if (prefs == null)
            window.GetType().GetMethod("OnGUI").Invoke(window, null);
        else if (prefs.HasExternalApplications())
        {
            prefs.ShowExternalApplications();
            prefs.WritePreferences();
        }
        if (input != null && done != input)
            Console.WriteLine("No enabled control " + input);
    }

    static string Id(string label)
    {
        int count;
        seen.TryGetValue(label, out count);
        seen[label] = ++count;
        return count > 1 ? label + "#" + count : label;
    }

    internal static void Print(string line)
    {
        if (showing && line.Length > 0)
            Console.WriteLine("  " + line);
    }

    internal static string Field(string label, string text, bool password)
    {
        string id = Id(label);
        if (GUI.enabled && id == typeLabel)
        {
            text = typeText;
            done = id;
        }
        Print(id + ": [" + (password ? new string('*', text.Length) : text) + "]");
        return text;
    }

    internal static bool Button(string label)
    {
        string id = Id(label);
        Print("<" + id + ">" + (GUI.enabled ? String.Empty : " (disabled)"));
        if (!GUI.enabled || id != clickLabel)
            return false;
        done = id;
        return true;
    }

    internal static bool Toggle(string label, bool value)
    {
        string id = Id(label);
        if (GUI.enabled && id == toggleLabel)
        {
            value = !value;
            done = id;
        }
        Print((value ? "[x] " : "[ ] ") + id);
        return value;
    }

    internal static string Panel(string title)
    {
        string answer = panelAnswers.Count > 0 ? panelAnswers.Dequeue() : String.Empty;
        Console.WriteLine("File panel \"" + title + "\": " + answer);
        return answer;
    }
}
