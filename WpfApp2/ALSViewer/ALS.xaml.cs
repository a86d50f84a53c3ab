/*
 * Shows a small confirmation dialog with one of three panels (als1, als2, als3) over another
 * top-level window that it finds by title, and records acceptance in the registry. The constructor
 * picks the title to search for, and ShowWindow sizes, centers and shows the dialog modally. A
 * shared flag in CalenderService.ObjectManager stops a second dialog while one is open, and the
 * Closed handler clears it again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WpfApp2.ALSViewer {
    public partial class ALS : Window {
        /// <summary>
        /// Bound through DataContext = this; the setter raises PropertyChanged, but the constructor
        /// writes _productName directly and so raises no event.
        /// </summary>
        public string productName {
            get { return _productName; }
            set { _productName = value;
                OnPropertyChanged("productName"); }
        }
        private string _productName { get; set; } = "LAVIEかんたん設定";
        public string productFamily = "Consumer";

        [DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern System.IntPtr SetParent(System.IntPtr hWndChild, System.IntPtr hWndNewParent);

        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        private static extern System.IntPtr EnableWindow(System.IntPtr hWndChild, bool flag);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool GetWindowRect(System.IntPtr hWnd, out RECT lpRect);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ALS()
        {
            InitializeComponent();
            String ALS_CHECK_KEY = WpfApp2.Helper.RegistryHelperEx.GetMachineRegItemVal<String>(@"SOFTWARE\CALTETIX\MachineInfo", "ProductFamily");
            // productFamily still holds its initializer here, so the title switches to the
            // alternate name whenever the registry value is missing or differs from "Consumer".
            if (!string.IsNullOrEmpty(productFamily) && productFamily != ALS_CHECK_KEY)
            {
                _productName = "PC設定ツール";
            }
            DataContext = this;
            ShowActivated = true;
            this.Closed += ALS_Closed;
        }

        private void ALS_Closed(object sender, EventArgs e) {
            // Clearing the flag lets the next ShowWindow call open the dialog again.
            CalenderService.ObjectManager.alsWindowShow = false;
        }

        //--------------------------------------------
        //------------ 位置調整------------------------
        //--------------------------------------------

        private void SetCenterWindow(IntPtr hParent)
        {
            // GetWindowRect gives the parent rectangle in device pixels, while Width, Height, Left
            // and Top are in WPF units, so sizes are scaled up and the result is scaled back down.
            DpiScale dpi = VisualTreeHelper.GetDpi(this);

            RECT r = new RECT();
            GetWindowRect(hParent, out r);

            // Example at scale 1.5 with Width 520 and a parent spanning 100 to 1300: x = 100 +
            // (1200 − 780) / 2 = 310, so Left = 310 / 1.5 ≈ 206.7.
            double x = 1.0d * r.left + (r.right - r.left - Width * dpi.DpiScaleX ) / 2;
            double y = 1.0d * r.top + (r.bottom - r.top - Height * dpi.DpiScaleY) / 2;

            Left = x/dpi.DpiScaleX;
            Top = y/dpi.DpiScaleY;
        }

        public void ShowWindow(string name)
        {
            WindowInteropHelper windowHelper = new WindowInteropHelper(this);

            // Looks up a top-level window whose title exactly matches productName. If none is
            // found, the dialog has no owner and is centered on the screen instead.
            IntPtr hWnd = FindWindow(null, productName);

            if (hWnd != IntPtr.Zero)
            {
                windowHelper.Owner = hWnd;
            }
            else
            {
                windowHelper.Owner = IntPtr.Zero;
            }

            // While the flag is set, the call does nothing at all, so a repeated request is
            // dropped rather than queued.
            if (!CalenderService.ObjectManager.alsWindowShow)
            {

                CalenderService.ObjectManager.alsWindowShow = true;

                als1.Visibility = Visibility.Hidden;
                als2.Visibility = Visibility.Hidden;
                als3.Visibility = Visibility.Hidden;

                // A name other than the three cases leaves every panel hidden and keeps the
                // previous size.
                switch (name)
                {

                    case "als1":
                        Height = 190;
                        Width = 520;
                        als1.Visibility = Visibility.Visible;
                        break;
                    case "als2":
                        Height = 140;
                        Width = 400;
                        als2.Visibility = Visibility.Visible;
                        break;
                    case "als3":
                        Height = 180;
                        Width = 510;
                        als3.Visibility = Visibility.Visible;
                        break;


                }

                if (hWnd != IntPtr.Zero)
                {
                    SetCenterWindow(hWnd);
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                // ALSの確認画面よりメインが前に来ないように修正

                if (hWnd != IntPtr.Zero)
                {
                    // The owner stays disabled until ShowDialog returns, so the user cannot
                    // interact with it while the dialog is open.
                    EnableWindow(windowHelper.Owner, false);
                    ShowDialog();
                    EnableWindow(windowHelper.Owner, true);
                }
                else
                {
                    ShowDialog();
                }
            }

        }
        private void accept1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void accept2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void accept3_Click(object sender, RoutedEventArgs e)
        {
            Close();

            // Only the als3 accept button stores the value 1 as a DWord. The other buttons just
            // close the dialog.
            WpfApp2.Helper.RegistryHelperEx.SetAlsItemVal(CalenderService.Constant.CHECK_VAL_NAME, 1, RegistryValueKind.DWord);

        }

        private void reject3_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
