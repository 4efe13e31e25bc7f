using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace GALDALOR.Sesam.Manager.Task.Util
{
    /// <summary>
    /// interface of functions invoked in the Windows system core
    /// </summary>
    public class PatranPreProcessHelper
    {
        /// <summary>
        /// Creates a new process and its primary thread. The new process runs the specified executable file.
        /// </summary>
        /// <param name="lpApplicationName">The name of the module to be executed. This module can be a Windows-based application. It can be some other type of module (for example, MS-DOS or OS/2) if the subsystem required to run the module is detected. Under Windows NT, the executable can be a 32-bit application, it can be an MS-DOS-based application, or it may be a 16-bit OS/2 or Windows-based application.   The string can specify the full path and file name of the module to execute or it can specify a partial name. In the case of a partial name, the function uses the current drive and current directory to complete the specification. If the module name does not have an extension, .exe is assumed.  If the name of the executable module is longer than MAX_PATH, lpApplicationName must include the file prefix "\\?\".The function does not modify this string in any way.</param>
        /// <param name="lpCommandLine">The command line to be executed.</param>
        /// <param name="lpProcessAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new process object and determines whether child processes can inherit the returned handle.</param>
        /// <param name="lpThreadAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new thread object and determines whether child processes can inherit the returned handle.</param>
        /// <param name="bInheritHandles">If this parameter is true, each inheritable handle in the calling process is inherited by the new process. If the parameter is false, the handles are not inherited. Note that inherited handles have the same value with PROCESS_DUP_HANDLE as they do in the parent process, and are valid in the child process.</param>
        /// <param name="dwCreationFlags">Creation flags.</param>
        /// <param name="lpEnvironment">A pointer to the environment block for the new process.</param>
        /// <param name="lpCurrentDirectory">The full path to the current directory for the process.</param>
        /// <param name="lpStartupInfo">A pointer to the STARTUPINFO structure.</param>
        /// <param name="lpProcessInformation">A pointer to the PROCESS_INFORMATION structure that receives identification information about the new process.</param>
        /// <returns>If the function succeeds, the return value is true.</returns>
        [DllImport("kernel32.dll")]
        static extern bool CreateProcess(
           string lpApplicationName,
           string lpCommandLine,
           ref SecurityAttributes lpProcessAttributes,
           ref SecurityAttributes lpThreadAttributes,
           bool bInheritHandles,
           uint dwCreationFlags,
           IntPtr lpEnvironment,
           string lpCurrentDirectory,
           ref StartupInfo lpStartupInfo,
           out ProcessInformation lpProcessInformation);

        /// <summary>
        /// Gets the termination status of the specified process.
        /// </summary>
        /// <param name="processHandle">Specifies the local process for which to get the termination status. The handle must have the PROCESS_QUERY_INFORMATION or PROCESS_QUERY_LIMITED_INFORMATION access right. </param>
        /// <param name="exitCode">Receives the termination status of the specified process. </param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetExitCodeProcess(
	          IntPtr processHandle,
	          out int exitCode);

        /// <summary>
        /// Start a process
        /// </summary>
        /// <param name="pStartInfo">The startup information</param>
        /// <param name="inheritedHandles"></param>
        /// <returns>pinfo on the PROCESS_INFORMAION structure that receives identification information about the new process</returns>
        public static ProcessInformation CreateProcess(ProcessStartInfo pStartInfo, bool inheritedHandles)
        {
            SecurityAttributes processAttributes;
            processAttributes = new SecurityAttributes();
            // Windows reads the structure size from nLength, and from cb for startupInfo, so each
            // must be set before the call.
            processAttributes.nLength = Marshal.SizeOf(processAttributes);

            SecurityAttributes threadAttributes;
            threadAttributes = new SecurityAttributes();
            threadAttributes.nLength = Marshal.SizeOf(threadAttributes);

            StartupInfo startupInfo;
            startupInfo = new StartupInfo();
            startupInfo.cb = Marshal.SizeOf(startupInfo);

            ProcessInformation pinfo;

            // convert process start info into parameters that Windows likes
            string commandLine = string.Format("\"{0}\" {1}", pStartInfo.FileName, pStartInfo.Arguments);

            // Starts empty; CreateNoWindow is the only flag that can be added.
            uint flags = (uint)0;

            string workingDirectory = null;

            if (pStartInfo.CreateNoWindow)
            {
                flags |= (uint)ProcessCreationFlag.CreateNoWindow;
            }

            // Leaving workingDirectory null makes the child use the current directory of this
            // process.
            if (!string.IsNullOrEmpty(pStartInfo.WorkingDirectory))
            {
                workingDirectory = pStartInfo.WorkingDirectory;
            }

            // These are the Windows SW_ codes: 0 hide, 1 normal, 2 minimized, 3 maximized. Any
            // other style leaves the value at 0.
            switch (pStartInfo.WindowStyle)
            {
                case ProcessWindowStyle.Hidden:
                    {
                        startupInfo.wShowWindow = (UInt16)0;
                        break;
                    }
                case ProcessWindowStyle.Normal:
                    {
                        startupInfo.wShowWindow = (UInt16)1;
                        break;
                    }
                case ProcessWindowStyle.Maximized:
                    {
                        startupInfo.wShowWindow = (UInt16)3;
                        break;
                    }
                case ProcessWindowStyle.Minimized:
                    {
                        startupInfo.wShowWindow = (UInt16)2;
                        break;
                    }
                default:
                    break;
            }

            // A null lpApplicationName makes Windows take the program from the quoted first token
            // of commandLine. IntPtr.Zero gives the child a copy of this process's environment.
            CreateProcess(
                null,
                commandLine,
                ref processAttributes,
                ref threadAttributes,
                inheritedHandles,
                flags,
                IntPtr.Zero,
                workingDirectory,
                ref startupInfo,
                out pinfo);

            // Callers use pinfo.hProcess for status queries and dwProcessId to look the process
            // up.
            return pinfo;
        }

        /// <summary>
        /// Checks if the process has exited.
        /// </summary>
        /// <param name="pinfo">The process information</param>
        /// <returns>true if the process has exited or its status cannot be read, false otherwise</returns>
        public static bool HasExited(ProcessInformation pinfo)
        {
            int exitCode;
            // True means the query succeeded; whether the process has ended is read from exitCode.
            bool terminated = GetExitCodeProcess(pinfo.hProcess, out exitCode);

            if (terminated)
            {
                // STILL_ACTIVE
                if (exitCode == 259)
                {
                    return false;
                }
            }

            // Reached on exit or on a failed query, so either case ends the polling in
            // OnProcessRunning.
            return true;
        }

        /// <summary>
        /// Gets the exit code of the process.
        /// </summary>
        /// <param name="pinfo">The process information</param>
        /// <returns>The exit code of the process.</returns>
        public static int GetExitCode(ProcessInformation pinfo)
        {
            int exitCode;
            bool terminated = GetExitCodeProcess(pinfo.hProcess, out exitCode);

            // If called while the process is still running, this returns 259 and not a real exit
            // code.
            if (terminated)
            {
                return exitCode;
            }

            // Raised only when the handle cannot be queried.
            throw new System.ArgumentException("Fail to get the exit code from the process.");
        }
    }
}
