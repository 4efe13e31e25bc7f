using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GALDALOR.Sesam.Manager.Task.Util;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Task
{
    public class ProcessUtilitiesTests
    {
        private static bool IsAlive(int pid)
        {
            // a killed child that nobody has reaped yet is a zombie ('Z'): gone as well
            var stat = "/proc/" + pid + "/stat";
            return File.Exists(stat) && File.ReadAllText(stat).Split(')')[1].Trim()[0] != 'Z';
        }

        [Fact]
        public void KillRecursivelyKillsTheProcessAndTheProcessesItStarted()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }

            var start = new ProcessStartInfo("/bin/sh", "-c \"sleep 60 & echo $!; wait\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var shell = Process.Start(start))
            {
                int child = int.Parse(shell.StandardOutput.ReadLine());
                Assert.True(IsAlive(child));

                ProcessUtilities.KillRecursively(shell);

                Assert.True(shell.WaitForExit(5000));
                for (int i = 0; i < 50 && IsAlive(child); i++)
                {
                    Thread.Sleep(100);
                }

                Assert.False(IsAlive(child));
            }
        }
    }
}
