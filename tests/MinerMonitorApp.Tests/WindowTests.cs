/*
 * Tests the program's windows from outside and in process. WindowTests shares the running program:
 * it finds the main window by title, and it loads MainForm in a separate AppDomain with a copied
 * config to read its title, Open menu state and Monitor button text. It also clicks menu points
 * that start the updater or the IP report tool, then kills only the child process, so the shared
 * program keeps running. OtherStartTests starts its own programs with configs edited through
 * Setting. Its install tests serve a small zip from a one-shot local listener and check what the
 * install step leaves on disk.
 */
using MinerMonitorApp;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static ProgramFixture;

/// <summary>
/// The windows: MainForm and its settings, the check-update menu, and ElectronInstall.
/// </summary>
[Collection("program")]
public class WindowTests
{
    private readonly ProgramFixture program;

    public WindowTests(ProgramFixture program)
    {
        this.program = program;
    }

    /// <summary>
    /// MainForm's title, Open menu state and Monitor button text as its Load leaves them with
    /// the given settings, in an AppDomain of its own that reads them.
    /// </summary>
    private static string Loaded(string customerUse, string appView)
    {
        // A fresh config copy per call keeps the edited settings out of the test domain's own
        // config file.
        string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
        File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, config);
        OtherStartTests.Setting(config, "customerUse", customerUse);
        OtherStartTests.Setting(config, "appView", appView);
        // The new domain reads its settings from the copied file, so MainForm sees the given
        // customerUse and appView.
        AppDomain domain = AppDomain.CreateDomain("MainForm", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        domain.DoCallBack(LoadMainForm);
        string loaded = (string)domain.GetData("loaded");
        // The string from GetData crosses back by value before the domain and its form are
        // unloaded.
        AppDomain.Unload(domain);
        return loaded;
    }

    private static void LoadMainForm()
    {
        var form = new MainForm();
        // OnLoad is protected, so reflection raises the Load handlers without showing the window.
        typeof(Form).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
        Func<string, object> field = name => typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        AppDomain.CurrentDomain.SetData("loaded", form.Text + "|" + ((ToolStripMenuItem)field("OpenToolStripMenuItem")).Enabled + "|" + ((Button)field("monitorWeb")).Text);
    }

    [Fact]
    public void TheStartShowsMainFormTitledWithTheVersion()
    {
        Assert.NotNull(Window("BelbeVik-Monitor v1.0"));
    }

    [Fact]
    public void CustomerUseHidesTheOpenMenuAndMinerTestRenamesTheMonitorButton()
    {
        Assert.Equal("BelbeVik-Monitor v1.0|True| Monitor", Loaded("false", ""));
        Assert.Equal("BelbeVik-Monitor v1.0|False|Miner Testing", Loaded("true", "minerTest"));
    }

    /// <summary>
    /// Help > 检查更新 in the program's window; answers the customerUse that the updater got.
    /// </summary>
    public static string CheckUpdate(ProgramFixture program)
    {
        string config = Path.Combine(program.Dir, "MinerMonitorUpdate.exe.config");
        // Turning every quoted false into unset means a read-back of "false" can only come from
        // the program writing it.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"false\"", "\"unset\""));
        string window = Window("BelbeVik-Monitor");
        // The two clicks open the Help menu and then its check-update item, at points set by the
        // window's layout.
        Click(window, 94, 14);
        Click(window, 120, 42);
        // Polls up to 20 times at 500 ms, about 10 seconds, before the assertion.
        for (int i = 0; i < 20 && Window("MinerMonitorUpdate") == null; i++)
            Thread.Sleep(500);
        Assert.NotNull(Window("MinerMonitorUpdate"));
        // pkill -P ends only the children of the program's process, here the updater, and leaves
        // the program running.
        Run("pkill", "-P " + program.Program.Id);
        return System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
            new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = config },
            System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings["customerUse"].Value;
    }

    [Fact]
    public void CheckUpdateWritesCustomerUseAndStartsTheUpdater()
    {
        Assert.Equal("false", CheckUpdate(program));
    }

    [Fact]
    public void IpReportStartsTheToolOnlyWhenItIsThere()
    {
        // With no tool file, the click starts nothing and the program must not exit.
        Click(Window("BelbeVik-Monitor"), 105, 280);
        Assert.Null(Window("MinerMonitorUpdate"));
        Assert.False(program.Program.HasExited);

        // Any program serves as the tool: the updater stand-in, which shows a window.
        Directory.CreateDirectory(Path.Combine(program.Dir, "external"));
        // Any executable placed under the tool's name shows whether the click launches it, because
        // this one opens a findable window.
        File.Copy(Path.Combine(program.Dir, "MinerMonitorUpdate.exe"), Path.Combine(program.Dir, "external", "ipreport_v1.2.exe"));
        Click(Window("BelbeVik-Monitor"), 105, 280);
        for (int i = 0; i < 20 && Window("MinerMonitorUpdate") == null; i++)
            Thread.Sleep(500);
        Assert.NotNull(Window("MinerMonitorUpdate"));
        Run("pkill", "-P " + program.Program.Id);
    }
}

