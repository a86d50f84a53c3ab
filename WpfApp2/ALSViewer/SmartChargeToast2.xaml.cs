using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using WpfApp2.Helper;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// SmartChargeToast2.xaml 的交互逻辑
    /// </summary>
    public partial class SmartChargeToast2 : Window
    {
        public string toastTitle = "LAVIEかんたん設定-スマート充電";
        public string productFamily = "Consumer";
        Action actionClose;
        Action actionOpen;
        /// <summary>
        /// Title rule matches the other toasts: the second title unless the registry family equals
        /// productFamily.
        /// </summary>
        public SmartChargeToast2()
        {
            InitializeComponent();
            this.Closed += SmartChargeToast2_Closed;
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
        /// Clears both actions and the toast2 flag, allowing the next ShowWindowToast call.
        /// </summary>
        private void SmartChargeToast2_Closed(object sender, EventArgs e)
        {
            actionClose = null;
            actionOpen = null;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            CalenderService.ObjectManager.toast2WindowShow = false;
            this.Close();
        }

        void Init()
        {
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            Topmost = true;
            this.ContentRendered += SmartChargeToast2_ContentRendered;
        }
        private void SmartChargeToast2_ContentRendered(object sender, EventArgs e)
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
            this.SmartChargeToast2_Closed(sender, e);
        }

        /// <summary>
        /// Unlike the first toast, closing runs the separate close action.
        /// </summary>
        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            if(actionClose!=null)
            {
                actionClose();
            }
            this.SmartChargeToast2_Closed(sender, e);
        }

        /// <summary>
        /// type selects one of three mode panels and its picture: 1, 2 or 3. Any other value leaves
        /// all panels hidden and the picture unchanged, but the toast still shows. The picture
        /// paths are relative.
        /// </summary>
        public void ShowWindowToast(int type, Action open, Action close)
        {
            if (CalenderService.ObjectManager.toast2WindowShow == false)
            {
                CalenderService.ObjectManager.toast2WindowShow = true;
                actionOpen = open;
                actionClose = close;

                mode_morning_charge.Visibility = Visibility.Hidden;
                mode_morning_night_charge.Visibility = Visibility.Hidden;
                mode_always_charge.Visibility = Visibility.Hidden;
                switch (type)
                {
                    case 1:
                        mode_morning_charge.Visibility = Visibility.Visible;
                        photo.Source = new BitmapImage(new Uri(@"./picture/8_100.png", UriKind.Relative));
                        break;
                    case 2:
                        mode_morning_night_charge.Visibility = Visibility.Visible;
                        photo.Source = new BitmapImage(new Uri(@"./picture/18_100.png", UriKind.Relative));
                        break;
                    case 3:
                        mode_always_charge.Visibility = Visibility.Visible;
                        photo.Source = new BitmapImage(new Uri(@"./picture/100.png", UriKind.Relative));
                        break;
                }

                this.Show();
            }
        }
    }
}
