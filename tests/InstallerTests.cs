/*
 * Tests for the per-user installer: path comparison, then one install followed by two uninstalls,
 * the first answering No to keep the data folder and the second Yes to delete it.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class InstallerTests : ProgramTest {
    [Fact]
    public void SamePathComparesFullPathsWithoutCase() {
        // Both paths are resolved before comparing, so the ".." segment cancels out and case is
        // ignored.
        Assert.True(Installer.SamePath("/opt/a/../NumPad.EXE", "/opt/numpad.exe"));
        Assert.False(Installer.SamePath("/opt/a/NumPad.exe", "/opt/NumPad.exe"));
    }

    [Fact]
    public void InstallsThenUninstallsKeepingOrDeletingTheSettings() {
        Installer.Install();
        Assert.True(File.Exists(App.InstalledExe));
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(App.UninstallKey)) {
            // The uninstall command quotes the exe path and adds the --uninstall switch.
            Assert.Equal("\"" + App.InstalledExe + "\" --uninstall", k.GetValue("UninstallString"));
            Assert.Equal(App.Version, k.GetValue("DisplayVersion"));
        }
        new Settings().Save();
        App.SetAutoStart(true);

        // With No, the program folder, uninstall key and autostart entry go, but DataDir stays.
        Answer(DialogResult.No);
        Installer.Uninstall();
        Assert.False(Directory.Exists(App.InstallDir));
        Assert.Null(Registry.CurrentUser.OpenSubKey(App.UninstallKey));
        Assert.False(App.IsAutoStart());
        Assert.True(Directory.Exists(App.DataDir));

        Answer(DialogResult.Yes);
        Installer.Uninstall();
        Assert.False(Directory.Exists(App.DataDir));
    }
}
