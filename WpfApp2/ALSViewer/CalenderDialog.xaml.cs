using System.Windows;
using System.Windows.Controls;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// CalenderDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CalenderDialog : Window
    {
        /// <summary>
        /// Dialog with a single accept button that only closes it; it stays above other windows and
        /// opens centred.
        /// </summary>
        public CalenderDialog()
        {
            InitializeComponent();
            this.Topmost = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void accept_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
