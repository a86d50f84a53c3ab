using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Windows.Forms;
using WpfApp2.ALSViewer;

namespace BatteryCalender.Helper
{
    /// <summary>
    /// Brings the browser window of the Google sign-in to the front once it opens.
    /// </summary>
    public class GoogleWindowFront
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Waits in the background, up to a minute, for the browser's main window, then calls back with whether it
        /// covers its screen, its UI Automation element and its handle. A failure is only logged, so the sign-in goes
        /// on without it.
        /// </summary>
        public static void Excute(Action<bool, object, IntPtr> callback)
        {
            Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < 60; i++)
                    {
                        IntPtr hWnd = Process.GetProcessesByName("msedge").Select(p => p.MainWindowHandle).FirstOrDefault(h => h != IntPtr.Zero);
                        if (hWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(hWnd);
                            GetWindowRect(hWnd, out RECT r);
                            var bounds = Screen.FromHandle(hWnd).Bounds;
                            bool isFullScreen = r.right - r.left >= bounds.Width && r.bottom - r.top >= bounds.Height;
                            callback(isFullScreen, ElementOf(hWnd), hWnd);
                            return;
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("GoogleWindowFront.Excute Has An Exception: " + e.Message);
                }
            });
        }

        /// <summary>
        /// Kept apart so that Login still runs where UI Automation is absent: the element is typed object.
        /// </summary>
        private static object ElementOf(IntPtr hWnd)
        {
            return AutomationElement.FromHandle(hWnd);
        }
    }
}
