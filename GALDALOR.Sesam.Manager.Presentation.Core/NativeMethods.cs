/*
 * Holds constants for folder-browse dialog callback messages and a P/Invoke for the system
 * double-click interval. One message id depends on the runtime character size and is chosen once
 * in the static constructor.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Native constants and methods
    /// </summary>
    internal static class NativeMethods
    {
        public const int BFFM_INITIALIZED = 1;
        public const int BFFM_SELCHANGED = 2;
        public const int MAX_PATH = 260;
        public const int BFFM_ENABLEOK = 1125;
        public const int CSIDL_DESKTOP = 0;
        /// <summary>
        /// Readonly rather than const because its value is chosen at run time.
        /// </summary>
        public static readonly int BFFM_SETSELECTION;

        /// <summary>
        /// A system default char size of one byte selects the ANSI message id, 1126; otherwise the
        /// Unicode id, 1127, is used.
        /// </summary>
        static NativeMethods()
        {
            if (Marshal.SystemDefaultCharSize == 1)
            {
                BFFM_SETSELECTION = 1126;
                return;
            }

            BFFM_SETSELECTION = 1127;
        }

        [DllImport("user32.dll", EntryPoint = "GetDoubleClickTime", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int GetDoubleClickTime();
    }
}
