/*
 * Tests the iOS editor support: module registration, Xcode project builds, the Xcode 4 preference
 * and the unityiproxy helpers that forward ports. Helpers are looked up by source port in the
 * iproxies list of ExtensionData. The tests wait until a helper runs its program and check whether
 * it is alive through /proc, so they need Linux.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.iOS;
using Xunit;

public class iOSTests
{
    static int Helper(int srcPort)
    {
        // Finds the one helper forwarding srcPort, 55000 for the player and 7202 for remote, and
        // waits until it runs unityiproxy.
        return Started(ScriptableSingleton<ExtensionData>.instance.iproxies.Single(p => p.srcPort == srcPort).pid, "unityiproxy");
    }

    /// <summary>
    /// Waits until the process runs its program: until then it has the name of the one that started it.
    /// </summary>
    static int Started(int pid, string name)
    {
        // Polls every 10 ms at most 100 times, about one second, then returns the pid whether or
        // not the name matched.
        for (int i = 0; i < 100 && Process.GetProcessById(pid).ProcessName != name; i++)
            System.Threading.Thread.Sleep(10);
        return pid;
    }

    /// <summary>
    /// A helper that has exited but is not reaped yet counts as ended.
    /// </summary>
    static bool Running(int pid)
    {
        try
        {
            // The state letter follows the bracket that closes the command name and a space; Z
            // means exited but not reaped.
            return File.ReadAllText("/proc/" + pid + "/stat").Split(')')[1][1] != 'Z';
        }
        catch (IOException)
        {
            // A missing /proc entry means the process is gone.
            return false;
        }
    }

    [Fact]
    public void RegistrationGivesPostprocessorAndPreferences()
    {
        var module = Host.modules.Single(m => m.TargetName == "iOS");
        Assert.IsType<iOSBuildPostprocessor>(module.CreateBuildPostprocessor());
        Assert.IsType<iOSPreferenceWindowExtension>(module.CreatePreferenceWindowExtension());
        Assert.Null(module.CreateSettingsEditorExtension());
    }

    [Fact]
    public void BuildWritesXcodeProjectFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "iOSBuild");
        StandInEditor.Run("build iOS " + folder + " Acme Game");
        // The bundle id is built from the company and product, Acme and Game.
        Assert.Contains("<string>com.Acme.Game</string>", File.ReadAllText(Path.Combine(folder, "Info.plist")));
        Assert.True(File.Exists(Path.Combine(folder, "Player.xcodeproj/project.pbxproj")));
        Assert.Equal("Game", File.ReadAllText(Path.Combine(folder, "Data/mainData")));
    }

    [Fact]
    public void BuildAndRunOpensXcodeOnlyWhenInstalled()
    {
        string build = "build iOS " + Path.Combine(Path.GetTempPath(), "iOSRun") + " Acme Game AutoRunPlayer";
        string output = StandInEditor.Run(build);
        Assert.DoesNotContain("Error", output);
        Assert.DoesNotContain("Exception", output);
        // NO_XCODE makes the build report Xcode as missing; the finally clears it for later tests.
        Environment.SetEnvironmentVariable("NO_XCODE", "1");
        try
        {
            Assert.Contains("Error: Xcode is not installed", StandInEditor.Run(build));
        }
        finally
        {
            Environment.SetEnvironmentVariable("NO_XCODE", null);
        }
    }

    [Fact]
    public void RemoteForwardingStartsAndStopsOnlyItsOwnPair()
    {
        StandInEditor.Run("player", "remote on");
        int remote = Helper(7202), player = Helper(55000);
        Assert.Equal("unityiproxy", Process.GetProcessById(remote).ProcessName);
        // Stopping remote ends only the 7202 helper and drops its entry; a second stop leaves the
        // player helper running.
        StandInEditor.Run("remote off");
        Assert.False(Running(remote));
        Assert.True(Running(player));
        Assert.DoesNotContain(ScriptableSingleton<ExtensionData>.instance.iproxies, p => p.srcPort == 7202);
        StandInEditor.Run("remote off");
        Assert.True(Running(player));
    }

    [Fact]
    public void PlayerRelaunchReplacesHelperButNeverKillsAnotherProcess()
    {
        StandInEditor.Run("player");
        int first = Helper(55000);
        // A second player launch ends the old helper and starts a new one on the same port.
        StandInEditor.Run("player");
        Assert.False(Running(first));
        Assert.True(Running(Helper(55000)));

        // An unrelated sleep process is entered as the 7202 helper; starting and stopping remote
        // must not kill it.
        var other = Process.Start("sleep", "30");
        var iproxies = ScriptableSingleton<ExtensionData>.instance.iproxies;
        iproxies.RemoveAll(p => p.srcPort == 7202);
        iproxies.Add(new IProxyProcess(Started(other.Id, "sleep"), 7202, 7201));
        StandInEditor.Run("remote on", "remote off");
        Assert.True(Running(other.Id));
        other.Kill();
    }

    [Fact]
    public void PreferenceDefaultsOnAndTogglesIntoEditorPrefs()
    {
        Assert.Contains("[x] iOS Xcode 4.x support", StandInEditor.Run("prefs iOS", "show"));
        StandInEditor.Run("toggle iOS Xcode 4.x support");
        // Defaults opposite to the expected value prove the toggle stored false and then true.
        Assert.False(EditorPrefs.GetBool("Xcode4Support", true));
        Assert.Contains("[ ] iOS Xcode 4.x support", StandInEditor.Run("prefs iOS", "show"));
        StandInEditor.Run("toggle iOS Xcode 4.x support");
        Assert.True(EditorPrefs.GetBool("Xcode4Support", false));
    }
}
