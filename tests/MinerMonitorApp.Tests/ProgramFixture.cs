using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as it is started: a copy of the build output run with mono, against the miner and
/// login stand-ins on 127.0.0.2 (StuU1000) and 127.0.0.3 (StuH8).
/// </summary>
public class ProgramFixture : IDisposable
{
    public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://localhost:3030/"), Timeout = TimeSpan.FromSeconds(60) };
    private static readonly Lazy<bool> miners = new Lazy<bool>(() =>
    {
        MinerStandIn.Program.Start(new[] { "root:root", "127.0.0.2=StuU1000", "127.0.0.3=StuH8", "--login", "127.0.0.1:3001=admin:secret" });
        return true;
    });

    public readonly string Dir;
    public readonly Process Program;

    public ProgramFixture() : this(null, null) { }

    /// <param name="edit">changes to the copy before the start</param>
    internal ProgramFixture(Action<string> edit, string waitForWindow)
    {
        _ = miners.Value;
        Dir = CopyOutput();
        File.WriteAllText(Path.Combine(Dir, "conf", "ipReportConf"), "aa:bb:cc:dd:00:03,Rack 3\n");
        edit?.Invoke(Dir);
        var start = new ProcessStartInfo("mono", "MinerMonitorApp.exe") { WorkingDirectory = Dir, UseShellExecute = false };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        // zh-CN: the runtime then asks for satellite resource assemblies that are not there.
        start.EnvironmentVariables["LANG"] = "zh_CN.UTF-8";
        Program = Process.Start(start);
        for (int i = 0; i < 60 && Window(waitForWindow ?? "BelbeVik-Monitor") == null; i++)
            Thread.Sleep(500);
        // Under Mono a window is found before it takes input: a click made at once is lost.
        Thread.Sleep(2000);
    }

    public static string CopyOutput()
    {
        string dir = Path.Combine(Path.GetTempPath(), "mma-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            string target = dir + file.Substring(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/').Length);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return dir;
    }

    /// <summary>
    /// The X window id whose name contains name, or null.
    /// </summary>
    public static string Window(string name)
    {
        string found = Run("xdotool", "search --name \"" + name + "\"").Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
        return found?.Trim();
    }

    public static void Click(string window, int x, int y)
    {
        Run("xdotool", $"mousemove --window {window} {x} {y} click 1");
        Thread.Sleep(1000);
    }

    public static string Run(string file, string args)
    {
        var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>
    /// A CGI of a miner stand-in, asked with the miners' login.
    /// </summary>
    public static string MinerCgi(string ip, string cgi)
    {
        using (var client = new System.Net.WebClient { Credentials = new System.Net.NetworkCredential("root", "root") })
            return client.DownloadString("http://" + ip + "/cgi-bin/" + cgi);
    }

    public static string Get(string path)
    {
        return Http.GetStringAsync(path).Result;
    }

    public static string Post(string path, string json)
    {
        return Http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
    }

    public void Dispose()
    {
        if (!Program.HasExited)
            Program.Kill();
        Program.WaitForExit();
        Directory.Delete(Dir, true);
    }
}

[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
