using CalenderService;
using System.IO;
using System.Windows;

namespace WpfApp2
{
    /// <summary>
    /// The agent has no main window: it sets the calendar and the network recording going and stays up until it is
    /// shut down.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Directory.CreateDirectory(Constant.DATABASE_PATH);
            ObjectManager.GetControllerInstance().Init();
            ObjectManager.GetNetWorkSqlLiteInstance().Init();
        }
    }
}
