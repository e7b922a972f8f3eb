using System;
using System.IO;

namespace UnityEditor.BB10
{
	internal class PostProcessBB10Player
	{
		/// <summary>
		/// Lays out in the staging area what createBarPackage packs, next to the player data that is
		/// already in its Data folder, then packages the bar to installPath: with -devMode for a
		/// Development build, else signed. With AutoRunPlayer the bar is installed on the device, so that
		/// LaunchPlayer, which the editor calls next, can launch it.
		/// </summary>
		internal static void PostProcess(BuildTarget target, string stagingAreaData, string stagingArea, string stagingAreaDataManaged, string playerPackage, string installPath, string companyName, string productName, BuildOptions options)
		{
			File.WriteAllText(Path.Combine(stagingArea, "bar-descriptor.xml"), String.Format(
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<qnx>\n\t<id>com.{0}.{1}</id>\n\t<name>{1}</name>\n\t<versionNumber>1.0.0</versionNumber>\n\t<author>{2}</author>\n\t<authorId>{3}</authorId>\n</qnx>\n",
				companyName, productName, PlayerSettings.BlackBerry.tokenAuthor, PlayerSettings.BlackBerry.authorId));
			FileUtil.CopyFileOrDirectory(Path.Combine(playerPackage, "Release"), Path.Combine(stagingArea, "Release"));
			FileUtil.CopyFileOrDirectory(Path.Combine(playerPackage, "lib"), Path.Combine(stagingArea, "lib"));

			// Icons and splash screens are packed only when the staging area holds them.
			Func<string, bool> has = name => File.Exists(Path.Combine(stagingArea, name));
			bool devMode = (options & BuildOptions.Development) != 0;
			string installName = Path.GetFileName(installPath);
			string installDirectory = Path.GetDirectoryName(installPath);
			if (BB10Utilities.createBarPackage(installPath, has("app_icon.png"), devMode, has("app_splash_square.png"), has("app_splash_landscape.png"), has("app_splash_portrait.png"), stagingArea)
				&& (devMode || BB10Utilities.signBarPackage(installName, installDirectory))
				&& (options & BuildOptions.AutoRunPlayer) != 0)
			{
				BB10Utilities.installBarPackage(installName, installDirectory);
			}
		}
	}
}
