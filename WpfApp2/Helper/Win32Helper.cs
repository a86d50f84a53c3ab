/*
 * P/Invoke declarations for a native bridge library, window lookup in user32 and power information
 * in Powrprof.
 */
using System.Runtime.InteropServices;

namespace WpfApp2.Helper
{
    public class Win32Helper
    {
        [DllImport("PmBridge.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetClipTimer(int stop, int start);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern nint FindWindowW(string className, string title);

        /// <summary>
        /// Passing zero as ZeroOnly leaves the class name null, so the window is found by title
        /// alone.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern nint FindWindowByCaption(nint ZeroOnly, string lpWindowName);

        /// <summary>
        /// OutputBuffer is one int passed by reference, so the output space is four bytes.
        /// </summary>
        [DllImport("Powrprof.dll")]
        public static extern void CallNtPowerInformation(int Level, nint InputBuffer, uint InputBufferSize, ref int OutputBuffer, uint OutputBufferSize);
    }
}
