/*
 * Holds the shared settings for calendar sign-in and meeting scanning: OAuth client values and
 * scopes for both providers, registry and file locations, and timing values in seconds. Several
 * fields are mutable statics rather than constants. Controller.Init replaces the scan and fill
 * intervals with values read from the registry at startup, and every later reader sees the
 * replaced value.
 */
using Microsoft.Graph;
using Microsoft.Win32;
using System;
using Google.Apis.Calendar.v3;

namespace Canlender
{
    public static  class Constant
    {
        public const string CLIENTID_LES = "YOUR_AZURE_CLIENT_ID_LES";
        public const string CLIENTID_PST = "YOUR_AZURE_CLIENT_ID_PST";
        public const string GRAPHAPIENDPOINT = "https://graph.microsoft.com/v1.0";
        public const string INSTANCE = "https://login.microsoftonline.com/common/oauth2/nativeclient";
        public const string TENANT = "YOUR_AZURE_TENANT_ID";

        /// <summary>
        /// Graph permission scopes: reading the signed-in user's profile and their calendars, with
        /// nothing that writes.
        /// </summary>
        public static string[] SCOPES = new string[] { "User.Read", "Calendars.Read" };

        public static RegistryKey MEETING_CONFIG_ROOT = Registry.LocalMachine;
        public const string NEC_MEETING_CONFIG = @"Software\NEC\Pro\Meeting\";
        public const string SEARCH_MEETING_INTERVAL = "SearchMeetingInterval";

        //检查间隔
        public const int TIMER_FILECHECK_INTERVAL = 5000;

        public readonly static string MEETING_TOKEN_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\outlook\token.bin";
        public readonly static string MEETING_TOKEN_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\outlook";
        public static string MEETING_CONFIG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\B3CD3740.60659E33F4E8_md25j3s46526j\LocalState\setting\MeetingSolutionSetting.xml";
        public const string APPNAME_LES = "LAVIEかんたん設定";
        public const string APPNAME_PST = "PC設定ツール";

        public const string G_CLIENTID_PST = "YOUR_GOOGLE_CLIENT_ID_PST";
        public const string G_CLIENTS_SECRECT_PST = "YOUR_GOOGLE_CLIENT_SECRET_PST";

        public const string G_CLIENTID_LES = "YOUR_GOOGLE_CLIENT_ID_LES";
        public const string G_CLIENTS_SECRECT_LES = "YOUR_GOOGLE_CLIENT_SECRET_LES";


        /// <summary>
        /// Read-only Calendar API scope, passed to GoogleWebAuthorizationBroker by GCalender.Login.
        /// </summary>
        public static string[] G_SCOPES = new[] { CalendarService.Scope.CalendarReadonly };


        /// <summary>
        /// Seconds between meeting scans. Controller.Init overwrites it from the scanInterval
        /// registry value, and GCalender copies it into its timer only once, when that type is
        /// first initialised.
        /// </summary>
        public static int SCAN_INTERVAL = 900;

        public static string SCAN_INTERVAL_NAME = "scanInterval";

        public static string FIXED_INTERVAL_NAME = "fixedeInterval";

        public static string AC_COUNT_NAME = "acCount";
        public static string DC_COUNT_NAME = "dcCount";

        public static string DC_RATE_NAME = "dcRate";

        public static float METTING_RATE = 0.5f;

        public static int HIGHT_DC_METTING = 7200; // 2 * 60 * 60;
        public static int LOW_DC_METTING = 10800; // 3 * 60 * 60;

        public static int FILL_METTING_INTERVAL = 7200;

        /// <summary>
        /// Seconds a meeting must have been running before MeetingData.isOverMinutes turns true;
        /// 900 means 15 minutes.
        /// </summary>
        public static int CHECK_INTERVAL = 900;

        /// <summary>
        /// Registry key for the interval settings, the acCount and dcCount counters, and the "type"
        /// value that tells Init which calendar to start next time.
        /// </summary>
        public static string CALENDER_REG_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\NEC\NPSpeed\Calender";

        public static string NEC_MACHINE_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\NEC\MachineInfo";
        public static string NEC_MACHINE_NAME = "ProductFamily";

    }
}
