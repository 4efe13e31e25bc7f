using System;
using System.Diagnostics;

namespace GALDALOR.Sesam.Manager.Task.Util
{
    /// <summary>
    /// struct for the security attributes defined in MSDN
    /// </summary>
    public struct SecurityAttributes
    {
        public Int32 nLength;
        public IntPtr lpSecurityDescriptor;
        public Int32 bInheritHandle;
    }

    /// <summary>
    /// struck to represent process information in windows.
    /// </summary>
    public struct ProcessInformation
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }

    /// <summary>
    /// Process creation flags to pass in when creating a subprocess.
    /// </summary>
    [Flags]
    public enum ProcessCreationFlag : uint
    {
        CreateBreakawayFromJob = 16777216u,
        CreateDefaultErrorMode = 67108864u,
        CreateNewConsole = 16u,
        CreateNewProcessGroup = 512u,
        CreateNoWindow = 134217728u,
        CreateProtectedProcess = 262144u,
        CreatePreserveCodeAuthzLevel = 33554432u,
        CreateSeparateWowVdm = 2048u,
        CreateSharedWowVdm = 4096u,
        CreateSuspended = 4u,
        CreateUnicodeEnvironment = 1024u,
        DebugOnlyThisProcess = 2u,
        DebugProcess = 1u,
        DetachedProcess = 8u,
        ExtendedStartupinfoPresent = 524288u,
        InheritParentAffinity = 65536u
    }

    /// <summary>
    /// struct for the startup information (STARTUPINFO) defined in MSDN
    /// </summary>
    public struct StartupInfo
    {
        public Int32 cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public Int32 dwX;
        public Int32 dwY;
        public Int32 dwXSize;
        public Int32 dwYSize;
        public Int32 dwXCountChars;
        public Int32 dwYCountChars;
        public Int32 dwFillAttribute;
        public Int32 dwFlags;
        public UInt16 wShowWindow;
        public UInt16 cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    /// <summary>
    /// Helpers for the processes that the tasks start.
    /// </summary>
    public static class ProcessUtilities
    {
        /// <summary>
        /// Kills the process and all the processes it started, and theirs.
        /// </summary>
        /// <param name="process">The root of the process tree.</param>
        public static void KillRecursively(Process process)
        {
            // /T also ends the child processes, and /F forces termination. For process 1234 the
            // arguments are "/T /F /PID 1234".
            using (Process taskkill = Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + process.Id) { CreateNoWindow = true, UseShellExecute = false }))
            {
                // Blocks until taskkill itself has exited, so callers continue only after the kill
                // attempt has finished.
                taskkill.WaitForExit();
            }
        }
    }
}
