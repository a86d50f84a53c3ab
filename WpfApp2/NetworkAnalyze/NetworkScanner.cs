/*
 * Periodically records which network the machine is on and feeds that history into a charging-mode
 * analysis kept in the registry and a network data store. Init seeds registry values and starts
 * three independent timers: Scan stores one sample per tick, DataAnalyze reruns the analysis once
 * per new date, and LanDetect publishes the current network as JSON in the registry. Scan also
 * recomputes _launchDay from the stored first-launch date, which HasEnoughData reads and which
 * spaces out the smart-charge reminder toasts. Nothing runs until Init is called.
 */
using CalenderService;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using SimpleWifi;
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using WpfApp2.ALSViewer;
using WpfApp2.Helper;
using Timer = System.Timers.Timer;

namespace WpfApp2
{
    namespace NetworkAnalyze
    {
        public class NetworkScanner
        {
            /// <summary>
            /// Whole days since first launch; stays 0 until Scan has parsed the stored first-launch
            /// date.
            /// </summary>
            int _launchDay = 0;
            private Timer scanTimer = null;
            private Timer lanDetectTimer = null;
            private Timer dataAnalyzeTimer = null;

            private string lastSSid = string.Empty;

            /// <summary>
            /// One SimpleWifi client, reused by every GetNetSsid call from any timer.
            /// </summary>
            private Wifi wifi = new Wifi();

            public void Init()
            {
                // The three intervals are in seconds; for example, a value of 300 becomes a 300000
                // ms timer below.
                var net_interval = ObjectManager.GeSmartchargeConfigInstance().network_scan_intevel;
                var data_interval = ObjectManager.GeSmartchargeConfigInstance().data_analyze_intevel;
                var wlan_interval = ObjectManager.GeSmartchargeConfigInstance().wifi_scan_intevel;

                // The first launch is stored once, as an invariant-culture "F" string, which
                // UpdateBaseData later parses to count elapsed days.
                var launchdate = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH, Constant.FIRST_LAUNCH_NAME);
                if (launchdate == null)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.FIRST_LAUNCH_NAME, DateTime.Now.ToString("F", CultureInfo.InvariantCulture), RegistryValueKind.String);
                }

