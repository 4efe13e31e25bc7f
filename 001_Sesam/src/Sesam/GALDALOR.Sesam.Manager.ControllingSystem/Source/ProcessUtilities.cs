using System;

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
}
