/*
 * Starts and stops copies of a helper tool from the iOS build tools directory, each for a source
 * and destination port pair. Launch first stops any tracked process with the same pair, then
 * starts the tool with both ports as arguments and records its pid. The records live in a list on
 * an editor-wide scriptable singleton. Stop kills the first matching process if it is still
 * running and is still the tool, then drops its record.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace UnityEditor.iOS
{
    [System.Serializable]
    class IProxyProcess
    {
        public int pid;
        public int srcPort;
        public int destPort;
        public IProxyProcess(int pid, int srcPort, int destPort)
        {
            this.pid = pid;
            this.srcPort = srcPort;
            this.destPort = destPort;
        }
    }

    class ExtensionData : ScriptableSingleton<ExtensionData>
    {
        /// <summary>
        /// Only Launch adds entries and Stop removes them.
        /// </summary>
        [SerializeField] internal List<IProxyProcess> iproxies = new List<IProxyProcess>();
    }

    public static class IProxyController
    {
        const string kIProxyName = "unityiproxy";
        const int kPlayerPort = 55000;

        public static void LaunchForRemote()
        {
            Launch(7202, 7201);
        }

        public static void StopForRemote()
        {
            Stop(7202, 7201);
        }

        public static void LaunchForPlayer()
        {
            Launch(kPlayerPort, kPlayerPort);
        }

        static void Launch(int srcPort, int destPort)
        {
            // Stopping first means relaunching a pair replaces its process instead of leaving two
            // tracked for the same ports.
            Stop(srcPort, destPort);

            var buildToolsDir = BuildPipeline.GetBuildToolsDirectory(BuildTarget.iOS);
            var toolPath = Path.Combine(buildToolsDir, "OSX/" + kIProxyName);
            var processInfo = new ProcessStartInfo(toolPath, srcPort + " " + destPort);
            var process = new Process();
            processInfo.UseShellExecute = false;
            process.StartInfo = processInfo;
            process.Start();
            ScriptableSingleton<ExtensionData>.instance.iproxies.Add(new IProxyProcess(process.Id, srcPort, destPort));
        }

        static void Stop(int srcPort, int destPort)
        {
            foreach (IProxyProcess iproxy in ScriptableSingleton<ExtensionData>.instance.iproxies)
            {
                if (iproxy.srcPort != srcPort || iproxy.destPort != destPort)
                    continue;

                Stop(iproxy);
                ScriptableSingleton<ExtensionData>.instance.iproxies.Remove(iproxy);
                // Leaving the loop at once matters: removing from the list while foreach continues
                // would throw on the next step.
                break;
            }
        }

        static void Stop(IProxyProcess iproxy)
        {
            Process process = null;
            try
            {
                // Throws ArgumentException when no process has that pid; it is caught so the
                // record is still removed.
                process = Process.GetProcessById(iproxy.pid);
            }
            catch (System.ArgumentException)
            {
            }
            // The name check keeps a reused pid from killing an unrelated process.
            if (process != null && !process.HasExited && process.ProcessName.Contains(kIProxyName))
                Utils.GracefullyKillProcess(process, 1000, 4000);
        }
    }
}
