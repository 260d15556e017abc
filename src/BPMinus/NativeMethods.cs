using System;
using System.Runtime.InteropServices;

namespace BPMinus
{
    /// <summary>
    /// Windows calls used to reach the first running instance of the program.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Sends a posted message to every top-level window.
        /// </summary>
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        /// <summary>
        /// Asks the running program to bring its window forward. Registered by name, so every
        /// instance gets the same number.
        /// </summary>
        public static readonly int WM_SHOWBPMINUS = RegisterWindowMessage("WM_SHOWBPMINUS");

        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
