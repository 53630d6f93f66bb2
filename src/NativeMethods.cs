/*
 * Declares the Win32 MoveFileEx function and its bit flags. DirectoryUtil calls it with a null
 * destination and MovefileDelayUntilReboot so that Windows deletes a file or folder at the next
 * restart.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Utilities.Addin
{
    public static class NativeMethods
    {

        [Flags]
        public enum MoveFileFlags
        {
            MovefileReplaceExisting = 0x00000001,
            MovefileCopyAllowed = 0x00000002,
            MovefileDelayUntilReboot = 0x00000004,
            MovefileWriteThrough = 0x00000008
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName,
            MoveFileFlags dwFlags);
    }
}
