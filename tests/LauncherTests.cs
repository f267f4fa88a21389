/*
 * Each test starts the built Example.dll under dotnet in its own temporary folder, with a loopback
 * HttpListener that answers from the served dictionary by request path. A test fills served before
 * each Run and may change it between runs; the server thread reads it while the child runs. Run
 * feeds button names on standard input and returns all output lines. Tests check the last screen
 * line, the save file and the files left on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// Each test runs the built example as a user runs it, in a fresh folder, against packages served on 127.0.0.1.
public class LauncherTests : IDisposable
{
    const string RizzMaker = "C:/Users/Public/RizzMaker";
    /// <summary>
    /// A shell script that changes to its own folder and writes that folder into a file named ran;
    /// WaitForMarker checks that file.
    /// </summary>
    static readonly byte[] Bat = Encoding.UTF8.GetBytes("#!/bin/sh\ncd \"$(dirname \"$0\")\" && pwd > ran\n");
    readonly string folder = Directory.CreateTempSubdirectory("launcher").FullName;
    readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
    readonly HttpListener server = new HttpListener();
    readonly string url;

    public LauncherTests()
    {
        // Port 0 lets the system choose a free port; the listener is stopped again so HttpListener
        // can bind that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        server.Prefixes.Add(url);
        server.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        server.Close();
        Directory.Delete(folder, true);
    }

    void Serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // GetContext throws once Dispose closes the server, and returning then ends this
                // thread.
                context = server.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            // A path missing from served gets 404, which is how a test makes the version file
            // unavailable.
            if (served.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                context.Response.OutputStream.Write(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    string[] Run(string input, string launcher, string app = "app")
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // The host takes the launcher name, the app folder relative to the test folder, the
        // version address and the package address, in that order.
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), launcher, app, url + "version", url + "package.zip" })
            info.ArgumentList.Add(arg);
        using Process example = Process.Start(info);
        example.StandardInput.Write(input);
        // Closing input gives the host end of input, so it exits once the clicks are used up and
        // its engine is idle.
        example.StandardInput.Close();
        // Both streams are read before waiting, so a full pipe cannot block the child while the
        // test waits for it to exit.
        var output = example.StandardOutput.ReadToEndAsync();
        var error = example.StandardError.ReadToEndAsync();
        Assert.True(example.WaitForExit(30000));
        return (output.Result + error.Result).Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    static string Screen(string[] lines)
    {
        // Screen lines start with the bracketed version text; the last one is the state the run
        // ended in.
        return lines.Last(line => line.StartsWith("["));
    }

    string At(string path)
    {
        // On systems where the C:/ path is not rooted, Path.Combine places it under the test
        // folder.
        return Path.Combine(folder, path);
    }

    string Save()
    {
        return File.ReadAllText(At(RizzMaker + "/player.rzz"));
    }

    static byte[] Text(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    static byte[] Zip(params (string name, byte[] data)[] entries)
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, data) in entries)
            {
                ZipArchiveEntry entry = zip.CreateEntry(name);
                // 100755 in octal, shifted into the high 16 bits, marks each entry as a regular
                // Unix file with rwxr-xr-x mode, so an extracted script can be run.
                entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
                using Stream content = entry.Open();
                content.Write(data);
            }
        }
        // ToArray comes after the archive is disposed, because disposing writes the zip's central
        // directory.
        return stream.ToArray();
    }

    [Fact]
    public void LauncherStartSavesAndChecksTheVersion()
    {
        served["/version"] = Text("0.0.1\n");
        // The first run writes 0.0.1 to the save and shows the games button. A newer served
        // version shows the update panel at 0 %, and a missing version file shows neither.
        string[] first = Run("", "Launcher");
        Assert.Contains("\"Version_Launcher\":\"0.0.1\"", Save());
        Assert.Equal("[0.0.1] [Current Version] Button_Games", Screen(first));
        served["/version"] = Text("0.0.2\n");
        Assert.Equal("[0.0.1] [Download Patch : 0 %] New_Version", Screen(Run("", "Launcher")));
        served.Remove("/version");
        Assert.Equal("[0.0.1] [Current Version]", Screen(Run("", "Launcher")));
    }

    static void WaitForMarker(string folder)
    {
        // The script may still be running after the host exits, so the check polls for up to ten
        // seconds and compares the recorded folder with the expected one.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(folder + "/ran") && File.ReadAllText(folder + "/ran").Trim() == folder, 10000));
    }

    [Fact]
    public void LauncherUpdateReplacesTheInstallAndKeepsTheVersion()
    {
        served["/version"] = Text("0.0.2");
        // No package is served yet, so this click leaves the screen at 0 %.
        Assert.Equal("[0.0.1] [Download Patch : 0 %] New_Version", Screen(Run("StartDownload\n", "Launcher")));
        // The outer entries are zips themselves; the asserts below expect the inner ones to be
        // unpacked into the install and its RizzMakerProgram_Data.
        served["/package.zip"] = Zip(("UnityDll.zip", Zip(("UnityPlayer.dll", Text("dll")))),
            ("sharedassets0.assets.resS.zip", Zip(("sharedassets0.assets.resS", Text("assets")))),
            ("RizzMaker-Test/RMLauncher.bat", Bat));
        Run("StartDownload\n", "Launcher");
        string download = RizzMaker + "/tempDownload/RizzMaker-Test";
        WaitForMarker(At(download));
        Assert.True(File.Exists(At(download + "/RizzMakerProgram_Data/sharedassets0.assets.resS")));
        // A run from the download folder is expected to fill app, record 0.0.2 with New_Launcher
        // false, and remove tempDownload.
        Run("", "Launcher", download);
        WaitForMarker(At("app"));
        Assert.True(File.Exists(At("app/UnityPlayer.dll")));
        Assert.True(File.Exists(At("app/RizzMakerProgram_Data/sharedassets0.assets.resS")));
        Assert.Contains("\"Version_Launcher\":\"0.0.2\",\"New_Launcher\":false", Save());
        Assert.Equal("[0.0.2] [Current Version] Button_Games", Screen(Run("", "Launcher")));
        Assert.False(Directory.Exists(At(RizzMaker + "/tempDownload")));
    }

    static byte[] VersionZip(string version)
    {
        // RMLauncher's version file is a zipped text file with the version on its second line.
        return Zip(("RizzMaker-main/LauncherVersion.txt", Text("RizzMaker\n" + version + "\n")));
    }

    [Fact]
    public void RMLauncherStartChecksTheVersionAndClearsAnUnusedDownload()
    {
        string data = At("app/RMLauncher_Data");
        served["/version"] = VersionZip("0.0.1");
        Assert.Equal("[0.0.1] [Current Version] Button_Games", Screen(Run("", "RMLauncher")));
        Assert.False(File.Exists(data + "/LauncherVersion.zip"));
        Assert.False(File.Exists(data + "/RizzMaker-main/LauncherVersion.txt"));
        // This is a leftover folder and zip from an earlier download; a run that finds a newer
        // version is expected to delete both.
        Directory.CreateDirectory(data + "/temp/RizzMaker-Test");
        File.WriteAllText(data + "/temp/RizzMaker-Test.zip", "old");
        served["/version"] = VersionZip("0.0.2");
        Assert.Equal("[0.0.1] [Current Version] New_Version", Screen(Run("", "RMLauncher")));
        Assert.False(Directory.Exists(data + "/temp/RizzMaker-Test"));
        Assert.False(File.Exists(data + "/temp/RizzMaker-Test.zip"));
        // A third run gives the same screen, so the cleanup leaves nothing that changes the
        // outcome.
        Assert.Equal("[0.0.1] [Current Version] New_Version", Screen(Run("", "RMLauncher")));
    }

    [Fact]
    public void RMLauncherUpdateUnpacksThePackageTwice()
    {
        byte[] assets = Zip(("sharedassets0.assets.resS", Text("assets")));
        served["/version"] = VersionZip("0.0.2");
        Assert.Equal("[0.0.1] [Current Version] New_Version", Screen(Run("DownloadNewVersion\n", "RMLauncher")));
        served["/package.zip"] = Zip(("RizzMaker-Test/RMLauncher.bat", Bat),
            ("RizzMaker-Test/UnityDll.zip", Zip(("UnityPlayer.dll", Text("dll")))),
            ("RizzMaker-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", assets),
            ("RizzMaker-Test/RizzMakerProgram_Data/sharedassets0.assets.resS.zip", assets),
            ("RizzMaker-Test/RMLauncher_Data/RMLauncher/", new byte[0]));
        Run("DownloadNewVersion\n", "RMLauncher");
        string download = "app/RMLauncher_Data/temp/RizzMaker-Test";
        Assert.True(File.Exists(At(download + "/UnityPlayer.dll")));
        Assert.True(File.Exists(At(download + "/RMLauncher_Data/sharedassets0.assets.resS")));
        Assert.Contains("\"Version_Launcher\":\"0.0.2\",\"New_Launcher\":true", Save());
        // A run from the download is expected to unpack the package again, into
        // RMLauncher_Data/RMLauncher, and set New_Launcher back to false.
        Run("", "RMLauncher", download);
        string again = At(download + "/RMLauncher_Data/RMLauncher/RizzMaker-Test");
        Assert.True(File.Exists(again + "/UnityPlayer.dll"));
        Assert.True(File.Exists(again + "/RizzMakerProgram_Data/sharedassets0.assets.resS"));
        Assert.Contains("\"New_Launcher\":false", Save());
    }

    [Fact]
    public void MalformedSaveStillChecksTheVersion()
    {
        Directory.CreateDirectory(At(RizzMaker));
        File.WriteAllText(At(RizzMaker + "/player.rzz"), "{not json");
        served["/version"] = Text("0.0.1");
        // With a save that cannot be parsed, the version text stays empty and the check still
        // reports the served version as new.
        Assert.Equal("[] [Download Patch : 0 %] New_Version", Screen(Run("", "Launcher")));
    }

    [Fact]
    public void LinkButtonsOpenTheirOwnAddress()
    {
        // The Discord and Youtube buttons are expected to open the Social_2 and Social_3 fields,
        // which the host fills with example addresses.
        Assert.Contains("OpenURL https://example.com/Social_2", Run("Discord\n", "Launcher"));
        Assert.Contains("OpenURL https://example.com/Social_3", Run("Youtube\n", "RMLauncher"));
    }
}
