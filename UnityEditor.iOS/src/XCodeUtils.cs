/*
 * Declares native entry points, resolved inside the host process through "__Internal", that launch
 * Xcode, terminate it and check whether it is installed.
 */
using System.Runtime.InteropServices;

namespace UnityEditor.iOS
{
    internal class XCodeUtils
    {
        private const string nativeDll = "__Internal";

        [DllImport(nativeDll, EntryPoint = "LaunchXCode")]
        internal static extern void LaunchXCode();

        [DllImport(nativeDll, EntryPoint = "TerminateXCode")]
        internal static extern void TerminateXCode();

        [DllImport(nativeDll, EntryPoint = "CheckXCodeInstalled")]
        internal static extern bool CheckXCodeInstalled();
    }
}
