/*
 * Declares Win32 and COM entry points for sending window messages, freeing COM task memory,
 * reading mouse capture and driving the shell folder-browse dialog, plus the IMalloc interface.
 * BROWSEINFO carries a BrowseCallbackProc delegate for the dialog, and SHCreateShellItem yields
 * the shell item type from FileDialogNative. IsVista compares the OS version with 6.0 and guards
 * SHGetFolderPathEx, which throws on earlier systems instead of calling shell32.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Unsafe native methods
    /// </summary>
    internal class UnsafeNativeMethods
    {
        /// <summary>
        /// Lowest version IsVista accepts.
        /// </summary>
        private static readonly Version VistaOSVersion = new Version(6, 0);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Same native function as the overload above; here lParam is a string marshalled according
        /// to CharSet.Auto.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, string lParam);

        [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void CoTaskMemFree(IntPtr pv);

        [DllImport("user32.dll", EntryPoint = "GetCapture", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetCapture();

        /// <summary>
        /// Gets a value indicating whether the operating system is Vista or later.
        /// </summary>
        internal static bool IsVista
        {
            get
            {
                var os = Environment.OSVersion;
                // A null OSVersion is treated as not Vista.
                if (os == null)
                {
                    return false;
                }

                // For example, NT version 6.1 compares at or above 6.0 and gives true; 5.1 gives
                // false; any non-NT platform gives false whatever its version.
                return os.Platform == PlatformID.Win32NT && os.Version.CompareTo(VistaOSVersion) >= 0;
            }
        }

        public class BrowseInfos
        {
            public const int HideNewFolderButton = 512;
            public const int NewDialogStyle = 64;
        }

        /// <summary>
        /// Sequential layout means the field order must match the native structure. Being a class,
        /// it is passed to SHBrowseForFolder by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public int ulFlags;
            /// <summary>
            /// The runtime marshals this delegate to a native callback, so the delegate must stay
            /// reachable while the dialog runs.
            /// </summary>
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        internal class Shell32
        {
            [DllImport("shell32.dll", EntryPoint = "SHBrowseForFolder", CharSet = CharSet.Auto)]
            public static extern IntPtr SHBrowseForFolder([In] BROWSEINFO lpbi);

            [DllImport("shell32.dll", EntryPoint = "SHCreateShellItem")]
            public static extern int SHCreateShellItem(IntPtr pidlParent, IntPtr psfParent, IntPtr pidl, out FileDialogNative.IShellItem ppsi);

            /// <summary>
            /// The one-element array receives the shell allocator as an out value.
            /// </summary>
            [DllImport("shell32.dll", EntryPoint = "SHGetMalloc")]
            public static extern int SHGetMalloc([Out, MarshalAs(UnmanagedType.LPArray)] IMalloc[] ppMalloc);

            [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDList", CharSet = CharSet.Auto)]
            public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

            [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderLocation")]
            public static extern int SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, ref IntPtr ppidl);

            [DllImport("shell32.dll", EntryPoint = "SHILCreateFromPath")]
            public static extern int SHILCreateFromPath([MarshalAs(UnmanagedType.LPWStr)] string pszPath, out IntPtr ppIdl, ref uint rgflnOut);

            /// <summary>
            /// Private, so callers reach this export only through the version-checked wrapper
            /// below.
            /// </summary>
            [DllImport("shell32.dll", EntryPoint = "SHGetFolderPathEx")]
            private static extern int SHGetFolderPathExPrivate(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath, uint cchPath);

            public static int SHGetFolderPathEx(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath, uint cchPath)
            {
                // Before Vista this throws NotSupportedException rather than calling into shell32.
                if (!IsVista)
                {
                    throw new NotSupportedException();
                }

                // Returns the native result code unchanged; the path is written into pszPath, up
                // to cchPath characters.
                return SHGetFolderPathExPrivate(ref rfid, dwFlags, hToken, pszPath, cchPath);
            }
        }

        /// <summary>
        /// Signature of the callback the folder-browse dialog invokes with a window handle, message
        /// id and two pointer values.
        /// </summary>
        public delegate int BrowseCallbackProc(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData);

        /// <summary>
        /// Methods are bound by vtable position, so their order must not change. PreserveSig means
        /// native return values come back as is and are not turned into exceptions.
        /// </summary>
        [ComImport]
        [SuppressUnmanagedCodeSecurity]
        [Guid("00000002-0000-0000-c000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMalloc
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            IntPtr Alloc(int cb);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            IntPtr Realloc(IntPtr pv, int cb);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            void Free(IntPtr pv);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            int GetSize(IntPtr pv);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            int DidAlloc(IntPtr pv);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            void HeapMinimize();
        }
    }
}
