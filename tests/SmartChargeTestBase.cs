using CalenderService;
using Microsoft.Win32;
using System;
using System.IO;
using WpfApp2.Helper;

namespace WpfApp2.Tests
{
    /// <summary>
    /// What the smart-charge tests share. The static constructor points the network database at a new temporary
    /// folder (removed when the tests end) before anything loads ObjectManager or NetWorkSqlLite, then starts as
    /// the program does (NetWorkSqlLite.Init), with network detection ticking every second. Each test starts and
    /// ends with the smart-charge registry keys removed.
    /// </summary>
    public abstract class SmartChargeTestBase : IDisposable
    {
        protected const string UserModeKey = Constant.SMARTCHARGE_PATH + @"\userMode";
        protected const string SettingKey = Constant.SMARTCHARGE_PATH + @"\setting";
        protected static readonly string AccessPoints = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accesspoints.json");

        static SmartChargeTestBase()
        {
            Constant.DATABASE_PATH = Path.Combine(Path.GetTempPath(), "WpfApp2Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Constant.DATABASE_PATH);
            File.Delete(AccessPoints);
            ObjectManager.GeSmartchargeConfigInstance().wifi_scan_intevel = 1;
            ObjectManager.GetNetWorkSqlLiteInstance().Init();
            EventHandler remove = (s, e) =>
            {
                try
                {
                    Directory.Delete(Constant.DATABASE_PATH, true);
                }
                catch (IOException)
                {
                }
            };
            AppDomain.CurrentDomain.DomainUnload += remove;
            AppDomain.CurrentDomain.ProcessExit += remove;
        }

        /// <summary>
        /// Runs the static constructor; the calendar tests call it too, as they load ObjectManager.
        /// </summary>
        public static void Prepare()
        {
        }

        protected SmartChargeTestBase()
        {
            Clean();
        }

        public virtual void Dispose()
        {
            Clean();
        }

        private static void Clean()
        {
            foreach (var key in new[] { Constant.SMARTCHARGE_PATH, SmartChargeHelper.SmartChargeRegPath, Constant.ALS_REG_PATH,
                Constant.WORKTYPE_REG_PATH, Constant.CALENDER_REG_PATH })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        protected static object Value(string key, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k?.GetValue(name);
            }
        }

        protected static void Set(string key, string name, object value)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value);
            }
        }

        /// <summary>
        /// Smart charge available, switched on and in auto mode, as the settings app stores it.
        /// </summary>
        protected static void SetCapable(int auto = 1)
        {
            Set(SmartChargeHelper.SmartChargeRegPath, "SmartChargeFunction", 1);
            Set(SmartChargeHelper.SmartChargeRegPath, "SmartChargeOpen", 1);
            Set(SmartChargeHelper.SmartChargeRegPath, "AutoModeSmartCharge", auto);
        }
    }
}
