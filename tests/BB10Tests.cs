using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using UnityEditor;
using UnityEditor.BB10;
using UnityEditor.Modules;
using Xunit;

public class BB10Tests
{
    /// <summary>
    /// All files the tests make live under this one folder, so the static constructor can wipe them
    /// in one call.
    /// </summary>
    static readonly string root = Path.Combine(Path.GetTempPath(), "BB10Tests");
    static readonly string device = Path.Combine(root, "devices/127.0.0.1");
    /// <summary>
    /// Shared debug token that most tests create and inspect; some tests overwrite it with junk to
    /// check how a corrupt token is handled.
    /// </summary>
    static readonly string token = Path.Combine(root, "token.bar");

    /// <summary>
    /// Runs once before the first test; deleting the old tree first keeps leftovers of a previous
    /// run, such as made.bar or an installed app, out of the assertions.
    /// </summary>
    static BB10Tests()
    {
        if (Directory.Exists(root))
            Directory.Delete(root, true);
        Directory.CreateDirectory(device);
        // The device accepts only this password, which the instance constructor sets as
        // devicePassword.
        File.WriteAllText(Path.Combine(device, "password"), "devpass");
        File.WriteAllText(Path.Combine(root, "RDK.csj"), "SignerID=RDK\n");
        // The PBDT key carries the author Jane Dev, whom Register types and the token tests expect
        // back as tokenAuthor.
        File.WriteAllText(Path.Combine(root, "PBDT.csj"), "SignerID=PBDT\nAuthor=Jane Dev\n");
        Environment.SetEnvironmentVariable("HOME", root);
        Environment.SetEnvironmentVariable("BB10_DEVICES", Path.Combine(root, "devices"));
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so this reset undoes whatever settings the
    /// previous test left behind.
    /// </summary>
    public BB10Tests()
    {
        PlayerSettings.BlackBerry.cskPassword = "cskpass";
        PlayerSettings.BlackBerry.deviceAddress = "127.0.0.1";
        PlayerSettings.BlackBerry.devicePassword = "devpass";
        PlayerSettings.BlackBerry.authorIdOverride = false;
        // Each test starts unregistered and must call Register itself when it needs keys.
        BB10Utilities.UnRegisterSystem();
        // Closing every editor window drops a token window left open by an earlier test, so clicks
        // reach the settings page opened next.
        foreach (EditorWindow window in UnityEngine.Resources.FindObjectsOfTypeAll(typeof(EditorWindow)))
            window.Close();
        StandInEditor.Run("settings BlackBerry");
    }

    /// <summary>
    /// Fills the key files, PIN 1234 and author, clicks Register and returns the printed output so
    /// callers can look for errors.
    /// </summary>
    static string Register()
    {
        return StandInEditor.Run("type PlayerSettings.BlackBerryRDKFile = " + Path.Combine(root, "RDK.csj"),
            "type PlayerSettings.BlackBerryPBDTFile = " + Path.Combine(root, "PBDT.csj"),
            "type PlayerSettings.BlackBerryCSJPin = 1234", "type PlayerSettings.BlackBerryAuthor = Jane Dev",
            "click PlayerSettings.BlackBerryRegister");
    }

    /// <summary>
    /// Asserting the result stops the test early if token creation for PIN 1234ABCD fails.
    /// </summary>
    static void RegisterWithToken()
    {
        Register();
        Assert.True(BB10Utilities.CreateDebugToken(token, new[] { "1234ABCD" }));
    }

    /// <summary>
    /// Unzips into the shared unpacked folder and returns the manifest text.
    /// </summary>
    static string Manifest(string bar)
    {
        string folder = Path.Combine(root, "unpacked");
        new FastZip().ExtractZip(bar, folder, null);
        return File.ReadAllText(Path.Combine(folder, "META-INF/MANIFEST.MF"));
    }

    /// <summary>
    /// Zips a folder holding only META-INF/MANIFEST.MF into made.bar, so manifest-only packages can
    /// be fed to the token parser or the uploader.
    /// </summary>
    static string Bar(string manifest)
    {
        string folder = Path.Combine(root, "bar"), bar = Path.Combine(root, "made.bar");
        Directory.CreateDirectory(Path.Combine(folder, "META-INF"));
        File.WriteAllText(Path.Combine(folder, "META-INF/MANIFEST.MF"), manifest);
        new FastZip().CreateZip(bar, folder, true, null);
        return bar;
    }

    [Fact]
    public void RegistrationGivesPostprocessorAndOneSharedSettingsExtension()
    {
        IPlatformSupportModule module = Host.modules.Single(m => m.TargetName == "BlackBerry");
        Assert.IsType<BB10BuildPostprocessor>(module.CreateBuildPostprocessor());
        Assert.IsType<BB10SettingsEditorExtension>(module.CreateSettingsEditorExtension());
        // Two calls returning the same object show that the settings extension is created once and
        // shared.
        Assert.Same(module.CreateSettingsEditorExtension(), module.CreateSettingsEditorExtension());
    }

    [Fact]
    public void SigningRegistrationNeedsCskPasswordAndUnregistersThroughWarning()
    {
        PlayerSettings.BlackBerry.cskPassword = String.Empty;
        Assert.Contains("error: the store password is missing", Register());
        Assert.False(BB10Utilities.isSystemRegistered());

        PlayerSettings.BlackBerry.cskPassword = "cskpass";
        string path = Environment.GetEnvironmentVariable("PATH");
        // A PATH holding only the test folder hides the tools, so registration must not report
        // success; PATH is restored before the next Register.
        Environment.SetEnvironmentVariable("PATH", root);
        string withoutJava = Register();
        Environment.SetEnvironmentVariable("PATH", path);
        Assert.DoesNotContain("RegistrationSuccess", withoutJava);
        Register();
        Assert.True(BB10Utilities.isSystemRegistered());
        // Only after two Unregister clicks must the system read as unregistered.
        StandInEditor.Run("click PlayerSettings.BlackBerryUnRegister", "click PlayerSettings.BlackBerryUnRegister");
        Assert.False(BB10Utilities.isSystemRegistered());
    }

    [Fact]
    public void BackupAndRestoreTheRegistration()
    {
        Register();
        string backup = Path.Combine(root, "backup.zip");
        // The panel action gives the path the following click uses, here the zip written and then
        // read back.
        StandInEditor.Run("panel " + backup, "click PlayerSettings.BlackBerryBackup");
        BB10Utilities.UnRegisterSystem();
        StandInEditor.Run("panel " + backup, "click PlayerSettings.BlackBerryRestore");
        Assert.True(BB10Utilities.isSystemRegistered());
    }

    [Fact]
    public void TokenWindowChecksPinsRemovesSelectedAndCreatesToken()
    {
        Register();
        // An empty token path opens the token window with no PINs, and an empty entry leaves Add
        // disabled.
        StandInEditor.Run("type PlayerSettings.BlackBerryDebugToken =", "click PlayerSettings.BlackBerryCreateToken");
        Assert.Contains("No enabled control Add", StandInEditor.Run("click Add"));
        // A seven-character entry shows the PIN error and Add stays disabled.
        Assert.Contains("PlayerSettings.BlackBerryDevicePinsError", StandInEditor.Run("type = 1234567", "show"));
        Assert.Contains("No enabled control Add", StandInEditor.Run("click Add"));
        // Adds 1234abcd, 00000010 and 0000000F, then removes index 1, the second; the token must
        // list 1234ABCD and F, uppercased and without leading zeros.
        StandInEditor.Run("type = 1234abcd", "click Add", "type = 00000010", "click Add", "type = 0000000F", "click Add",
            "select 1", "click Remove", "panel " + token, "click Browse");
        Assert.DoesNotContain("No enabled control", StandInEditor.Run("click PlayerSettings.BlackBerryGenerateToken"));
        Assert.Equal(new[] { "1234ABCD", "F" }, BB10Utilities.GetDebugTokenDetails(token).devicePINs);
        Assert.Equal(token, PlayerSettings.BlackBerry.tokenPath);
        Assert.Equal("Jane Dev", PlayerSettings.BlackBerry.tokenAuthor);
        Assert.Equal(PlayerSettings.BlackBerry.tokenAuthorId, PlayerSettings.BlackBerry.authorId);
        // The token expires 30 days after today in UTC, stored as a date only.
        Assert.Equal(DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd"), PlayerSettings.BlackBerry.tokenExpires);
        // Reopening the window on a file that is no longer a bar must still show the Add control.
        File.WriteAllText(token, "not a bar");
        Assert.Contains("<Add>", StandInEditor.Run("click PlayerSettings.BlackBerryCreateToken", "show"));
    }

    [Fact]
    public void TokenPathRenewAndUploadToDevice()
    {
        RegisterWithToken();
        // Clearing the path clears the token author; setting it again reads Jane Dev from the
        // file.
        StandInEditor.Run("type PlayerSettings.BlackBerryDebugToken =");
        Assert.Equal(String.Empty, PlayerSettings.BlackBerry.tokenAuthor);
        StandInEditor.Run("type PlayerSettings.BlackBerryDebugToken = " + token);
        Assert.Equal("Jane Dev", PlayerSettings.BlackBerry.tokenAuthor);
        // Backdating the file lets the year check show that Renew rewrote it.
        File.SetLastWriteTimeUtc(token, new DateTime(2000, 1, 1));
        StandInEditor.Run("click PlayerSettings.BlackBerryRenewToken");
        Assert.NotEqual(2000, File.GetLastWriteTimeUtc(token).Year);
        // The renewed token keeps PIN 1234ABCD, stored in decimal in the manifest.
        Assert.Contains("Debug-Token-Device-Id: 305441741", Manifest(token));

        // Upload needs a device address and the right password; each failure prints its own error.
        PlayerSettings.BlackBerry.deviceAddress = String.Empty;
        Assert.Contains("Error: PlayerSettings.BlackBerryTokenUploadInvalidArgsError", StandInEditor.Run("click PlayerSettings.BlackBerryUploadToken"));
        PlayerSettings.BlackBerry.deviceAddress = "127.0.0.1";
        PlayerSettings.BlackBerry.devicePassword = "wrong";
        Assert.Contains("error: wrong device password", StandInEditor.Run("click PlayerSettings.BlackBerryUploadToken"));
        PlayerSettings.BlackBerry.devicePassword = "devpass";
        StandInEditor.Run("click PlayerSettings.BlackBerryUploadToken");
        // A good upload leaves a byte-for-byte copy of the token on the device.
        Assert.Equal(File.ReadAllBytes(token), File.ReadAllBytes(Path.Combine(device, "debugtoken.bar")));
        File.WriteAllText(token, "not a bar");
        Assert.DoesNotContain("Exception", StandInEditor.Run("click PlayerSettings.BlackBerryRenewToken"));
    }

    [Fact]
    public void BuildPackagesDevelopmentBarAndSignsReleaseBar()
    {
        RegisterWithToken();
        string bar = Path.Combine(root, "out/Game.bar");
        // The last word lists build options; Development gives an unsigned bar in development mode
        // carrying the author id.
        StandInEditor.Run("build BlackBerry " + bar + " Acme Game Development");
        Assert.Contains("Package-Author-Id: " + PlayerSettings.BlackBerry.authorId, Manifest(bar));
        Assert.Contains("Application-Development-Mode: true", Manifest(bar));
        Assert.False(new ZipFile(bar).GetEntry("META-INF/AUTHOR.SF") != null);
        // Without options the build is a release bar holding the player, the data and the
        // AUTHOR.SF signature.
        StandInEditor.Run("build BlackBerry " + bar + " Acme Game");
        Assert.NotNull(new ZipFile(bar).GetEntry("Release/BlackBerryPlayer"));
        Assert.NotNull(new ZipFile(bar).GetEntry("Data/mainData"));
        Assert.NotNull(new ZipFile(bar).GetEntry("META-INF/AUTHOR.SF"));

        // Without the store password the release build prints an error, and the bar holds no
        // RDK.SF signature.
        PlayerSettings.BlackBerry.cskPassword = String.Empty;
        Assert.Contains("Error: PlayerSettings.BlackBerryCSKPasswordError", StandInEditor.Run("build BlackBerry " + bar + " Acme Game"));
        Assert.Null(new ZipFile(bar).GetEntry("META-INF/RDK.SF"));
    }

    [Fact]
    public void BuildAndRunInstallsAndLaunchesThenLogDownloads()
    {
        RegisterWithToken();
        // The token goes to the device first; AutoRunPlayer installs and launches Run.bar, so the
        // downloaded log ends with the launch line.
        StandInEditor.Run("click PlayerSettings.BlackBerryUploadToken", "build BlackBerry " + Path.Combine(root, "out/Run.bar") + " Acme Run Development,AutoRunPlayer");
        string log = Path.Combine(root, "log.txt");
        StandInEditor.Run("panel " + log, "click PlayerSettings.BlackBerryDownloadLog");
        Assert.EndsWith(" Run.bar launched\n", File.ReadAllText(log));
    }

    [Fact]
    public void UploadedBarTakesTheTokenAuthor()
    {
        RegisterWithToken();
        StandInEditor.Run("click PlayerSettings.BlackBerryUploadToken");
        // Uploading must rewrite the author and author id to those of the token, keeping every
        // other line in order.
        string bar = Bar("Archive-Manifest-Version: 1.5\nPackage-Author: Other\nPackage-Author-Id: other0\nPackage-Type: application\n");
        StandInEditor.Run("panel " + bar, "click PlayerSettings.BlackBerryUploadBar");
        Assert.Equal("Archive-Manifest-Version: 1.5\nPackage-Author: Jane Dev\nPackage-Author-Id: " + PlayerSettings.BlackBerry.tokenAuthorId + "\nPackage-Type: application\n", Manifest(bar));
        // The install folder is named after the bar file without its extension; a space in the
        // name survives.
        Assert.True(File.Exists(Path.Combine(device, "apps/made/app.bar")));
        string spaced = Path.Combine(root, "made bar.bar");
        File.Copy(bar, spaced);
        StandInEditor.Run("panel " + spaced, "click PlayerSettings.BlackBerryUploadBar");
        Assert.True(File.Exists(Path.Combine(device, "apps/made bar/app.bar")));
    }

    [Fact]
    public void TokenManifestParsing()
    {
        // The expiry keeps only its date part, and device ids are decimal: 305419896 and 15 come
        // back as PINs 12345678 and F.
        string labels = "Package-Author: A\nPackage-Type: debug-token\nPackage-Author-Id: id1\nDebug-Token-Expiry-Date: 2027-01-31T12:00:00Z\n";
        BB10Utilities.BarDetails details = BB10Utilities.GetDebugTokenDetails(Bar(labels + "Debug-Token-Device-Id: 305419896,15\n"));
        Assert.True(details.isValid);
        Assert.Equal("2027-01-31", details.packageExpiration);
        Assert.Equal(new[] { "12345678", "F" }, details.devicePINs);
        // Without a Debug-Token-Device-Id line the token is invalid.
        Assert.False(BB10Utilities.GetDebugTokenDetails(Bar(labels)).isValid);
    }

    [Fact]
    public void AuthorIdOverrideSurvivesTokenChanges()
    {
        RegisterWithToken();
        // With override on, neither clearing nor loading a token changes the author id; with it
        // off, an empty path clears it.
        PlayerSettings.BlackBerry.authorIdOverride = true;
        PlayerSettings.BlackBerry.authorId = "mine";
        BB10Utilities.ProcessDebugToken(String.Empty);
        BB10Utilities.ProcessDebugToken(token);
        Assert.Equal("mine", PlayerSettings.BlackBerry.authorId);
        PlayerSettings.BlackBerry.authorIdOverride = false;
        BB10Utilities.ProcessDebugToken(String.Empty);
        Assert.Equal(String.Empty, PlayerSettings.BlackBerry.authorId);
    }

    [Fact]
    public void TokenNeedsCskPassword()
    {
        PlayerSettings.BlackBerry.cskPassword = String.Empty;
        Assert.False(BB10Utilities.CreateDebugToken(token, new[] { "1234ABCD" }));
    }

    [Fact]
    public void ResponsesAndRetries()
    {
        string count = Path.Combine(root, "count");
        // Each attempt appends a line to count in the root folder, so its length counts attempts;
        // the echoed text is the response.
        Func<string, int, bool> run = (output, retries) => BB10Utilities.ExecuteCommandWithRetries("/bin/sh", "-c \"echo x >> count; echo " + output + "\"", root, retries);
        File.Delete(count);
        // A failure is tried the full three times.
        Assert.False(run("failure", 3));
        Assert.Equal(3, File.ReadAllLines(count).Length);
        // Output with result::success counts as success despite containing error, empty output
        // succeeds, and Error fails.
        Assert.True(run("result::success error", 3));
        Assert.True(run("", 3));
        Assert.False(run("Error", 3));
        // The three later runs add five attempts together.
        Assert.Equal(8, File.ReadAllLines(count).Length);
        // Zero retries gives false even for empty output.
        Assert.False(run("", 0));
    }
}
