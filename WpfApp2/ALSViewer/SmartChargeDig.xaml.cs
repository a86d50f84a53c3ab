using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// SmartChargeDig.xaml 的交互逻辑
    /// </summary>
    public partial class SmartChargeDig : Window
    {
        public Action smartAction;
        public SmartChargeDig()
        {
            InitializeComponent();
            this.Topmost = true;

            Closed += SmartChargeDig_Closed;
        }

        /// <summary>
        /// Clears the shared flag so the next ShowWindow call can display a dialog again; every
        /// close path, including the buttons, ends here.
        /// </summary>
        private void SmartChargeDig_Closed(object sender, EventArgs e)
        {
            CalenderService.ObjectManager.smartchargeWindowShow = false;
        }

        /// <summary>
        /// Shows at most one variant at a time: if the shared flag says a dialog is already up, the
        /// call does nothing, not even replacing the stored action's effect on screen. All seven
        /// panels are hidden first so only the chosen one is visible; an unknown name shows an
        /// empty window at its default size.
        /// </summary>
        public void ShowWindow(string name,Action action)
        {
            // Stored before the flag check, so a call rejected because a dialog is open still
            // replaces the action the open dialog's accept will run.
            smartAction = action;

            if (CalenderService.ObjectManager.smartchargeWindowShow == false)
            {
                CalenderService.ObjectManager.smartchargeWindowShow = true;
                smart1.Visibility = Visibility.Hidden;
                smart2.Visibility = Visibility.Hidden;
                smart3.Visibility = Visibility.Hidden;
                smart4.Visibility = Visibility.Hidden;
                smart5.Visibility = Visibility.Hidden;
                smart6.Visibility = Visibility.Hidden;
                smart7.Visibility = Visibility.Hidden;
                switch (name)
                {
                    case "smart1":
                        Height = 160;
                        Width = 410;
                        smart1.Visibility = Visibility.Visible;
                        break;
                    case "smart2":
                        Height = 160;
                        Width = 440;
                        smart2.Visibility = Visibility.Visible;
                        break;
                    case "smart3":
                        Height = 160;
                        Width = 420;
                        smart3.Visibility = Visibility.Visible;
                        break;
                    case "smart4":
                        Height = 160;
                        Width = 370;
                        smart4.Visibility = Visibility.Visible;
                        break;
                    case "smart5":
                        Height = 240;
                        Width = 480;
                        smart5.Visibility = Visibility.Visible;
                        break;
                    case "smart6":
                        Height = 200;
                        Width = 540;
                        smart6.Visibility = Visibility.Visible;
                        break;
                    case "smart7":
                        Height = 160;
                        Width = 540;
                        smart7.Visibility = Visibility.Visible;
                        break;
                }

                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Show();
            }
        }

        /// <summary>
        /// Used by the first variant's accept; runs the caller's action, if any, before closing.
        /// </summary>
        private void accept_Click(object sender, RoutedEventArgs e)
        {
            if (smartAction != null)
            {
                smartAction();
            }
            this.Close();
        }

        private void reject_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void accept2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void accept3_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void accept4_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void reject5_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The fifth variant's accept also runs the caller's action; its other accepts only close.
        /// </summary>
        private void accept5_Click(object sender, RoutedEventArgs e)
        {
            if (smartAction != null)
            {
                smartAction();
            }
            this.Close();
        }

        /// <summary>
        /// Opens the settings page through its URI scheme rather than running the stored action.
        /// </summary>
        private void accept6_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo("caltetix-settings:PARAM?page=battery&link=smartcharge");
            System.Diagnostics.Process.Start(si);
            this.Close();
        }

        private void reject6_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void accept7_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
