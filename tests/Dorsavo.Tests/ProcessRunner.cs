/*
 * Starts a program from the test output folder, through the mono launcher when the Mono runtime is
 * loaded and directly otherwise, and marks scripts executable on systems whose paths use '/'.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Dorsavo.Tests
{
    /// <summary>Runs one of the project's programs as its users do, under Mono on Linux.</summary>
    static class ProcessRunner
    {
        public static bool OnMono
        {
            // The Mono runtime defines the Mono.Runtime type, so finding it tells which runtime
            // runs the tests.
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        public static Process StartProgram(string exeName, string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            // The exe path is quoted in case the output folder's path contains spaces.
            ProcessStartInfo si = OnMono
                ? new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
                : new ProcessStartInfo(exe, arguments);
            si.UseShellExecute = false;
            return Process.Start(si);
        }

        public static void MakeExecutable(string path)
        {
            // Only where '/' separates paths; Windows needs no execute bit.
            if (Path.DirectorySeparatorChar == '/')
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
