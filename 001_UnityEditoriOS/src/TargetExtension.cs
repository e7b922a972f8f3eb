using UnityEngine;
using UnityEditor;
using UnityEditor.Modules;

namespace UnityEditor.iOS
{
    /// <summary>
    /// Registers the iOS platform with the editor; only the build postprocessor is supplied,
    /// settings and preference extensions are absent.
    /// </summary>
    class TargetExtension : IPlatformSupportModule
    {
        public string TargetName { get { return "iOS"; } }
        public string JamTarget { get { return "iOSEditorExtensions"; } }

        public IBuildPostprocessor CreateBuildPostprocessor()
        {
            return new iOSBuildPostprocessor();
        }

        public ISettingEditorExtension CreateSettingsEditorExtension()
        {
            // Returning null means no settings editor extension is provided for this target.
            return null;
        }

        public IPreferenceWindowExtension CreatePreferenceWindowExtension()
        {
            return null;
        }
    }
}
