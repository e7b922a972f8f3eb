using System.IO;
using UnityEngine;
using UnityEditor;

namespace UnityEditor.iOS
{
    /// <summary>
    /// Writes the Xcode project folder from the player package's template and the staging area, and
    /// opens Xcode for Build & Run.
    /// </summary>
    internal class PostProcessiPhonePlayer
    {
        internal static void PostProcess(BuildTarget target, string stagingAreaData, string stagingArea, string stagingAreaDataManaged, string playerPackage, string installPath, string companyName, string productName, BuildOptions options, RuntimeClassRegistry usedClassRegistry)
        {
            // The output is a folder; an earlier build in it is replaced.
            FileUtil.DeleteFileOrDirectory(installPath);
            FileUtil.CopyFileOrDirectory(Path.Combine(playerPackage, "Trampoline"), installPath);
            FileUtil.CopyFileOrDirectory(stagingAreaData, Path.Combine(installPath, "Data"));

            string plist = Path.Combine(installPath, "Info.plist");
            File.WriteAllText(plist, File.ReadAllText(plist).Replace("${PRODUCT_NAME}", productName).Replace("${COMPANY_NAME}", companyName));
        }

        internal static void Launch(BuildTarget target, string installPath)
        {
            if (!XCodeUtils.CheckXCodeInstalled())
            {
                Debug.LogError("Xcode is not installed: open " + installPath + " on a Mac with Xcode");
                return;
            }
            XCodeUtils.TerminateXCode();
            XCodeUtils.LaunchXCode();
        }
    }
}
