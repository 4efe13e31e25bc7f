/*
 * COM declarations for the shell item interface and the display-name kinds it accepts.
 * UnsafeNativeMethods.Shell32.SHCreateShellItem hands back an IShellItem through these
 * declarations, and GetDisplayName then turns it into a string of the chosen SIGDN kind.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Native shell declarations used by file dialogs
    /// </summary>
    internal class FileDialogNative
    {
        /// <summary>
        /// With ComImport and InterfaceIsIUnknown, calls are bound by method position, so the
        /// members must stay in this order.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        internal interface IShellItem
        {
            void BindToHandler(
                [In, MarshalAs(UnmanagedType.Interface)] IntPtr pbc,
                [In] ref Guid bhid,
                [In] ref Guid riid,
                out IntPtr ppv);

            void GetParent([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

            /// <summary>
            /// The name comes back as a wide string marshalled by the runtime.
            /// </summary>
            void GetDisplayName([In] SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

            void GetAttributes([In] uint sfgaoMask, out uint psfgaoAttribs);

            void Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In] uint hint, out int piOrder);
        }

        /// <summary>
        /// Values go to the shell unchanged, so they must match the native constants.
        /// </summary>
        internal enum SIGDN : uint
        {
            SIGDN_DESKTOPABSOLUTEEDITING = 0x8004C000,
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
            SIGDN_FILESYSPATH = 0x80058000,
            SIGDN_NORMALDISPLAY = 0,
            SIGDN_PARENTRELATIVE = 0x80080001,
            SIGDN_PARENTRELATIVEEDITING = 0x80031001,
            SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8007C001,
            SIGDN_PARENTRELATIVEPARSING = 0x80018001,
            SIGDN_URL = 0x80068000
        }
    }
}
