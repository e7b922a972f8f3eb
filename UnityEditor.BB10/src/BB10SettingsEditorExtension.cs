/*
 * Draws the BlackBerry publishing settings once a GUI pass and writes the device fields straight
 * back into PlayerSettings.BlackBerry. BB10Utilities.isSystemRegistered picks the signing
 * controls: a registered system offers unregister and backup, otherwise the RDK and PBDT paths,
 * PIN and author held in this instance feed RegisterSystem. Restore, the debug token block, the
 * log download and the bar upload are drawn in either case. A changed token path is handed to
 * ProcessDebugToken, and the token details shown below it are read back from PlayerSettings.
 */
using System;
using System.IO;
using UnityEngine;

namespace UnityEditor.BB10
{
	/// <summary>
	/// The BlackBerry publishing settings: the passwords and the device, the signing registration, the
	/// debug token, the device log and bar upload.
	/// </summary>
	internal class BB10SettingsEditorExtension : UnityEditor.Modules.ISettingEditorExtension
	{
		/// <summary>
		/// These inputs are kept only in this instance between passes, not in PlayerSettings, so a
		/// new extension starts with them empty.
		/// </summary>
		private string rdkPath = String.Empty;
		private string pbdtPath = String.Empty;
		private string cskPIN = String.Empty;
		private string author = String.Empty;

		public void OnGUI()
		{
			PlayerSettings.BlackBerry.cskPassword = EditorGUILayout.PasswordField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPassword"), PlayerSettings.BlackBerry.cskPassword);
			PlayerSettings.BlackBerry.deviceAddress = EditorGUILayout.TextField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDeviceAddress"), PlayerSettings.BlackBerry.deviceAddress);
			PlayerSettings.BlackBerry.devicePassword = EditorGUILayout.PasswordField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePassword"), PlayerSettings.BlackBerry.devicePassword);
			EditorGUILayout.Space();

			if (BB10Utilities.isSystemRegistered())
			{
				if (Button("PlayerSettings.BlackBerryUnRegister"))
				{
					BB10UnregisterWarningWindow.ShowWindow();
				}
				if (Button("PlayerSettings.BlackBerryBackup"))
				{
					BB10Utilities.BackupRegistration();
				}
			}
			else
			{
				rdkPath = BB10EditorWindow.ShowBrowseablePropertyInLine(rdkPath, "PlayerSettings.BlackBerryRDKFile", "csj", String.Empty, false, 60);
				pbdtPath = BB10EditorWindow.ShowBrowseablePropertyInLine(pbdtPath, "PlayerSettings.BlackBerryPBDTFile", "csj", String.Empty, false, 60);
				cskPIN = EditorGUILayout.PasswordField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSJPin"), cskPIN);
				author = EditorGUILayout.TextField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryAuthor"), author);
				// Register is enabled only for an RDK and a PBDT .csj file.
				GUI.enabled = File.Exists(rdkPath) && BB10Utilities.isValidRDKFile(rdkPath) && File.Exists(pbdtPath) && BB10Utilities.isValidPDBTFile(pbdtPath);
				if (Button("PlayerSettings.BlackBerryRegister"))
				{
					BB10Utilities.RegisterSystem(rdkPath, pbdtPath, cskPIN, author);
				}
				// Turned back on right after Register, so Restore and everything below it stay
				// clickable whatever the file check gave.
				GUI.enabled = true;
			}
			if (Button("PlayerSettings.BlackBerryRestore"))
			{
				BB10Utilities.RestoreRegistration();
			}
			EditorGUILayout.Space();

			string tokenPath = BB10EditorWindow.ShowBrowseablePropertyInLine(PlayerSettings.BlackBerry.tokenPath, "PlayerSettings.BlackBerryDebugToken", "bar", String.Empty, false, 60);
			// The paths differ only after an edit or a Browse choice on this pass; this method
			// never assigns the stored tokenPath itself.
			if (tokenPath != PlayerSettings.BlackBerry.tokenPath)
			{
				BB10Utilities.ProcessDebugToken(tokenPath);
			}
			EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenAuthor"), new GUIContent(PlayerSettings.BlackBerry.tokenAuthor));
			EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenAuthorId"), new GUIContent(PlayerSettings.BlackBerry.tokenAuthorId));
			EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenExpires"), new GUIContent(PlayerSettings.BlackBerry.tokenExpires));
			if (Button("PlayerSettings.BlackBerryCreateToken"))
			{
				// Create and renew take the stored path, not one typed into the field on this same
				// pass.
				BB10DebugTokenWindow.Show(PlayerSettings.BlackBerry.tokenPath);
			}
			if (Button("PlayerSettings.BlackBerryRenewToken"))
			{
				BB10Utilities.RenewDebugToken(PlayerSettings.BlackBerry.tokenPath);
			}
			if (Button("PlayerSettings.BlackBerryUploadToken"))
			{
				BB10Utilities.UploadDebugToken();
			}
			EditorGUILayout.Space();

			if (Button("PlayerSettings.BlackBerryDownloadLog"))
			{
				// Cancelling gives an empty path and then nothing is downloaded; the panel
				// suggests log.txt with no start directory.
				string destination = EditorUtility.SaveFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDownloadLog").text, String.Empty, "log", "txt");
				if (!String.IsNullOrEmpty(destination))
				{
					BB10Utilities.downloadLogFile(destination);
				}
			}
			if (Button("PlayerSettings.BlackBerryUploadBar"))
			{
				BB10Utilities.processAndUploadBar();
			}
		}

		private static bool Button(string key)
		{
			return GUILayout.Button(EditorGUIUtility.TextContent(key));
		}
	}
}
