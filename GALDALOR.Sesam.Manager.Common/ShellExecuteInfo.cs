/*
 * Matches the Win32 SHELLEXECUTEINFO layout field for field, describing the verb, file, parameters
 * and directory for a shell execute call; Size is meant to hold the structure's byte size.
 */
using System;

namespace GALDALOR.Sesam.Manager.Common
{
    [Serializable]
    public struct ShellExecuteInfo
    {
        public int Size;
        public uint Mask;
        public IntPtr Hwnd;
        public string Verb;
        public string File;
        public string Parameters;
        public string Directory;
        public uint Show;
        public IntPtr InstApp;
        public IntPtr IdList;
        public string Class;
        public IntPtr HkeyClass;
        public uint HotKey;
        public IntPtr Icon;
        public IntPtr Monitor;
    }
}
