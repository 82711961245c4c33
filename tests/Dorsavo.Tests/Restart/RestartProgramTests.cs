/*
 * Runs the built restart program as a separate process. It takes the id of a process to wait for,
 * or none, then the program to start and an argument to pass on; a cleanup script named
 * $$cleanup.bat in the program's folder is run and awaited before the program starts. Shell
 * scripts in a temp folder record in files what was started and with which argument. With no
 * arguments the restarter exits with code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dorsavo.Tests.Restart
{
    public class RestartProgramTests
    {
        [Fact]
        public void WaitsForTheProcessToEndThenStartsTheProgramWithItsArgument()
        {
            string dir = Path.Combine(Path.GetTempPath(), "restart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, "client.sh");
            string started = Path.Combine(dir, "started.txt");
            // The script writes its first argument to started.txt, so the file shows both that it
            // ran and what it was given.
            File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > \"" + started + "\"\n");
            ProcessRunner.MakeExecutable(program);

            // A sleeping process gives the restarter a real id to wait on for about 3 seconds.
            using (Process running = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
            using (Process restart = ProcessRunner.StartProgram("Dorsavo.Client.Restart.exe",
                running.Id + " \"" + program + "\" upgraded"))
            {
                Assert.True(restart.WaitForExit(60000));
                // The restarter exited only after the watched process had ended.
                Assert.True(running.HasExited);
            }

            // The started script may still be writing after the restarter exits, so the file is
            // polled for up to 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("upgraded", File.ReadAllText(started).Trim());
        }

        [Fact]
        public void RunsEachCleanupScriptOnceBeforeStartingTheProgram()
        {
            string dir = Path.Combine(Path.GetTempPath(), "restart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, "client.sh");
            string runs = Path.Combine(dir, "runs.txt");
            File.WriteAllText(program, "#!/bin/sh\necho started >> \"" + runs + "\"\n");
            ProcessRunner.MakeExecutable(program);
            string script = Path.Combine(dir, "$$cleanup.bat");
            // The script sleeps 3 seconds and then deletes itself; cleanup before started shows
            // the restarter waited for it, and a single cleanup line shows it ran once.
            File.WriteAllText(script, "#!/bin/sh\necho cleanup >> \"" + runs + "\"\nsleep 3\nrm -f \"$0\"\n");
            ProcessRunner.MakeExecutable(script);

            // none gives the restarter no process to wait for.
            using (Process restart = ProcessRunner.StartProgram("Dorsavo.Client.Restart.exe", "none \"" + program + "\""))
            {
                Assert.True(restart.WaitForExit(60000));
            }

            for (int i = 0; i < 50 && !File.ReadAllText(runs).Contains("started"); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { "cleanup", "started" }, File.ReadAllLines(runs));
        }

        [Fact]
        public void WithoutArgumentsStartsNothing()
        {
            using (Process restart = ProcessRunner.StartProgram("Dorsavo.Client.Restart.exe", ""))
            {
                Assert.True(restart.WaitForExit(30000));
                // Exit code 0: missing arguments end the program without an error.
                Assert.Equal(0, restart.ExitCode);
            }
        }
    }
}
