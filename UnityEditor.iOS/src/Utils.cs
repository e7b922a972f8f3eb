using System.Diagnostics;

namespace UnityEditor.iOS
{
    internal class Utils
    {
        /// <summary>
        /// Asks the process to close and waits closeWaitMs; if it has not exited by then, kills it and
        /// waits killWaitMs.
        /// </summary>
        internal static void GracefullyKillProcess(Process process, int closeWaitMs, int killWaitMs)
        {
            process.CloseMainWindow();
            if (!process.WaitForExit(closeWaitMs))
            {
                process.Kill();
                process.WaitForExit(killWaitMs);
            }
        }
    }
}