                // A read of 0 is written back as a DWord 0; a nonzero stored value is left
                // unchanged.
                var weektype = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.DAY_WEEK_NAME);
                if (weektype == 0)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.DAY_WEEK_NAME, 0, RegistryValueKind.DWord);
                }

                var openedval = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.OPENED_NAME);
                if (openedval == 0)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.OPENED_NAME, 0, RegistryValueKind.DWord);
                }
                var notificationState = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.NOTIFICATION_SATE);
                if (notificationState == 0)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.NOTIFICATION_SATE, 0, RegistryValueKind.DWord);
                }

                // System.Timers.Timer raises Elapsed on thread-pool threads and repeats by
                // default, so the three handlers can run concurrently with each other and with the
                // direct calls below. A zero or negative configured interval makes the constructor
                // throw.
                scanTimer = new Timer(TimeSpan.FromSeconds(net_interval).TotalMilliseconds);
                scanTimer.Elapsed += Scan;
                scanTimer.Start();

                lanDetectTimer = new Timer(TimeSpan.FromSeconds(wlan_interval).TotalMilliseconds);
                lanDetectTimer.Elapsed += LanDetect;
                lanDetectTimer.Start();

                dataAnalyzeTimer = new Timer(TimeSpan.FromSeconds(data_interval).TotalMilliseconds);
                dataAnalyzeTimer.Elapsed += DataAnalyze;
                dataAnalyzeTimer.Start();

                // DataAnalyze and Scan run once immediately rather than waiting a full interval;
                // LanDetect first runs only when its timer elapses.
                DataAnalyze(null, null);
                Scan(null, null);
            }

            /// <summary>
            /// Reruns the analysis only when the store reports a new date, so most ticks only log
            /// and refresh the setting. Any exception is logged by message alone and does not stop
            /// the timer.
            /// </summary>
            private void DataAnalyze(object sender, ElapsedEventArgs e)
            {
                try
                {
                    var now = DateTime.Now;
                    var newDate = ObjectManager.GetNetWorkSqlLiteInstance().isNewDate(now);
                    LogUtil.Logger.Info($"NetworkScanner.DataAnalyze NewDate: {newDate}");
                    if (newDate)
                    {
                        // The order is week maxima, then all-day maxima, then user-mode inference,
                        // followed by recording the active time.
                        ObjectManager.GetNetWorkSqlLiteInstance().RetriveNetDataAndAnalyzeWeekMax();
                        ObjectManager.GetNetWorkSqlLiteInstance().RetriveNetDataAndAnalyzeAllDayMax();
                        ObjectManager.GetNetWorkSqlLiteInstance().InferUserModeMax();
                        SmartChargeHelper.SetActiveTime();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("NetworkScanner.DataAnalyze Has An Exception: " + ex.Message);
                }
                finally
                {
                    // In finally, so the user mode is turned into a setting on every tick,
                    // including when no new date was seen or the analysis threw.
                    SmartChargeHelper.TramsformUserModeToSetting();
                }
            }

            public bool HasEnoughData()
            {
                // Strictly more than 21 whole days: day 21 gives false and day 22 gives true. The
                // value is only as current as the last Scan.
                return _launchDay > 21;
            }

            public int GetUserModel()
            {
                // The value is read from the USER_MODE subkey under the smart-charge path, and 0
                // is reported as 1. For example, a stored 3 returns 3 and a stored 0 returns 1.
                int userModel = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH + "\\" + Constant.USER_MODE, Constant.USER_MODE);
                return userModel == 0 ? 1 : userModel;

            }

            public string GetUserModelWeeks()
            {
                // Also read from the USER_MODE subkey; a missing string yields an empty string
                // instead of null.
                string weeks = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + "\\" + Constant.USER_MODE, "weeks");
                return weeks == null ? string.Empty : weeks;
            }

            /// <summary>
            /// One sampling tick. Old rows are purged and the launch-day/toast check runs before
            /// the network lookup, so both still happen when no network name is found.
            /// </summary>
            private void Scan(object sender, ElapsedEventArgs e)
            {
                try
                {
                    ObjectManager.GetNetWorkSqlLiteInstance().DeleteOverTimeData();
                    UpdateBaseData();

                    string net_ssid = GetNetSsid();
                    if (net_ssid == string.Empty)
                    {
                        LogUtil.Logger.Info("NetworkScanner.Scan Can not Get NetId");
                        return;
                    }
                    // The sample is keyed by the stored network's id, looked up by name.
                    Network network = ObjectManager.GetNetWorkSqlLiteInstance().RetriveFromNetWork(net_ssid);

                    // Only Offline counts as battery (0); Online and Unknown both record 1.
                    int acState = System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Offline ? 0 : 1;
                    DateTime dt = DateTime.Now;
                    // Each sample is one half-hour slot with a count of 1. For example, Sunday
                    // 14:45 gives week 0, hour 14, half 1, and 14:10 would give half 0.
                    NetworkData networkData = new NetworkData()
                    {
                        netId = network.id,
                        recordDate = dt,
                        ac = acState,
                        week = (int)dt.DayOfWeek,
                        hour = dt.Hour,
                        half = dt.Minute < 30 ? 0 : 1,
                        originalCount = 1,
                        meeting = ObjectManager.GetControllerInstance().isInNormalMeeting() ? 1 : 0,
                    };

                    ObjectManager.GetNetWorkSqlLiteInstance().InsertNetworkData(networkData);
                    // The meeting rate is recomputed after every inserted sample.
                    ObjectManager.GetNetWorkSqlLiteInstance().UpdateMeetingRate();
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("NetworkScanner.Scan Has An Exception: " + ex.Message);
                }
            }

            /// <summary>
            /// Publishes the current network under the registry item "network", in a shape chosen
            /// by the stepType value.
            /// </summary>
            private void LanDetect(object sender, ElapsedEventArgs e)
            {
                try
                {
                    string net_ssid = GetNetSsid();
                    if (!string.IsNullOrEmpty(net_ssid))
                    {
                        // stepType 1 stores the whole network record, 2 stores its weekly
                        // classification, and 0 stores "{}". Any other value writes nothing, so
                        // the previous JSON remains.
                        var type = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH + "\\" + Constant.USER_MODE, "stepType");
                        var network = ObjectManager.GetNetWorkSqlLiteInstance().RetriveFromNetWork(net_ssid);
                        if (type == 1)
                        {
                            RegistryHelperEx.SetMachineSmartChargeItemValEx("network", "network", JsonConvert.SerializeObject(network), RegistryValueKind.String);
                        }
                        else if (type == 2)
                        {
                            // The weekly record is looked up by network id; when none exists, "{}"
                            // is written, the same as type 0.
                            var netOfWeek = ObjectManager.GetNetWorkSqlLiteInstance().RetriveFromNetWorkOfWeekByNetid(network.id);
                            if (netOfWeek != null)
                            {
                                var data = new
                                {
                                    ssid = network.ssid,
                                    idType = netOfWeek._weekTypes.idType,
                                    dayType = netOfWeek._weekTypes.dayType
                                };
                                RegistryHelperEx.SetMachineSmartChargeItemValEx("network", "network", JsonConvert.SerializeObject(data), RegistryValueKind.String);
                            }
                            else
                            {
                                RegistryHelperEx.SetMachineSmartChargeItemValEx("network", "network", JsonConvert.SerializeObject(new { }), RegistryValueKind.String);
                            }
                        }
                        else if (type == 0)
                        {
                            RegistryHelperEx.SetMachineSmartChargeItemValEx("network", "network", JsonConvert.SerializeObject(new { }), RegistryValueKind.String);
                        }
                        lastSSid = net_ssid;
                    }
                    else
                    {
                        // No network name writes an empty string, which is distinct from the "{}"
                        // written when a network is known but has no data.
                        RegistryHelperEx.SetMachineSmartChargeItemValEx("network", "network", string.Empty, RegistryValueKind.String);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("NetworkScanner.LanDetect Has An Exception: " + ex.Message);
                }
            }

            /// <summary>
            /// Returns the connected Wi-Fi name, or else a connection-profile name, or an empty
            /// string when no network is available.
            /// </summary>
            private string GetNetSsid()
            {
                string name = string.Empty;
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    // Access points are sorted strongest first, and the loop stops at the first
                    // one marked connected.
                    var accessPoints = wifi.GetAccessPoints().OrderByDescending(ap => ap.SignalStrength);
                    foreach (AccessPoint accessPoint in accessPoints)
                    {
                        if (accessPoint.IsConnected)
                        {
                            name = accessPoint.Name;
                            break;
                        }
                    }

                    if (name == string.Empty)
                    {
                        // Fallback when no connected Wi-Fi was found, such as on a wired link: the
                        // WMI MSFT_NetConnectionProfile class in root\StandardCimv2 is queried,
                        // and the first profile's Name is taken as returned.
                        System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("root\\StandardCimv2", "SELECT Name FROM MSFT_NetConnectionProfile");
                        System.Management.ManagementObjectCollection nProfiles = searcher.Get();
                        foreach (System.Management.ManagementObject nProfile in nProfiles)
                        {
                            name = nProfile["Name"].ToString();
                            break;
                        }
                        nProfiles.Dispose();
                        searcher.Dispose();
                    }

                }
                return name;
            }

            /// <summary>
            /// Refreshes _launchDay and drives the reminder logic; when no first-launch date is
            /// stored, both are skipped and _launchDay keeps its old value.
            /// </summary>
            private void UpdateBaseData()
            {
                var launchdate = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH, Constant.FIRST_LAUNCH_NAME);
                if (launchdate != null)
                {
                    // Whole days elapsed since the first launch. The "F" string is written in the
                    // invariant culture; an older one in the current culture still parses, and one
                    // that parses in neither is written anew from now.
                    DateTime firstLaunch;
                    if (!DateTime.TryParse(launchdate, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstLaunch) && !DateTime.TryParse(launchdate, out firstLaunch))
                    {
                        firstLaunch = DateTime.Now;
                        RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.FIRST_LAUNCH_NAME, firstLaunch.ToString("F", CultureInfo.InvariantCulture), RegistryValueKind.String);
                    }
                    // Days truncates, so 10 days and 23 hours since first launch gives 10.
                    _launchDay = DateTime.Now.Subtract(firstLaunch).Days;
                    // The switch-state check and its toasts only happen on capable machines.
                    if (SmartChargeHelper.IsSmartChargeCapable()) DetectSmartChargeSwitchState(_launchDay);
                }
            }

            /// <summary>
            /// While smart charge stays off and has never been seen on, a toast is shown at growing
            /// day counts, with the stage kept in NOTIFICATION_SATE.
            /// </summary>
            private void DetectSmartChargeSwitchState(int launchDay)
            {

                bool isSmartChargeOpen = SmartChargeHelper.IsSmartChargeOpen();
                if (isSmartChargeOpen)
                {
                    // Once smart charge is seen on, OPENED_NAME becomes 1; this method shows no
                    // toast after that, even if it is switched off again.
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.OPENED_NAME, 1, RegistryValueKind.DWord);
                }
                else
                {
                    var openedval = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.OPENED_NAME);
                    if (openedval == 0)
                    {
                        var state = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.NOTIFICATION_SATE);

                        if (state == 0)
                        {
                            if (launchDay >= 21)
                            {
                                // Scan runs on a timer thread, so the toast is created through the
                                // WPF dispatcher. The stage only advances inside the callback
                                // handed to ShowWindowToast, so each Scan past the threshold
                                // queues another toast until that callback has run.
                                Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    new SmartChargeToast().ShowWindowToast(() =>
                                    {
                                        RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.NOTIFICATION_SATE, 1, RegistryValueKind.DWord);
                                    }
                                    );
                                });
                            }
                        }
                        else if (state == 1)
                        {
                            if (launchDay >= 42)
                            {
                                Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    new SmartChargeToast().ShowWindowToast(() =>
                                    {
                                        RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.NOTIFICATION_SATE, 2, RegistryValueKind.DWord);
                                    }
                                    );
                                });

                            }

                        }
                        else
                        {
                            // Every state other than 0 or 1 takes this branch: stage 2 waits until
                            // day 132, stage 3 until day 222, and each later stage another 90
                            // days.
                            var gap = (state - 1) * 90 + 42;
                            if (launchDay >= gap)
                            {
                                Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    new SmartChargeToast().ShowWindowToast(() =>
                                    {
                                        RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.NOTIFICATION_SATE, state + 1, RegistryValueKind.DWord);
                                    }
                                    );
                                });

                            }
                        }
                    }
                }
            }
        }
    }
}
