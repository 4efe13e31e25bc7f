/*
 * Shows the Windows Open With dialog for a file by calling shell32's ShellExecuteEx with the
 * openas verb. A false return becomes a Win32Exception built from the last error, which
 * SetLastError = true preserves.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GALDALOR.Sesam.Manager.Common
{
    public class OpenWithDialogHelper
    {
        /// <summary>
        /// The window is restored to its original size and position.
        /// </summary>
        public const uint SwNormal = 1;

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern bool ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);

        public static void OpenAs(string file)
        {
            var info = new ShellExecuteInfo();
            info.Size = Marshal.SizeOf(info);
            info.Verb = "openas";
            info.File = file;
            info.Show = SwNormal;
            if (!ShellExecuteEx(ref info))
            {
                throw new Win32Exception();
            }
        }
    }
}
