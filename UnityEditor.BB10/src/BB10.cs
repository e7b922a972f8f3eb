/*
 * Drives the BlackBerry command-line tools from the editor. The static constructor fixes the tool
 * paths once. Every tool call goes through ExecuteSystemProcess, which first checks for Java, then
 * runs the tool until it exits and returns its standard and error output. isValidResponse turns
 * that text into success or failure. Debug token details are read from the packager's manifest
 * listing and written into PlayerSettings.BlackBerry, which also supplies the device address,
 * passwords and token path used by the upload, install, launch and signing calls. Two utility
 * windows edit a token's PIN list and confirm deletion of the key files.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEditor.Utils;
using Debug = UnityEngine.Debug;

namespace UnityEditor.BB10
{
	internal class BB10Utilities
	{
		/// <summary>
		/// Full paths of the tool scripts, filled in by PrepareToolPaths when the class is first
		/// used; on the Windows editor each one ends in .bat.
		/// </summary>
		static internal string packager_exe;
		static internal string deploy_exe;
		static internal string signer_exe;
		static internal string keytool_exe;
		static internal string tokenrequest_exe;
		/// <summary>
		/// Number of attempts, not extra retries, that signBarPackage gives each signing step: with
		/// 3, a step runs at most three times and stops at the first accepted response.
		/// </summary>
		static internal int NUM_RETRIES = 3;

		/// <summary>
		/// Runs once before any static member is used, so the tool paths are set before any method
		/// builds a command line.
		/// </summary>
		static BB10Utilities()
		{
			PrepareToolPaths();
		}

		/// <summary>
		/// Fields read from a debug token's manifest. When the packager call fails or any of the
		/// five expected labels is missing, isValid is false and the strings and devicePINs stay
		/// null.
		/// </summary>
		internal struct BarDetails
		{
			public string authorName;
			public string authorId;
			public string packageExpiration;
			public string packageType;
			public bool isValid;
			public string[] devicePINs;
		}

		/// <summary>
		/// Lists the token's manifest with the packager and picks out five "Label: value" lines,
		/// returning them trimmed and converted.
		/// </summary>
		public static BarDetails GetDebugTokenDetails(string path)
		{
			// The packager runs in the token's own directory and gets only the file name, quoted so
			// that a name with spaces stays one argument.
			string response = ExecuteSystemProcess(packager_exe, "-listmanifest \""+Path.GetFileName(path)+"\"", Path.GetDirectoryName(path));
			BarDetails barDetails = new BarDetails();
			barDetails.isValid = isValidResponse(response, true);
			if(barDetails.isValid)
			{
				// Each line is split at its colons: the part before the first colon is the label
				// and the part after it, up to any second colon, is the value. For
				// "Package-Author: Some Name" the label is "Package-Author" and the value " Some
				// Name", trimmed below. Results are stored by the label's position in the labels
				// array, so the line order in the output does not matter.
				string[] details = response.Split('\n');
				string[] labels = { "Package-Author", "Package-Type", "Package-Author-Id", "Debug-Token-Expiry-Date", "Debug-Token-Device-Id" };
				string[] results = new string[labels.Length];
				int found = 0;
				foreach (string det in details)
				{
					for (int i = 0; i < labels.Length; i++)
					{
						if (det.Split(':')[0].Equals(labels[i]))
						{
							results[i] = det.Split(':')[1];
							found += 1;
							break;
						}
					}
					// Stops scanning once five matches have been counted.
					if (found == labels.Length)
					{
						break;
					}
				}
				// A single missing label makes the whole token invalid and logs one error.
				if (found < labels.Length)
				{
					barDetails.isValid = false;
					Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenInvalidError").text);
				}
				if(barDetails.isValid)
				{
                    barDetails.authorName = results[0].Trim();
                    barDetails.packageType = results[1].Trim();
                    barDetails.authorId = results[2].Trim();
                    // Keeps the text before the first 'T', so a date-and-time value keeps only its
                    // date part.
                    barDetails.packageExpiration = results[3].Trim().Split('T')[0];

                    // PINs arrive as comma-separated decimal numbers and are stored as uppercase
                    // hex without a prefix; for example 305419896 becomes "12345678". long.Parse
                    // accepts surrounding spaces, but a non-numeric entry throws FormatException
                    // out of this method. The token window adds "0x" when it shows them.
                    barDetails.devicePINs = results[4].Split(',');
                    for (int i = 0; i < barDetails.devicePINs.Length; i++)
                    {
                        barDetails.devicePINs[i] = long.Parse(barDetails.devicePINs[i]).ToString("X");
                    }       
				}
			}
			return barDetails;
		}

		/// <summary>
		/// Registered means that all three key files exist in the registration folder; their
		/// contents are not checked.
		/// </summary>
		public static bool isSystemRegistered()
		{
			string registrationPath = getRegistrationPath();
            return File.Exists(Path.Combine(registrationPath, "author.p12")) && File.Exists(Path.Combine(registrationPath, "barsigner.csk")) && File.Exists(Path.Combine(registrationPath, "barsigner.db"));
		}

		/// <summary>
		/// Copies a token's details into the player settings, or clears the token settings when the
		/// path is empty or the file no longer exists. In both branches the author id is written
		/// only when the user has not overridden it.
		/// </summary>
		public static void ProcessDebugToken(string path)
		{
			if(String.IsNullOrEmpty(path) || !File.Exists(path))
			{
				PlayerSettings.BlackBerry.tokenExpires = String.Empty;
				PlayerSettings.BlackBerry.tokenPath = String.Empty;
				PlayerSettings.BlackBerry.tokenAuthorId = String.Empty;
				PlayerSettings.BlackBerry.tokenAuthor = String.Empty;

				if (!PlayerSettings.BlackBerry.IsAuthorIDOverride())
				{
					PlayerSettings.BlackBerry.authorId = String.Empty;
				}
			}
			else
			{
				// An unreadable token leaves every setting as it was, including the previous token
				// path.
				BarDetails details = GetDebugTokenDetails(path);
				if (details.isValid)
				{
					PlayerSettings.BlackBerry.tokenExpires = details.packageExpiration;
					PlayerSettings.BlackBerry.tokenAuthorId = details.authorId;
					if (!PlayerSettings.BlackBerry.IsAuthorIDOverride())
					{
						PlayerSettings.BlackBerry.authorId = details.authorId;
					}
					PlayerSettings.BlackBerry.tokenAuthor = details.authorName;
					PlayerSettings.BlackBerry.tokenPath = path;
				}
			}
		}

		/// <summary>
		/// Requests a debug token for the given PINs from the token request tool and, on success,
		/// loads the new file back into the player settings through ProcessDebugToken.
		/// </summary>
		public static bool CreateDebugToken(string debugTokenPath, string[] pinList)
		{
			if (String.IsNullOrEmpty(PlayerSettings.BlackBerry.cskPassword))
			{
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordError").text);
				return false;
			}

			// Each PIN becomes its own option: PINs A and B give " -devicepin A -devicepin B". An
			// empty list adds no options.
			StringBuilder devicePins = new StringBuilder();
			foreach (string pin in pinList)
			{
				devicePins.Append(" -devicepin ").Append(pin);
			}

			// The CSK password is passed as both -cskpass and -storepass. The tool runs in the
			// token's directory and gets only the quoted file name, with a progress bar shown
			// during the call.
			string response = ExecuteSystemProcess(tokenrequest_exe, String.Format("-cskpass {0} -storepass {0} {1} \"{2}\" ", PlayerSettings.BlackBerry.cskPassword, devicePins, Path.GetFileName(debugTokenPath)), Path.GetDirectoryName(debugTokenPath), true, "Creating Debug Token", "Communicating with BlackBerry");
			bool success = isValidResponse(response, true);
			if (success)
			{
				ProcessDebugToken(debugTokenPath);
				Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugCreateSuccess").text + " " + debugTokenPath);
			}
			return success;
		}

		public static void RenewDebugToken(string debugToken)
		{
			// Reuses the existing token's PINs. A token that cannot be read is not renewed; its
			// error is already logged.
			BarDetails details = GetDebugTokenDetails(debugToken);
			if (details.isValid)
			{
				CreateDebugToken(debugToken, details.devicePINs);
			}
		}

		/// <summary>
		/// Installs the token file named in the player settings onto the device. The device
		/// address, device password and token path must all be set, or only an error is logged.
		/// </summary>
		public static void UploadDebugToken() 
		{
			if(String.IsNullOrEmpty(PlayerSettings.BlackBerry.deviceAddress) || String.IsNullOrEmpty(PlayerSettings.BlackBerry.devicePassword) || String.IsNullOrEmpty(PlayerSettings.BlackBerry.tokenPath))
			{
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenUploadInvalidArgsError").text);
				return;
			}
			string response = ExecuteSystemProcess(deploy_exe, String.Format("-installDebugToken \"{0}\" -device {1} -password {2}", Path.GetFileName(PlayerSettings.BlackBerry.tokenPath), PlayerSettings.BlackBerry.deviceAddress, PlayerSettings.BlackBerry.devicePassword), Path.GetDirectoryName(PlayerSettings.BlackBerry.tokenPath), true, "Uploading Debug Token", "Uploading...");
			bool success = isValidResponse(response, true);
			if (success)
			{
				Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugUploadSuccess").text);
			}

		}

		/// <summary>
		/// Builds the package in the staging area, where the descriptor, the player binary and the
		/// Data and lib folders must already be present. Each optional file or flag that is off
		/// becomes an empty string, which leaves extra spaces but no argument. For example, with no
		/// icon, {1} is empty and only the splash files that are present follow the lib entry.
		/// </summary>
		public static bool createBarPackage(string installName, bool hasIcon, bool devMode, bool hasSquare, bool hasLandscape, bool hasPortrait, string stagingArea)
		{
			string packageOutput = String.Format("-package {0} bar-descriptor.xml Release/BlackBerryPlayer {1} -C . Data lib {2} {3} {4} {5}"
				                       , "\"" + installName + "\""
				                       , !hasIcon ? String.Empty : "app_icon.png"
				                       , !devMode ? String.Empty : "-devMode"
				                       , !hasSquare ? String.Empty : "app_splash_square.png"
				                       , !hasLandscape ? String.Empty : "app_splash_landscape.png"
				                       , !hasPortrait ? String.Empty : "app_splash_portrait.png");
			string response = ExecuteSystemProcess(packager_exe, packageOutput, stagingArea);
			return isValidResponse(response, true);
		}

		/// <summary>
		/// Signs in two steps, first with the RDK key and then with the author key, each given
		/// NUM_RETRIES attempts. The author step runs only after the RDK step has succeeded, and an
		/// empty CSK password stops both steps.
		/// </summary>
		public static bool signBarPackage(string installName, string installDirectory)
		{
			bool signSuccess = true;

			if (String.IsNullOrEmpty(PlayerSettings.BlackBerry.cskPassword))
			{
				signSuccess = false;
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordError").text);
			}

			if (signSuccess)
			{
				signSuccess = ExecuteCommandWithRetries(signer_exe, String.Format("-cskpass {0} -storepass {0} \"{1}\" RDK", PlayerSettings.BlackBerry.cskPassword, installName), installDirectory, NUM_RETRIES);
			}

			if (signSuccess)
			{
				signSuccess = ExecuteCommandWithRetries(signer_exe, String.Format("-cskpass {0} -storepass {0} \"{1}\" author", PlayerSettings.BlackBerry.cskPassword, installName), installDirectory, NUM_RETRIES);
			}
			return signSuccess;
		}

		/// <summary>
		/// Re-runs the command until one response is accepted. A retries value of zero or less runs
		/// nothing and returns false, and each failed attempt logs its output through
		/// isValidResponse.
		/// </summary>
		public static bool ExecuteCommandWithRetries(string cmd, string args, string workingdir, int retries)
		{
			for (int i = 0; i < retries; i++)
			{
				string result = ExecuteSystemProcess(cmd, args, workingdir);
				bool isValid = isValidResponse(result, true);
				if (isValid)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Installs an already built package from installDirectory in development mode, using the
		/// device address and password from the settings. launchBarPackage below uses the same
		/// arguments with -launchApp.
		/// </summary>
		public static bool installBarPackage(string installName, string installDirectory)
		{
			string response = ExecuteSystemProcess(deploy_exe,
				                  String.Format("-installApp -device {0} -password {1} -package \"{2}\" -devMode",
					                  PlayerSettings.BlackBerry.deviceAddress, PlayerSettings.BlackBerry.devicePassword,
					                  installName),
				                  installDirectory);
			return isValidResponse(response, true);
		}

		public static bool launchBarPackage(string installName, string installDirectory)
		{
			string response = ExecuteSystemProcess(deploy_exe,
				String.Format("-launchApp -device {0} -password {1} -package \"{2}\" -devMode",
					PlayerSettings.BlackBerry.deviceAddress, PlayerSettings.BlackBerry.devicePassword, installName),
				installDirectory);
			return isValidResponse(response, true);
		}

		/// <summary>
		/// Fetches the app's log from the device into destination and opens it with the system's
		/// default handler. The last build output must still exist, because its path is passed to
		/// the deploy tool.
		/// </summary>
		public static void downloadLogFile(string destination)
		{
			if (!File.Exists(EditorUserBuildSettings.GetBuildLocation(BuildTarget.BB10)))
			{
				Debug.LogWarning("Cannot fetch log.  This feature requires access to the previously exported bar.  Rebuild the bar and try again.");
				return;
			}
			string response = ExecuteSystemProcess(deploy_exe, 
				String.Format("-getFile ./logs/log \"{0}\" {1} -password {2} \"{3}\"", 
					destination,
                    PlayerSettings.BlackBerry.deviceAddress, 
					PlayerSettings.BlackBerry.devicePassword,
					EditorUserBuildSettings.GetBuildLocation(BuildTarget.BB10)),
				Path.GetDirectoryName(destination), 
				true, 
				"Downloading latest log", 
				"Downloading...");
			bool success = isValidResponse(response, true);
			if (success)
			{
				Debug.Log("Successfully downloaded latest log file and saved to " + destination);
				System.Diagnostics.Process.Start(destination);	
			}
		}

		/// <summary>
		/// Returns the value after "SignerID=" on the first line that splits into exactly two
		/// parts, or an empty string if none is found. A line such as "SignerID=A=B" is skipped
		/// because it splits into three parts.
		/// </summary>
		public static string findAuthorFromCSKFile(string path)
		{
			string author = String.Empty;
			TextReader reader = new StreamReader(path);
			string currentLine;
			// Reading stops at the first empty line as well as at end of file, so a SignerID after
			// a blank line is never found.
			while (!String.IsNullOrEmpty(currentLine = reader.ReadLine()))
			{
				string[] keyValue = currentLine.Split('=');
				if (keyValue.Length == 2 && keyValue[0] == "SignerID")
				{
					author = keyValue[1];
					break;
				}
			}
			reader.Close();
			return author;
		}

		/// <summary>
		/// Registers the signing keys, passing the store password from the settings together with
		/// the PIN and both CSK files, and runs the tool in the RDK file's directory. A failed
		/// registration deletes the three key files, so isSystemRegistered then reports false.
		/// </summary>
		public static bool RegisterSystem(string cskRDKPath, string cskPBDTPath, string cskPIN, string author)
		{
			if(String.IsNullOrEmpty(cskRDKPath) || String.IsNullOrEmpty(cskPBDTPath) || String.IsNullOrEmpty(cskPIN) || String.IsNullOrEmpty(author))
			{
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNullArgumentError").text);
				return false;
			}

			string response = ExecuteSystemProcess(signer_exe, String.Format("-register -storepass {0} -csjpin {1} \"{2}\" \"{3}\"", PlayerSettings.BlackBerry.cskPassword, cskPIN, cskRDKPath, cskPBDTPath), Path.GetDirectoryName(cskRDKPath), true, "Registering with BlackBerry", "Communicating with BlackBerry...");
			bool success = isValidResponse(response, true);
			if (success)
			{
				Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRegistrationSuccess").text + ": " + getRegistrationPath());
			}
			else
			{
				UnRegisterSystem();   
			}				
			return success;				
		}

		/// <summary>
		/// Deletes the three key files. File.Delete does nothing for a file that does not exist,
		/// but it throws if the registration folder itself is missing.
		/// </summary>
		public static void UnRegisterSystem()
		{
			File.Delete(Path.Combine(getRegistrationPath(), "barsigner.csk"));
			File.Delete(Path.Combine(getRegistrationPath(), "barsigner.db"));
			File.Delete(Path.Combine(getRegistrationPath(), "author.p12"));
		}

		/// <summary>
		/// Zips the three key files from the registration folder into a file the user chooses. The
		/// filter is a regular expression matched against file names, and the false argument keeps
		/// subfolders out. A cancelled dialog returns an empty path, and then nothing is written.
		/// </summary>
		public static void BackupRegistration()
		{
			string destination = EditorUtility.SaveFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySelectBackupDestination").text, getRegistrationPath(), "backup", "zip");
			if (!String.IsNullOrEmpty(destination))
			{
				ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                string regEx = "barsigner.csk$|barsigner.db$|author.p12$";
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryPath").text + ": " + getRegistrationPath());
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDestination").text + ": " + destination);
                fz.CreateZip(destination, getRegistrationPath(), false, regEx);  
			}
		}

		/// <summary>
		/// Extracts a chosen backup into the registration folder. A cancelled dialog returns an
		/// empty string, which File.Exists rejects, so nothing is extracted.
		/// </summary>
		public static void RestoreRegistration()
		{
			string restoreFile = EditorUtility.OpenFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySelectBackupFile").text, getRegistrationPath(), "zip");
			if (File.Exists(restoreFile))
			{
				ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
				fz.ExtractZip(restoreFile, getRegistrationPath(), null);
			}
		}

		private static bool isValidResponse(string output, bool acceptNoError) 
		{
			// A response counts as success if the tool printed "result::success", or, when
			// acceptNoError is set, if it printed none of "Error", "error" or "failure". Every
			// caller passes true, so empty output is treated as success; a tool that never ran
			// because the Java check failed gives null, which is a failure. Failing output is
			// logged in full.
			if(output == null)
			{
				return false;
			}
			if(output.Contains("result::success"))
			{
                return true;
			}
            if(acceptNoError && !output.Contains("Error") && !output.Contains("error") && !output.Contains("failure"))
			{
				return true;
			}
            Debug.LogError(output);
            return false;
		}

		/// <summary>
		/// Reads the whole file and looks for the signer id text anywhere in it, not only on a line
		/// of its own.
		/// </summary>
		public static bool isValidRDKFile(string path) 
		{
			TextReader reader = new StreamReader(path);
			string contents = reader.ReadToEnd();
			reader.Close();

			return contents.Contains("SignerID=RDK");
		}

		/// <summary>
		/// Makes the same test as isValidRDKFile, with the PBDT signer id.
		/// </summary>
		public static bool isValidPDBTFile(string path) 
		{
			TextReader reader = new StreamReader(path);
			string contents = reader.ReadToEnd();
			reader.Close();
			
			return contents.Contains("SignerID=PBDT");
		}

		/// <summary>
		/// processAndUploadBar opens a user prompt to find a BAR file.  If the selected BAR has a 
		/// differing author/author id then we unpack the BAR, replace the author info, package, 
		/// and upload to the device instead.
		/// </summary>
		public static void processAndUploadBar()
		{
			string path = EditorUtility.OpenFilePanel(EditorGUIUtility.TextContent("Select Bar").text, String.Empty, "bar");
			if (!String.IsNullOrEmpty(path))
			{
				// The package is unpacked into a fixed temp folder. The folder is removed first,
				// so files left from an earlier run do not end up in the repacked package.
				string debugPath = Path.Combine(Path.GetTempPath(), "extBar");
				if (File.Exists(debugPath) || Directory.Exists(debugPath))
				{
					FileUtil.DeleteFileOrDirectory(debugPath);
				}
				ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
				fz.ExtractZip(path, debugPath, String.Empty);
				string metaFile = Path.Combine(debugPath, "META-INF/MANIFEST.MF");
				// When the manifest does not contain the token's author id anywhere, the author
				// lines are rewritten and the folder is zipped back over the selected file, which
				// changes that file in place. With an empty token author id, Contains always
				// returns true and the package is installed unchanged.
				if (!File.ReadAllText(metaFile).Contains(PlayerSettings.BlackBerry.tokenAuthorId))
				{
					// Each pattern replaces one whole line, together with the newlines around it,
					// by a fresh "Label: value" line taken from the token settings.
					File.WriteAllText(metaFile, Regex.Replace(File.ReadAllText(metaFile), "\n.*Package-Author:.*\n", "\nPackage-Author: " + PlayerSettings.BlackBerry.tokenAuthor + "\n"));
					File.WriteAllText(metaFile, Regex.Replace(File.ReadAllText(metaFile), "\n.*Package-Author-Id:.*\n", "\nPackage-Author-Id: " + PlayerSettings.BlackBerry.tokenAuthorId + "\n"));
					fz.CreateZip(path, debugPath, true, String.Empty);
				}
				// Installs from the selected file's folder, whether or not the file was rewritten.
				installBarPackage(Path.GetFileName(path), Path.GetDirectoryName(path));
			}
		}

		/// <summary>
		/// Builds each tool path as the build tools directory, then blackberry-tools/bin, then the
		/// tool name, with .bat added on the Windows editor.
		/// </summary>
		private static void PrepareToolPaths()
		{
			string tools_path = Path.Combine(Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.BB10), "blackberry-tools"), "bin");
			packager_exe = "blackberry-nativepackager";
			deploy_exe = "blackberry-deploy";
			signer_exe = "blackberry-signer";
			keytool_exe = "blackberry-keytool";
			tokenrequest_exe = "blackberry-debugtokenrequest";

			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				packager_exe = packager_exe + ".bat";
				deploy_exe = deploy_exe + ".bat";
				signer_exe = signer_exe + ".bat";
				keytool_exe = keytool_exe + ".bat";
				tokenrequest_exe = tokenrequest_exe + ".bat";
			}
			packager_exe = Path.Combine(tools_path, packager_exe);
			deploy_exe = Path.Combine(tools_path, deploy_exe);
			signer_exe = Path.Combine(tools_path, signer_exe);
			keytool_exe = Path.Combine(tools_path, keytool_exe);
			tokenrequest_exe = Path.Combine(tools_path, tokenrequest_exe);
		}

		/// <summary>
		/// Runs "java -version" and looks for "Runtime Environment" in its output. Java prints its
		/// version to standard error, so both streams are read. Any exception, such as java not
		/// being found, counts as missing Java, and the logged error differs between the Windows
		/// editor and other platforms.
		/// </summary>
		private static bool CheckJava()
		{
			try
			{			
				ProcessStartInfo processStart = new ProcessStartInfo();
				processStart.FileName = "java";
				processStart.Arguments = "-version";
				processStart.CreateNoWindow = true;
				
				Program program = new Program(processStart);
				// Starts the process, then polls in 100 ms steps until it exits; the editor waits
				// for the whole run.
				program.Start();
				while (!program.WaitForExit(100)) ;
				
				string result = StringConcat(program.GetStandardOutput());
				result += StringConcat(program.GetErrorOutput());
				program.Dispose();
				
				if (result.Contains("Runtime Environment"))
				{
					return true;
				}
			}
			catch (Exception )
			{

			}
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNeeds32bitJavaError").text);
			}
			else
			{
				Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNeedsJavaError").text);
			}
			
			return false;
		}

		/// <summary>
		/// Runs the command with no progress bar.
		/// </summary>
		private static string ExecuteSystemProcess(string command, string args, string workingdir)
		{
			return ExecuteSystemProcess(command, args, workingdir, false, String.Empty, String.Empty);
		}

		private static string ExecuteSystemProcess(string command, string args, string workingdir, bool displayProgress, string progressTitle, string progressInfo)
		{
			// Java is checked before every tool call. If it is missing, the error is logged and null
			// is returned, which isValidResponse rejects.
			if(CheckJava())
			{
				if(displayProgress)
				{
					// The bar is set to a quarter and never advances; it is cleared once the
					// process has exited.
					EditorUtility.DisplayProgressBar(progressTitle, progressInfo, 0.25f);
				}
				ProcessStartInfo processStart = new ProcessStartInfo();
				processStart.FileName = command;
				processStart.Arguments = args;
				processStart.WorkingDirectory = workingdir;
				processStart.CreateNoWindow = true;
				
				Program program = new Program(processStart);
				program.Start();
				while (!program.WaitForExit(100)) ;
				
				// Standard output comes first and error output second, each line followed by a
				// newline, so isValidResponse sees the text from both streams.
				string result = StringConcat(program.GetStandardOutput());
				result += StringConcat(program.GetErrorOutput());
				program.Dispose();

				if(displayProgress)
				{
					EditorUtility.ClearProgressBar();
				}

				return result;
			}
			return null;
		}

		/// <summary>
		/// Appends a newline after every line, including the last; an empty sequence gives an empty
		/// string.
		/// </summary>
		private static string StringConcat(IEnumerable<string> strings)
		{
			StringBuilder sb = new StringBuilder(String.Empty);
			foreach (string line in strings)
			{
				sb.Append(line + Environment.NewLine);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Picks the per-user folder that holds the signing keys: under the home drive and path on
		/// Windows, with a different subpath on XP, and under HOME/Library on other platforms.
		/// </summary>
		public static string getRegistrationPath()
		{
			string registrationPath;
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				if (BB10Utilities.IsWindowsXP())
				{
					registrationPath = Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), "Local Settings/Application Data/Research In Motion/");
				}
				else
				{
					registrationPath = Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), "AppData/Local/Research In Motion/");
				}
			}
			else
			{
				registrationPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Research In Motion/");
			}
			return registrationPath;
		}

		public static bool IsWindowsXP()
		{
			// Windows XP reports NT version 5.1, so 5.0 and 5.2 do not match.
			return (Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor == 1);
		}
	}
}



namespace UnityEditor.BB10
{
	/// <summary>
	/// Platform module that gives the editor this target's build postprocessor and settings editor,
	/// and no preferences window extension.
	/// </summary>
	internal class TargetExtension : UnityEditor.Modules.IPlatformSupportModule
	{
		static BB10SettingsEditorExtension settingsEditor;

		public string TargetName { get { return "BlackBerry"; } }
		public string JamTarget { get { return "BB10EditorExtensions"; } } 

		public UnityEditor.Modules.IBuildPostprocessor CreateBuildPostprocessor() { return new BB10BuildPostprocessor(); }
		public UnityEditor.Modules.ISettingEditorExtension CreateSettingsEditorExtension() 
		{
			// Creates the settings editor on the first request and returns the same instance, held
			// in a static field, after that.
			return settingsEditor = settingsEditor ?? new BB10SettingsEditorExtension();
		}
		public UnityEditor.Modules.IPreferenceWindowExtension CreatePreferenceWindowExtension() { return null; }
	}

	/// <summary>
	/// Packaging is passed on to PostProcessBB10Player, and launching runs the built package on the
	/// device from its folder. Builds use the .bar extension, cannot install into the build folder
	/// and report no plugin files to copy.
	/// </summary>
	internal class BB10BuildPostprocessor : UnityEditor.Modules.IBuildPostprocessor
	{
		public void LaunchPlayer(UnityEditor.Modules.BuildLaunchPlayerArgs args) { BB10Utilities.launchBarPackage(FileUtil.UnityGetFileName(args.installPath), Path.GetDirectoryName(args.installPath)); }
		public void PostProcess(UnityEditor.Modules.BuildPostProcessArgs args) { PostProcessBB10Player.PostProcess(args.target, args.stagingAreaData, args.stagingArea, args.stagingAreaDataManaged, args.playerPackage, args.installPath, args.companyName, args.productName, args.options); }
		public bool SupportsInstallInBuildFolder() { return false; }
		public string GetExtension() { return "bar";  }
		public string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure) { shouldRetainStructure = false; return new string[] { }; }
	}
}



namespace UnityEditor.BB10
{
	/// <summary>
	/// Edits a list of device PINs and creates a debug token for them at a chosen path through
	/// BB10Utilities.CreateDebugToken.
	/// </summary>
	public class BB10DebugTokenWindow : BB10EditorWindow
	{
		static GUIStyle tableTitle = "OL title";
		static GUIStyle tableBox = "OL Box";
		static GUIStyle selectedStyle = "ServerUpdateChangesetOn";
		private GUIContent message;
		private GUIStyle messageStyle;
		private string tokenPath = String.Empty;
		/// <summary>
		/// PINs as hex strings without "0x": either read from an existing token or typed as exactly
		/// eight hex digits.
		/// </summary>
		private ArrayList pinList;
		private string addedPIN = String.Empty;
		/// <summary>
		/// Cleared when Show gets a path with no file, which shows the path field so the user can
		/// choose where the token is written.
		/// </summary>
		private bool editMode = true;
		/// <summary>
		/// One selection flag per pinList entry, kept at the list's length by OnGUI on each pass.
		/// </summary>
		private bool[] selectedLVItems = { };
		private ListViewState lv = new ListViewState();
		private int initialSelectedLVItem = -1;
		/// <summary>
		/// Reuses an open window if there is one and reloads its PINs from the token at path. Only
		/// a new window gets a title, size and position, and its size is fixed by making the
		/// minimum and maximum equal.
		/// </summary>
		public static void Show(string path)
		{
			BB10DebugTokenWindow[] windows = (BB10DebugTokenWindow[])Resources.FindObjectsOfTypeAll(typeof(BB10DebugTokenWindow));
			BB10DebugTokenWindow window = (windows.Length > 0) ? windows[0] : ScriptableObject.CreateInstance<BB10DebugTokenWindow>();
			window.tokenPath = path;
			window.message = GUIContent.none;
			window.messageStyle = new GUIStyle(GUI.skin.label);
			window.messageStyle.fontStyle = FontStyle.Italic;
			window.pinList = new ArrayList();
			if (File.Exists(window.tokenPath))
			{
				foreach (string str in BB10Utilities.GetDebugTokenDetails(window.tokenPath).devicePINs ?? new string[0])
				{
					window.pinList.Add(str);
				}
			}
			else
			{
				window.editMode = false;
			}
			if (windows.Length > 0)
			{
				window.Focus();
			}
			else
			{
				window.title = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenWindowTitle").text;
				window.position = new Rect(100, 100, windowWidth, 300);
				window.minSize = new Vector2(window.position.width, window.position.height);
				window.maxSize = window.minSize;
				window.ShowUtility();
			}
		}

		/// <summary>
		/// Draws the PIN list with its selection, the add field and the remove button, then the
		/// cancel and generate buttons. The generate button is enabled only when there is at least
		/// one PIN and a token path.
		/// </summary>
		public void OnGUI()
		{
			bool closeWindow = false;
			GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenWindowMessage"));

			EditorGUILayout.Space();

			if (!editMode)
			{
				tokenPath = ShowBrowseablePropertyInLine(tokenPath, "PlayerSettings.BlackBerryPath", "bar", String.Empty, true, 40);
			}

			GUILayout.Space(10);

			// pins
			Rect r = GUILayoutUtility.GetRect(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePins"), tableTitle);
			lv.totalRows = pinList.Count;

			// Array.Resize keeps the existing flags, and new slots start as false.
			if (selectedLVItems.Length != pinList.Count)
			{
				Array.Resize(ref selectedLVItems, pinList.Count);
			}

			int origSelectedItem = lv.row;
			var shift = Event.current.shift;
			var actionKey = EditorGUI.actionKey;
			var evt = Event.current;
			
			GUILayout.BeginHorizontal();
			foreach (ListViewElement el in ListViewGUILayout.ListView(lv, ListViewOptions.wantsReordering | ListViewOptions.wantsExternalFiles, tableBox))
			{
				bool isThisRowSelected = selectedLVItems[el.row];

				if (isThisRowSelected && evt.type == EventType.Repaint)
				{
					selectedStyle.Draw(el.position, false, false, false, false);
				}
				GUILayout.Label(EditorGUIUtility.TextContent("0x" + pinList[el.row].ToString()));

				// we use mouseup because it makes drag and drop not conflict
				if (ListViewGUILayout.HasMouseUp(el.position) && !shift && !actionKey)
				{
					if (!shift && !actionKey)
					{
						ListViewGUILayout.MultiSelection(origSelectedItem, el.row, ref initialSelectedLVItem, ref selectedLVItems);
					}
				}
				else if (ListViewGUILayout.HasMouseDown(el.position))
				{
					if (!selectedLVItems[el.row] || shift || actionKey)
					{
						ListViewGUILayout.MultiSelection(origSelectedItem, el.row, ref initialSelectedLVItem, ref selectedLVItems);
					}

					lv.row = el.row;
				}
			}
			GUILayout.BeginVertical();
			addedPIN = GUILayout.TextField(addedPIN);
			// Add stays disabled unless the text is exactly eight hex digits. "A1B2C3D4" passes,
			// while "0xA1B2C3D4" fails both the hex test and the length test.
			GUI.enabled = false;
			if (!String.IsNullOrEmpty(addedPIN))
			{
				if (!isHex(addedPIN) || addedPIN.Length != 8)
				{
					message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePinsError");
				}
				else
				{
					GUI.enabled = true;
				}
			}
			if (GUILayout.Button(EditorGUIUtility.TextContent("Add"), kButtonWidth))
			{
				pinList.Add(addedPIN);
				addedPIN = String.Empty;
			}
			// Remove is enabled only when at least one row is selected.
			bool anyselected = false;
			foreach(bool isSelected in selectedLVItems)
			{
				if(isSelected)
				{
					anyselected = true;
					break;
				}
			}
			GUI.enabled = anyselected;
			if (GUILayout.Button(EditorGUIUtility.TextContent("Remove"), kButtonWidth))
			{
				// Walks backwards so that removing an entry does not shift the indices of entries
				// still to be checked. After the loop every flag is false, so shortening the array
				// on the next pass cannot move a selection onto another row.
				for (int i = selectedLVItems.Length - 1; i >= 0; i--)
				{
					if (selectedLVItems[i])
					{
						pinList.RemoveAt(i);
						selectedLVItems[i] = false;
					}
				}
			}
			GUI.enabled = true;

			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUI.Label(r, EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePins"), tableTitle);

			GUILayout.Label(message, messageStyle);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(EditorGUIUtility.TextContent("Cancel"), kButtonWidth))
			{
				closeWindow = true;
			}
			// Each message check overwrites any earlier message on the same pass, so only the last
			// problem found is shown.
			GUI.enabled = false;
			if (pinList.Count < 1)
			{
				message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNeedMoreDevicesError");
			}
			else if (String.IsNullOrEmpty(tokenPath))
			{
				message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugTokenPathError");
			}
			else
			{
				GUI.enabled = true;
				message = GUIContent.none;
			}
			if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryGenerateToken"), kButtonWidth))
			{
				// The ArrayList is turned into a string array. On failure the window stays open
				// and points the user to the console log.
				if (BB10Utilities.CreateDebugToken(tokenPath, (string[])pinList.ToArray(typeof(string))))
				{
					closeWindow = true;
				}
				else
				{
					message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCheckConsoleError");
				}
			}
			if (closeWindow)
			{
				Close();
			}	
		}

		private static bool isHex(string test)
		{
			// \A and \Z anchor the match to the whole string, so only hex digits pass. The empty
			// string fails because + needs at least one digit.
			return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
		}
	}

	/// <summary>
	/// Asks for confirmation before deleting the signing key files; pressing the unregister button
	/// deletes them at once and closes the window.
	/// </summary>
	internal class BB10UnregisterWarningWindow : BB10EditorWindow
	{
		public static void ShowWindow()
		{
			// Focuses an open instance if there is one; otherwise it creates, sizes and shows a
			// fixed-size utility window.
			BB10UnregisterWarningWindow[] windows = (BB10UnregisterWarningWindow[])Resources.FindObjectsOfTypeAll(typeof(BB10UnregisterWarningWindow));
			BB10UnregisterWarningWindow window = (windows.Length > 0) ? windows[0] : ScriptableObject.CreateInstance<BB10UnregisterWarningWindow>();

			if (windows.Length > 0)
			{
				window.Focus();
			}
			else
			{
				window.title = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegisterWindowTitle").text;
				window.position = new Rect(100, 100, windowWidth, 130);
				window.minSize = new Vector2(window.position.width, window.position.height);
				window.maxSize = window.minSize;
				window.ShowUtility();
			}
		}

		public void OnGUI()
		{
			bool closeWindow = false;
			GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegisterWarning"));
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(EditorGUIUtility.TextContent("Cancel"), kButtonWidth))
			{
				closeWindow = true;
			}
			if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegister"), kButtonWidth))
			{
				BB10Utilities.UnRegisterSystem();
				closeWindow = true;
			}
			GUI.enabled = true;
			if (closeWindow)
			{
				Close();
			}
		}
	}
}
