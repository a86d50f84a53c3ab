using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using WpfApp2.Helper;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// SmartChargeToast.xaml 的交互逻辑
    /// </summary>
    public partial class SmartChargeToast : Window
    {
        /// <summary>
        /// The close action is only cleared here, never invoked.
        /// </summary>
        Action actionClose;
        Action actionOpen;
        public string toastTitle = "LAVIEかんたん設定-スマート充電";
        public string productFamily = "Consumer";

        public SmartChargeToast()
        {
            InitializeComponent();
            this.Closed += SmartChargeToast_Closed;
            Init();
            actionOpen = null;
            actionClose = null;

            // The title switches only when the registry value differs from productFamily; a
            // missing value also differs, giving the second title.
            string pf = RegistryHelperEx.GetMachineRegItemVal<string>(@"SOFTWARE\CALTETIX\MachineInfo", "ProductFamily");

            if (!string.IsNullOrEmpty(productFamily) && productFamily != pf)
            {
                toastTitle = "PC設定ツール-スマート充電";
            }

            LableTitle.Content = toastTitle;
        }

        /// <summary>
        /// Runs on Closed and from the buttons. The flag reset lets the next ShowWindowToast
        /// display again.
        /// </summary>
        private void SmartChargeToast_Closed(object sender, EventArgs e)
        {
            actionClose = null;
            actionOpen = null;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            CalenderService.ObjectManager.toast1WindowShow = false;
            this.Close();
        }

        /// <summary>
        /// Places the window in the bottom-right corner of the work area using its declared Width
        /// and Height. Topmost is dropped after the first render so the toast comes up in front
        /// without staying pinned over other windows.
        /// </summary>
        void Init()
        {
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            Topmost = true;
            this.ContentRendered += SmartChargeToast_ContentRendered;
        }
        private void SmartChargeToast_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }
        /// <summary>
        /// Repeats the corner placement when display settings change, so the toast follows
        /// resolution or taskbar changes.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
        }

        private void Button_Click_Open(object sender, RoutedEventArgs e)
        {
            actionOpen?.Invoke();
            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo(@"caltetix-settings:PARAM?page=battery&link=smartcharge");
            System.Diagnostics.Process.Start(si);
            this.SmartChargeToast_Closed(sender, e);
        }

        /// <summary>
        /// Closing also invokes the open action, the same one the open button calls.
        /// </summary>
        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            actionOpen?.Invoke();
            this.SmartChargeToast_Closed(sender, e);
        }
        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();
        /// <summary>
        /// Waits for a PowerMgr process in the active console session before showing: up to 60
        /// checks two seconds apart, about two minutes, and the toast is shown even if none
        /// appears. The wait does not block the calling thread.
        /// </summary>
        public async void ShowWindowToast( Action open)
        {
            if (CalenderService.ObjectManager.toast1WindowShow == false)
            {
                // Set before the wait so a second call during those two minutes is ignored.
                CalenderService.ObjectManager.toast1WindowShow = true;
                int consoleSessionId = WTSGetActiveConsoleSessionId();
                int loopCount = 60;
                bool isPowerMgr = false;

                while (loopCount>0 && !isPowerMgr)
                {
                    System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("PowerMgr");
                    foreach (System.Diagnostics.Process process in processes)
                    {
                        if (process.SessionId == consoleSessionId)
                        {
                            isPowerMgr = true;
                            break;
                        }
                    }
                    if (!isPowerMgr)
                    {
                        loopCount--;
                        await System.Threading.Tasks.Task.Delay(2000);
                    }
                }
                actionOpen = open;
                this.Show();
            }
        }
    }
}
