/*
 * Runs the launcher under Mono against a temporary data folder of fake browser scripts, then
 * checks which browser it started, its exit code and whether its error box appeared. Each test
 * passes Run the browsers to create and whether each may execute. Run then reads back what the
 * scripts logged and whether xdotool found and dismissed the box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

[SupportedOSPlatform("linux")]
public class LauncherTests
{
    private const string Edge = "Microsoft/Edge/Application/msedge.exe";
    private const string Chrome = "Google/Chrome/Application/chrome.exe";
    private const string AppArgument = "--app=https://console.launcher.example/";

    [Fact]
    public void StartsOnlyEdgeWhenBothBrowsersAreInstalled()
    {
        // Both scripts can run, yet the log must hold only Edge's lines, so Chrome is not tried
        // once Edge has started.
        var run = Run((Edge, true), (Chrome, true));
        Assert.Equal((0, false), (run.ExitCode, run.MessageBox));
        Assert.Equal(new[] { Edge, AppArgument }, run.Started);
    }

    [Fact]
    public void FallsBackToChromeWhenEdgeCannotStart()
    {
        // Edge's script exists but has no execute permission, so starting it fails.
        var run = Run((Edge, false), (Chrome, true));
        Assert.Equal((0, false), (run.ExitCode, run.MessageBox));
        Assert.Equal(new[] { Chrome, AppArgument }, run.Started);
    }

    [Fact]
    public void ShowsTheMessageBoxAndExitsWithOneWhenNoBrowserOpens()
    {
        // No scripts exist, so the log is never created and Started comes back empty.
        var run = Run();
        Assert.Equal((1, true), (run.ExitCode, run.MessageBox));
        Assert.Empty(run.Started);
    }

    // Runs the launcher with Mono's local application data folder at a fresh folder holding, for each
    // browser, a script that logs its name and arguments.
    private static (int ExitCode, bool MessageBox, string[] Started) Run(params (string, bool)[] browsers)
    {
        string dataHome = Directory.CreateTempSubdirectory().FullName;
        string log = Path.Combine(dataHome, "started.log");
        foreach ((string name, bool executable) in browsers)
        {
            string script = Path.Combine(dataHome, name);
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            // Each run appends the script's name and then every argument, one per line, which
            // gives the array the tests compare against.
            File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' '{name}' \"$@\" >> '{log}'\n");
            if (executable)
            {
                // Read is needed as well, because sh must read the script once it is launched; a
                // script skipped here keeps its creation mode, which has no execute bit.
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            }
        }

        var start = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "ConsoleLauncher.exe"));
        start.Environment["XDG_DATA_HOME"] = dataHome;
        start.Environment["MONO_IOMAP"] = "all";
        bool messageBox = false;
        using (Process launcher = Process.Start(start))
        {
            // Looks for the box while the launcher runs; after ten seconds it is killed, so a test can't hang.
            for (int tries = 0; tries < 20 && !launcher.WaitForExit(500); tries++)
            {
                // Exit code 0 means a matching window was found; pressing Return closes it so the
                // launcher can go on and exit.
                using (Process xdotool = Process.Start("xdotool",
                    "search --name \"could not open a browser\" windowfocus --sync key Return"))
                {
                    xdotool.WaitForExit();
                    messageBox |= xdotool.ExitCode == 0;
                }
            }
            launcher.Kill();
            launcher.WaitForExit();
            string[] started = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            Directory.Delete(dataHome, true);
            return (launcher.ExitCode, messageBox, started);
        }
    }
}
