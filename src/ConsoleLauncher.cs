/*
 * Opens a web console as a browser app window, trying each browser executable found under the
 * standard program folders and then the system's default handler for the address. Main walks these
 * candidates lazily, in order, and stops at the first that starts. If none starts, it shows a
 * message and returns 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

internal static class ConsoleLauncher
{
    private const string ConsoleUrl = "https://console.launcher.example/";

    /// <summary>
    /// Candidates are ordered by browser first and folder second, so the first listed browser wins
    /// even if it is installed under a later root.
    /// </summary>
    private static IEnumerable<ProcessStartInfo> LaunchOptions()
    {
        string[] executableNames = {
            "Microsoft\\Edge\\Application\\msedge.exe",
            "Google\\Chrome\\Application\\chrome.exe"
        };
        Environment.SpecialFolder[] roots = {
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.LocalApplicationData
        };

        foreach (string executableName in executableNames)
        {
            foreach (Environment.SpecialFolder root in roots)
            {
                string folder = Environment.GetFolderPath(root);
                // GetFolderPath gives an empty string for a folder this system lacks, so that root
                // is skipped.
                if (String.IsNullOrEmpty(folder))
                {
                    continue;
                }

                string executablePath = Path.Combine(folder, executableName);
                if (!File.Exists(executablePath))
                {
                    continue;
                }

                yield return new ProcessStartInfo {
                    FileName = executablePath,
                    Arguments = "--app=" + ConsoleUrl,
                    UseShellExecute = false
                };
            }
        }

        // This is yielded after every browser candidate, so the shell opens the address when no
        // listed executable exists.
        yield return new ProcessStartInfo {
            FileName = ConsoleUrl,
            UseShellExecute = true
        };
    }

    private static bool TryStart(ProcessStartInfo start)
    {
        try
        {
            // Only the Process handle is disposed here; the started program keeps running.
            using (Process.Start(start)) {}
            return true;
        }
        catch (Win32Exception)
        {
            // Returning false instead of rethrowing lets Main move on to the next candidate.
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    [STAThread]
    private static int Main()
    {
        foreach (ProcessStartInfo start in LaunchOptions())
        {
            if (TryStart(start))
            {
                return 0;
            }
        }

        MessageBox.Show(
            "Open " + ConsoleUrl + " in your web browser to sign in.",
            "DorreZa could not open a browser",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information
        );
        return 1;
    }
}
