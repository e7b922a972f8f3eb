using System;
using UnityEngine;

namespace UnityEditor.BB10
{
	/// <summary>
	/// The base of the BlackBerry windows: their width, their button width and a path field with a
	/// Browse button.
	/// </summary>
	public class BB10EditorWindow : EditorWindow
	{
		protected const int windowWidth = 500;
		protected static GUILayoutOption kButtonWidth = GUILayout.Width(100);

		/// <summary>
		/// A labelled path field. Browse opens a save or an open file panel for the extension in
		/// directory, and the chosen path replaces the value; width is the Browse button's.
		/// </summary>
		internal static string ShowBrowseablePropertyInLine(string value, string labelKey, string extension, string directory, bool save, int width)
		{
			GUIContent label = EditorGUIUtility.TextContent(labelKey);
			GUILayout.BeginHorizontal();
			value = EditorGUILayout.TextField(label, value);
			if (GUILayout.Button(EditorGUIUtility.TextContent("Browse"), GUILayout.Width(width)))
			{
				string path = save ? EditorUtility.SaveFilePanel(label.text, directory, String.Empty, extension) : EditorUtility.OpenFilePanel(label.text, directory, extension);
				if (!String.IsNullOrEmpty(path))
				{
					value = path;
				}
			}
			GUILayout.EndHorizontal();
			return value;
		}
	}
}
