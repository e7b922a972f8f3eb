/*
 * Holds a single Xcode 4 support flag for the iOS preferences. ReadPreferences loads it from
 * EditorPrefs, defaulting to true. The external applications section shows it as a toggle, and
 * WritePreferences saves it back under the same key.
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.Modules;


namespace UnityEditor.iOS
{
    class iOSPreferenceWindowExtension : IPreferenceWindowExtension
    {
        public void ReadPreferences()
        {
            m_EnableXcode4Support = EditorPrefs.GetBool("Xcode4Support", true);
        }

        public void WritePreferences()
        {
            EditorPrefs.SetBool("Xcode4Support", m_EnableXcode4Support);
        }

        public bool HasExternalApplications()
        {
            return true;
        }

        public void ShowExternalApplications()
        {
            m_EnableXcode4Support = EditorGUILayout.Toggle("iOS Xcode 4.x support", m_EnableXcode4Support);
        }

        bool m_EnableXcode4Support = true;
    }
}
