/*
 * Connects the editor's build postprocessor interface to iOS. Launching and post-processing pass
 * the argument fields on to PostProcessiPhonePlayer. The other members give fixed answers: the
 * player cannot be installed in the build folder, the extension is empty, and there are no plugin
 * files to copy.
 */
using UnityEditor.Modules;
using UnityEngine;
using UnityEditor;

namespace UnityEditor.iOS
{
    class iOSBuildPostprocessor : IBuildPostprocessor
    {
        public void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            PostProcessiPhonePlayer.Launch(args.target, args.installPath);
        }

        public void PostProcess(BuildPostProcessArgs args)
        {
            PostProcessiPhonePlayer.PostProcess(args.target, args.stagingAreaData, args.stagingArea, args.stagingAreaDataManaged, args.playerPackage, args.installPath, args.companyName, args.productName, args.options, args.usedClassRegistry);
        }

        public bool SupportsInstallInBuildFolder()
        {
            return false;
        }

        public string GetExtension()
        {
            return string.Empty;
        }

        public string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure)
        {
            shouldRetainStructure = false;
            return new string[] {};
        }
     }
}
