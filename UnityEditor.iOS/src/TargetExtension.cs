using UnityEngine;
using UnityEditor;
using UnityEditor.Modules;

namespace UnityEditor.iOS
{
    /// <summary>
    /// Registers the iOS platform with the editor; the build postprocessor and the preference
    /// extension are supplied, the settings extension is absent.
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
            return new iOSPreferenceWindowExtension();
        }
    }
}