/// <summary>
/// Programs started with other settings, while the shared one is not running.
/// </summary>
public class OtherStartTests
{
    public static void Setting(string config, string key, string value)
    {
        // The key goes into the pattern unescaped, and a "$" in the value would be read as a
        // substitution. If the key is absent, the file is written back unchanged.
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "key=\"" + key + "\" value=\"[^\"]*\"", "key=\"" + key + "\" value=\"" + value + "\""));
    }

    [Fact]
    public void CheckUpdateGivesTheDevViewStudevAdmin()
    {
        // Edits appView in this program's own config before it starts, and the updater config
        // should then receive studev_admin.
        using (var program = new ProgramFixture(dir => Setting(Path.Combine(dir, "MinerMonitorApp.exe.config"), "appView", "indexDevApp"), null))
            Assert.Equal("studev_admin", WindowTests.CheckUpdate(program));
    }

    /// <summary>
    /// A server on 127.0.0.1:3099 that answers one request with a zip of the desktop runtime.
    /// </summary>
    private static HttpListener ServeRuntimeZip()
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed, which writes the
        // zip's central directory. The three entries are empty.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            archive.CreateEntry("electron.exe");
            archive.CreateEntry("resources/");
            archive.CreateEntry("resources/default_app.asar");
        }
        var server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:3099/");
        server.Start();
        // A single BeginGetContext answers only one request, and later requests get no reply.
        server.BeginGetContext(result =>
        {
            HttpListenerContext context = server.EndGetContext(result);
            context.Response.ContentLength64 = zip.Length;
            context.Response.OutputStream.Write(zip.ToArray(), 0, (int)zip.Length);
            context.Response.Close();
        }, null);
        return server;
    }

    private static void InstallSettings(string dir)
    {
        // install set to false makes the program start on its install window, with the download
        // pointed at the local listener.
        Setting(Path.Combine(dir, "MinerMonitorApp.exe.config"), "install", "false");
        Setting(Path.Combine(dir, "MinerMonitorApp.exe.config"), "electronDownloadUrl", "http://127.0.0.1:3099/electron.zip");
    }

    [Fact]
    public void InstallDownloadsUnpacksAndInstallsTheDesktopApp()
    {
        using (ServeRuntimeZip())
        using (var program = new ProgramFixture(InstallSettings, "Monitor Install"))
        {
            Click(Window("Monitor Install"), 288, 171);
            string app = Path.Combine(program.Dir, "stu-monitor-winapp");
            for (int i = 0; i < 20 && !File.Exists(Path.Combine(app, "stuApp.exe")); i++)
                Thread.Sleep(500);
            // The extra second lets the later files and the config write land before the checks.
            Thread.Sleep(1000);
            Assert.True(File.Exists(Path.Combine(app, "stuApp.exe")));
            Assert.True(File.Exists(Path.Combine(app, "resources", "app.asar")));
            Assert.True(File.Exists(Path.Combine(app, "resources", "elevate.exe")));
            // The downloaded archive is expected to be removed after unpacking.
            Assert.False(File.Exists(Path.Combine(program.Dir, "electron-v8.0.3-win.zip")));
            Assert.Contains("key=\"install\" value=\"true\"", File.ReadAllText(Path.Combine(program.Dir, "MinerMonitorApp.exe.config")));

            // The same point clicked again is expected to close the program within 10 seconds.
            Click(Window("Monitor Install"), 288, 171);
            Assert.True(program.Program.WaitForExit(10000));
        }
    }

    [Fact]
    public void InstallUnpacksNothingAndLeavesNoZipWhenTheDownloadCannotBeWritten()
    {
        using (ServeRuntimeZip())
        using (var program = new ProgramFixture(dir =>
        {
            InstallSettings(dir);
            // The archive path links to /dev/full, so each write to it fails for lack of space.
            Run("ln", "-s /dev/full " + Path.Combine(dir, "electron-v8.0.3-win.zip"));
        }, "Monitor Install"))
        {
            Click(Window("Monitor Install"), 288, 171);
            // A failure leaves nothing to poll for, so a fixed wait precedes the checks.
            Thread.Sleep(3000);
            Assert.False(File.Exists(Path.Combine(program.Dir, "electron-v8.0.3-win.zip")));
            Assert.False(Directory.Exists(Path.Combine(program.Dir, "stu-monitor-winapp")));
        }
    }
}
