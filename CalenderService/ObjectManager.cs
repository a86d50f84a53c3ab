using Canlender;
using WpfApp2.NetworkAnalyze;
using WpfApp2.NetworkConfig;
using WpfApp2.SmartCharge;

namespace CalenderService
{
    /// <summary>
    /// Holds the one instance of each part the agent shares, and the flags that keep each window to one at a time.
    /// </summary>
    public class ObjectManager
    {
        public static bool alsWindowShow = false;
        public static bool smartchargeWindowShow = false;
        public static bool toast1WindowShow = false;
        public static bool toast2WindowShow = false;
        public static bool toast3WindowShow = false;

        private static readonly Controller controller = new Controller();
        private static readonly NetWorkSqlLite netWorkSqlLite = new NetWorkSqlLite();
        private static readonly NetworkScanner networkScanner = new NetworkScanner();
        private static readonly SmartchargeConfig smartchargeConfig = new SmartchargeConfig();
        private static readonly KeyboardHook keyboardHook = new KeyboardHook();

        public static Controller GetControllerInstance()
        {
            return controller;
        }

        public static NetWorkSqlLite GetNetWorkSqlLiteInstance()
        {
            return netWorkSqlLite;
        }

        public static NetworkScanner GetNetworkScannerInstance()
        {
            return networkScanner;
        }

        public static SmartchargeConfig GeSmartchargeConfigInstance()
        {
            return smartchargeConfig;
        }

        public static KeyboardHook GetKeyboardHookInstance()
        {
            return keyboardHook;
        }
    }
}
