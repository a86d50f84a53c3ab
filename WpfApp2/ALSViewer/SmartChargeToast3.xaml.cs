using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using WpfApp2.Helper;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// SmartChargeToast3.xaml 的交互逻辑
    /// </summary>
    public partial class SmartChargeToast3 : Window
    {
        Action actionClose;
        Action actionOpen;
        public string toastTitle = "LAVIEかんたん設定-スマート充電";
        public string productFamily = "Consumer";
        /// <summary>
        /// Single-button toast; title chosen from the registry family like the other toasts.
        /// </summary>
        public SmartChargeToast3()
        {
            InitializeComponent();
            this.Closed += SmartChargeToast3_Closed;
            Init();
            actionOpen = null;
            actionClose = null;

            string pf = RegistryHelperEx.GetMachineRegItemVal<string>(@"SOFTWARE\CALTETIX\MachineInfo", "ProductFamily");

            if (!string.IsNullOrEmpty(productFamily) && productFamily != pf)
            {
                toastTitle = "PC設定ツール-スマート充電";
            }

            LableTitle.Content = toastTitle;
        }

        /// <summary>
        /// Resets the toast3 flag so the toast can be shown again.
        /// </summary>
        private void SmartChargeToast3_Closed(object sender, EventArgs e)
        {
            actionClose = null;
            actionOpen = null;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            CalenderService.ObjectManager.toast3WindowShow = false;
            this.Close();
        }

        void Init()
        {
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            Topmost = true;
            this.ContentRendered += SmartChargeToast3_ContentRendered;
        }
        private void SmartChargeToast3_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
        }

        private void Button_Click_Open(object sender, RoutedEventArgs e)
        {
            if (actionOpen != null)
            {
                actionOpen();
            }
            this.SmartChargeToast3_Closed(sender, e);
        }
           
        /// <summary>
        /// Ignored while the toast3 flag is set; otherwise stores the open action and shows at
        /// once, with no process wait.
        /// </summary>
        public void ShowWindowToast( Action open)
        {
            if (CalenderService.ObjectManager.toast3WindowShow == false)
            {
                CalenderService.ObjectManager.toast3WindowShow = true;
                actionOpen = open;

                this.Show();
            }
        }
    }
}
