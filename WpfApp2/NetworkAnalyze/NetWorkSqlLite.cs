/*
 * Stores network observations in a local SQLite database and analyzes them to infer charging user
 * modes per day and per weekday. Every method opens its own connection to one database path,
 * disposes it before returning, and logs failures instead of rethrowing them. Init creates the
 * tables. The two analysis passes filter recent NetworkData rows, classify networks through
 * NetworkHelper, and save that classification and a temporary mode. InferUserModeMax then combines
 * the stored modes. The passes share two pieces of state: the static currentWeek, set by the
 * weekly pass, and attenutionWeeks, filled by the all-day pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.IO.Compression;
using System.Linq.Expressions;
using SQLite;
using CalenderService;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using WpfApp2.Helper;
using Vanara.PInvoke;
using Microsoft.Win32;

namespace WpfApp2.NetworkAnalyze
{
    /// <summary>
    /// attenutionWeeks is the only per-instance state. The all-day analysis and InferUserModeMax
    /// must run on the same instance for the weekday totals to reach the inference.
    /// </summary>
    public class NetWorkSqlLite
    {
        /// <summary>
        /// Holds seven per-weekday sums built by CountAttenutionCountWeek. It stays empty until
        /// that method first runs, and in that case InferUserModeMax passes an empty list to
        /// HandleUserModeWeekMax.
        /// </summary>
        private List<double> attenutionWeeks = new List<double>();
        /// <summary>
        /// Every method on every instance opens the same database file, built from two constants.
        /// </summary>
        private static string dbPath = Path.Combine(
            Constant.DATABASE_PATH, Constant.DATABASE_NAME);

        /// <summary>
        /// Starts as today's DayOfWeek, 0 for Sunday through 6 for Saturday.
        /// RetriveNetDataAndAnalyzeWeekMax overwrites it before calling SaveNetworkWeekMax, which
        /// stamps this value into each WeekType it writes.
        /// </summary>
        public static int currentWeek = (int)(DateTime.Now.DayOfWeek);

        /// <summary>
        /// Each of the five tables is created only when GetTableInfo returns no columns for it, so
        /// repeated calls keep existing data. The network scanner is initialized inside the same
        /// try block, so a failure while creating tables skips the scanner setup and is only
        /// logged.
        /// </summary>
        public void Init()
        {
            try
            {
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    var table = conn.GetTableInfo("Network").Any();
                    if (!table)
                    {
                        conn.CreateTable<Network>();
                    }

                    table = conn.GetTableInfo("NetworkOfWeek").Any();
                    if (!table)
                    {
                        conn.CreateTable<NetworkOfWeek>();
                    }

                    table = conn.GetTableInfo("NetworkData").Any();
                    if (!table)
                    {
                        conn.CreateTable<NetworkData>();
                    }

                    table = conn.GetTableInfo("TemporaryUserMode").Any();
                    if (!table)
                    {
                        conn.CreateTable<TemporaryUserMode>();
                    }

                    table = conn.GetTableInfo("TemporaryUserModeOfWeek").Any();
                    if (!table)
                    {
                        conn.CreateTable<TemporaryUserModeOfWeek>();
                    }

                    var networkScanner = ObjectManager.GetNetworkScannerInstance();
                    networkScanner.Init();
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.CreateSqlDb Has An Exception.");
            }
        }

        /// <summary>
        /// Looks up a Network row by ssid and creates one if none exists. A new row is stamped with
        /// the current time, and a matching NetworkOfWeek row is inserted using data.id as read
        /// after the first insert, so each new network also gets a weekly row. Returns null if the
        /// failure comes before data is assigned. A failure after the first insert still returns
        /// the new Network.
        /// </summary>
        public Network RetriveFromNetWork(string ssid)
        {
            var recordDate = DateTime.Now;
            Network data = null;
            try
            {
                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    var found = conn.Table<Network>().Where(v => v.ssid == ssid).FirstOrDefault();

                    if (found == null)
                    {
                        data = new Network()
                        {
                            ssid = ssid,
                            recordDate = recordDate
                        };
                        conn.Insert(data);
                        var weeksOfNetwork = new NetworkOfWeek() { netId = data.id };
                        conn.Insert(weeksOfNetwork);
                    }
                    else
                    {
                        data = found;
                    }
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.RetriveTargetDateFromNetWork Has An Exception: " + e.Message);
            }

            return data;
        }

        /// <summary>
        /// Returns the first NetworkOfWeek row whose netId matches, or null when there is no such
        /// row or the query fails.
        /// </summary>
        public NetworkOfWeek RetriveFromNetWorkOfWeekByNetid(int netId)
        {
            NetworkOfWeek data = null;
            try
            {
                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    data = conn.Table<NetworkOfWeek>().Where(v => v.netId == netId).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.RetriveTargetDateFromNetWork Has An Exception: " + e.Message);
            }

            return data;
        }

        /// <summary>
        /// Skips the insert when the newest stored row has the same calendar date, hour and half as
        /// the new row, so a second sample for one half-hour slot is dropped. Only that one row is
        /// compared, so a repeat of an older slot is still inserted.
        /// </summary>
        public void InsertNetworkData(NetworkData networkData)
        {
            try
            {
                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    // LastOrDefault enumerates the table query and keeps its final row. On an
                    // empty table it returns null, and the new row is inserted.
                    var lastRecord = conn.Table<NetworkData>().LastOrDefault();
                    if (lastRecord != null)
                    {
                        if (lastRecord.recordDate.Date == networkData.recordDate.Date
                            && lastRecord.hour == networkData.hour && lastRecord.half == networkData.half)
                        {
                            LogUtil.Logger.Info("InsertNetworkData Don;y Record Repeat Data");
                            return;
                        }
                    }

                    conn.Insert(networkData);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.InsertNetworkData Has An Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns false only when the latest TemporaryUserMode row, ordered by recodeDate (the
        /// time the row was written, not inferDate), falls on the same calendar day as date.
        /// </summary>
        public bool isNewDate(DateTime date)
        {
            TemporaryUserMode temporaryMode = null;
            try
            {
                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    // On an empty table Last throws, and the catch turns that into true, so an
                    // empty table counts as a new date. Any other failure also returns true.
                    temporaryMode = conn.Table<TemporaryUserMode>().ToList().OrderBy(v => v.recodeDate.Date).Last();
                    if (temporaryMode != null && temporaryMode.recodeDate.Date == date.Date)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                return true;
            }
        }

        /// <summary>
        /// The weekly pass analyzes recent records for one weekday. It saves a per-network result
        /// in NetworkOfWeek and, when smart charging is supported, a TemporaryUserModeOfWeek row.
        /// The steps run in a fixed order: load, filter, classify through NetworkHelper, save the
        /// classification, then infer and store the temporary mode. Any exception ends the pass at
        /// the catch, including the one thrown when no Network rows exist. The finally block always
        /// logs the end.
        /// </summary>
        public void RetriveNetDataAndAnalyzeWeekMax()
        {
            try
            {
                LogUtil.Logger.Info("====== RetriveNetDataAndAnalyzeWeekMax Start! ======");
                List<NetworkData> allRecords = null;
                List<NetworkData> weekdayRecords = null;
                List<Network> allNetDatas = null;
                var resultsList = new List<NetworkResultMax>();

                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    // The window starts c_expired_db_delete days before now and stops before
                    // today, so today's partial data is never analyzed. Example: with 90 on a
                    // Monday, the window covers the 90 dates ending on Sunday. The whole table is
                    // loaded by ToList and then filtered in memory.
                    var current = DateTime.Now.AddDays(-ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete);
                    allRecords = conn.Table<NetworkData>().ToList()
                        .Where(v => v.recordDate.Date >= current.Date && v.recordDate.Date < DateTime.Now.Date)
                        .OrderBy(v => v.recordDate).ThenBy(x => x.hour).ToList();
                    allNetDatas = conn.Table<Network>().ToList();
                }
                // The weekday to analyze is the week value of the newest record in the window.
                // With no records it falls back to yesterday's DayOfWeek.
                var currentWeek = (allRecords != null && allRecords.Count > 0) ? allRecords.Last().week : ((int)DateTime.Now.AddDays(-1).DayOfWeek);

                // Written to the static field before SaveNetworkWeekMax runs, because that method
                // reads it to label each saved WeekType.
                NetWorkSqlLite.currentWeek = currentWeek;
                // Only the rows for the chosen weekday go to SaveTemporaryModeWeek. The
                // classification still uses every row in allRecords.
                weekdayRecords = allRecords?.Where(v => v.week == currentWeek).ToList();

                if (allNetDatas.Count() == 0)
                    throw new Exception("Network Data Count Is 0, Can not Continue.");

                LogUtil.Logger.Info(string.Format("90 day records {0}, firstDate: {1}", weekdayRecords?.Count(), weekdayRecords?.FirstOrDefault()?.recordDate));
                //掴データをネットワーク日付に並んだデータに選別
                var usefulRecords = allRecords?
                      .OrderBy(v => v.recordDate)
                      .GroupBy(v => v.netId)//value Is every ssid
                      .Where(x => x.GroupBy(v => v.recordDate.Date).Count() >= ObjectManager.GeSmartchargeConfigInstance().c_id_statistic_count)
                      .SelectMany(x => x)
                      .OrderBy(v => v.recordDate.Date)
                      .ThenBy(v => v.hour)
                      .ThenBy(v => v.hour)
                      .ToList();

                // usefulRecords keeps all records of each netId that appears on at least
                // c_id_statistic_count distinct dates. Example: with a threshold of 7, a network
                // seen on 5 days contributes nothing, and one seen on 8 days contributes all its
                // rows.
                LogUtil.Logger.Info(string.Format("90 day usable records {0}", usefulRecords.Count()));

                // An empty usefulRecords is only logged, and the pass continues with the empty
                // list.
                if(usefulRecords.Count() == 0)
                {
                    LogUtil.Logger.Info("DataBase has not enough data, mismatch condition ネットワークIDはで〇日以上出現しているか?");
                }
                //60日未満のデータをヒットした時に、すべてデータを使うことにする。
                var moreThan60 = true;
                // moreThan60 becomes false when usefulRecords covers fewer distinct dates than
                // c_all_id_statistic_count, and the flag goes to DivideDayAndNightMax. Example: a
                // threshold of 60 with records on 45 dates gives false.
                var uniqueDayCounts = usefulRecords.GroupBy(v => v.recordDate.Date).Count();
                if (uniqueDayCounts < ObjectManager.GeSmartchargeConfigInstance().c_all_id_statistic_count)
                {
                    LogUtil.Logger.Info("DataBase has not enough data, mismatch condition 全IDは〇日以上出現か?");
                    moreThan60 = false;
                }

                // The per-weekday dictionary that MakeDataMax returns is ignored in this pass.
                // After these two calls, usefulRecords is sorted again by date and hour before
                // TramsformMax reads it.
                NetworkHelper.MakeDataMax(allNetDatas, usefulRecords, allRecords);
                NetworkHelper.FillingMax(usefulRecords);

                // usefulRecords な１週間の連続データ
                usefulRecords = usefulRecords.OrderBy(v => v.recordDate.Date).ThenBy(v => v.hour).ThenBy(v => v.hour).ToList();

                // resultsList starts empty and is passed to TramsformMax, then the two Divide
                // steps, then FindWorkAndMoveDataMax, in that order. The last call returns the
                // work start, the work end and the isMove flag used for the mode inference.
                NetworkHelper.TramsformMax(usefulRecords, resultsList);
                NetworkHelper.DivideDayAndNightMax(resultsList, moreThan60);
                NetworkHelper.DivideBaseAndOutdoorMax(resultsList);
                double work_starttime = -1;
                double work_endtime = -1;
                var isMove = false;
                (work_starttime, work_endtime, isMove) =
                    NetworkHelper.FindWorkAndMoveDataMax(resultsList);
                // The classification is saved before SetWorkAndHomeTimeWeek runs. That method is
                // the weekly variant of the SetWorkAndHomeTime call in the all-day pass.
                SaveNetworkWeekMax(resultsList);
                NetworkHelper.SetWorkAndHomeTimeWeek(work_starttime, work_endtime, resultsList);

                if (SmartChargeHelper.IsSmartChargeCapable())
                { 
                    var temporaryUserMode = NetworkHelper.InferTemporaryModeMax(resultsList, isMove);
                    // When the window held no records, the inferred mode is computed but not
                    // stored. SaveTemporaryModeWeek makes a similar check on the weekday subset,
                    // which can be empty even when allRecords is not.
                    var isFreshDB = allRecords.Count() == 0;
                    if (isFreshDB)
                    {
                        LogUtil.Logger.Info("SaveTemporaryModeWeek Discard The First TemporaryMode [1].");
                        return;// Only save the data, but not use it.
                    }
                    SaveTemporaryModeWeek(temporaryUserMode, weekdayRecords);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.RetriveNetDataAndAnalyzeWeekMax Has An Exception." + e.Message);
            }
            finally
            {
                LogUtil.Logger.Info("====== RetriveNetDataAndAnalyzeWeekMax End! ======\n");
            }
        }

        /// <summary>
        /// The all-day pass filters and classifies the same way as the weekly pass, with three
        /// differences. It keeps the per-weekday dictionary from MakeDataMax to refresh
        /// attenutionWeeks. It writes the classification onto the Network rows themselves. It
        /// stores the temporary mode dated yesterday. It leaves currentWeek unchanged.
        /// </summary>
        public void RetriveNetDataAndAnalyzeAllDayMax()
        {
            try
            {
                LogUtil.Logger.Info("====== RetriveNetDataAndAnalyzeAllDayMax Start! ======");
                List<NetworkData> allRecords = null;
                List<Network> allNetDatas = null;
                var resultsList = new List<NetworkResultMax>();

                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    var current = DateTime.Now.AddDays(-ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete);
                    allRecords = conn.Table<NetworkData>().ToList()
                        .Where(v => v.recordDate.Date >= current.Date && v.recordDate.Date < DateTime.Now.Date)
                        .OrderBy(v => v.recordDate).ThenBy(x => x.hour).ToList();
                    allNetDatas = conn.Table<Network>().ToList();
                }
                // This throw jumps to the catch, so nothing is saved or inferred when no networks
                // are known.
                if (allNetDatas.Count() == 0)
                    throw new Exception("Network Data Count Is 0, Can not Continue.");

                LogUtil.Logger.Info(string.Format("90 day records {0}, firstDate: {1}", allRecords?.Count(), allRecords?.FirstOrDefault()?.recordDate));
                //掴データをネットワーク日付に並んだデータに選別
                var usefulRecords = allRecords?
                      .OrderBy(v => v.recordDate)
                      .GroupBy(v => v.netId)//value Is every ssid
                      .Where(x => x.GroupBy(v => v.recordDate.Date).Count() >= ObjectManager.GeSmartchargeConfigInstance().c_id_statistic_count)
                      .SelectMany(x => x)
                      .OrderBy(v => v.recordDate.Date)
                      .ThenBy(v => v.hour)
                      .ThenBy(v => v.hour)
                      .ToList();

                LogUtil.Logger.Info(string.Format("90 day usable records {0}", usefulRecords.Count()));

                if(usefulRecords.Count() == 0)
                {
                    LogUtil.Logger.Info("DataBase has not enough data, mismatch condition ネットワークIDはで〇日以上出現しているか?");
                }
                //60日未満のデータをヒットした時に、すべてデータを使うことにする。
                var moreThan60 = true;
                var uniqueDayCounts = usefulRecords.GroupBy(v => v.recordDate.Date).Count();
                if (uniqueDayCounts < ObjectManager.GeSmartchargeConfigInstance().c_all_id_statistic_count)
                {
                    LogUtil.Logger.Info("DataBase has not enough data, mismatch condition 全IDは〇日以上出現か?");
                    moreThan60 = false;
                }

                var attenutionDict = NetworkHelper.MakeDataMax(allNetDatas, usefulRecords, allRecords);
                // Must run before InferUserModeMax if that method is to see current weekday
                // totals.
                CountAttenutionCountWeek(attenutionDict);
                NetworkHelper.FillingMax(usefulRecords);

                // usefulRecords な１週間の連続データ
                usefulRecords = usefulRecords.OrderBy(v => v.recordDate.Date).ThenBy(v => v.hour).ThenBy(v => v.hour).ToList();

                NetworkHelper.TramsformMax(usefulRecords, resultsList);
                NetworkHelper.DivideDayAndNightMax(resultsList, moreThan60);
                NetworkHelper.DivideBaseAndOutdoorMax(resultsList);
                double work_starttime = -1;
                double work_endtime = -1;
                var isMove = false;
                (work_starttime, work_endtime, isMove) =
                    NetworkHelper.FindWorkAndMoveDataMax(resultsList);
                // Writes idType and dayType onto Network rows, while the weekly pass writes them
                // into NetworkOfWeek.
                SaveNetworkMax(resultsList);
                NetworkHelper.SetWorkAndHomeTime(work_starttime, work_endtime, resultsList);

                if (SmartChargeHelper.IsSmartChargeCapable())
                {
                    var temporaryUserMode = NetworkHelper.InferTemporaryModeMax(resultsList, isMove);
                    // The mode is dated yesterday because the window ends before today.
                    SaveTemporaryMode(temporaryUserMode, DateTime.Now.Date.AddDays(-1));
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.RetriveNetDataAndAnalyzeAllDayMax Has An Exception." + e.Message);
            }
            finally
            {
                LogUtil.Logger.Info("====== RetriveNetDataAndAnalyzeAllDayMax End! ======");
            }
        }

        /// <summary>
        /// Combines stored temporary modes into seven user modes and records in the registry which
        /// step type produced them. Week-level inference is tried only when
        /// IsTemporaryModeEnoughWeeks accepts the day-level list. If that yields seven
        /// AllFullCharge entries, the day-level result replaces it and Day is recorded. Otherwise
        /// day-level inference runs only if IsTemporaryModeEnoughDays passes. If it fails, Unkown
        /// is recorded and the default list is kept.
        /// </summary>
        public void InferUserModeMax()
        {
            try
            {
                LogUtil.Logger.Info("InferUserMode Start!");
                var temporaryModeList = RetriveTemporaryMode();
                var temporaryModeListOfWeek = RetriveTemporaryModeWeek();
                // An empty or null day-level list ends the method here. The finally block still
                // calls UserModeHelper.Apply, but the end log after it is skipped.
                if (temporaryModeList == null || temporaryModeList.Count() == 0)
                {
                    LogUtil.Logger.Info("InferUserMode Has Not Enough Temporary Mode.");
                    return;
                }

                var stepType = NetworkHelper.IsTemporaryModeEnoughWeeks(temporaryModeList);
                // The default is seven AllFullCharge entries, kept when neither the week data nor
                // the day data is enough.
                List<UserMode> userModeList = new List<UserMode>() { UserMode.AllFullCharge, UserMode.AllFullCharge, UserMode.AllFullCharge, UserMode.AllFullCharge, UserMode.AllFullCharge,
                    UserMode.AllFullCharge, UserMode.AllFullCharge };
                if (stepType)
                {
                    userModeList = NetworkHelper.HandleUserModeWeekMax(temporaryModeListOfWeek, attenutionWeeks);
                    // Seven AllFullCharge entries from the week step count as no usable weekly
                    // result.
                    if (userModeList.Where(v => v == UserMode.AllFullCharge).Count() == 7)
                    {     // Try Day.
                        userModeList = NetworkHelper.HandleUserModeMax(temporaryModeList);
                        RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "stepType", StepType.Day, RegistryValueKind.DWord);
                    }
                    else
                    {
                        RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "stepType", StepType.Week, RegistryValueKind.DWord);
                    }
                }
                else
                {
                    stepType = NetworkHelper.IsTemporaryModeEnoughDays(temporaryModeList);
                    if (!stepType)
                    {
                        RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "stepType", StepType.Unkown, RegistryValueKind.DWord);
                    }
                    else
                    {
                        userModeList = NetworkHelper.HandleUserModeMax(temporaryModeList);
                        RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "stepType", StepType.Day, RegistryValueKind.DWord);
                    }
                }

                // The bool passed here is the last result of the enough-weeks or enough-days
                // check, not the recorded StepType. When the week check passed it stays true, even
                // if Day was recorded.
                if (SmartChargeHelper.IsSmartChargeCapable())
                    NetworkHelper.InferUserModleMax(userModeList, stepType);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.InferUserMode Has An Exception." + e.Message);
            }
            finally
            {
                // Apply runs whether inference succeeded, threw, or returned early.
                UserModeHelper.Apply();
            }
            LogUtil.Logger.Info("InferUserMode End!");
        }

        /// <summary>
        /// Deletes NetworkData rows by recordDate and TemporaryUserMode rows by inferDate when they
        /// are older than the cutoff, one delete call per id. No other table is purged here.
        /// </summary>
        public void DeleteOverTimeData()
        {
            try
            {
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    // The cutoff lies 10 days beyond the analysis window. Example: with
                    // c_expired_db_delete of 90, rows dated more than 100 days before today are
                    // removed.
                    var current = DateTime.Now.AddDays(-(ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete + 10)).Date;
                    var results = conn.Table<NetworkData>().ToList().Where(v => v.recordDate.Date < current).Select(v => v.id);
                    foreach (var record in results)
                    {
                        conn.Delete<NetworkData>(record);
                    }

                    results = conn.Table<TemporaryUserMode>().ToList().Where(v => v.inferDate.Date < current).Select(v => v.id);
                    foreach (var record in results)
                    {
                        conn.Delete<TemporaryUserMode>(record);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SqlLiteManager.DeleteOverTimeData Has An Exception." + e.Message);
            }
        }

        /// <summary>
        /// Writes each result's base-or-outdoor and day-or-night classification onto the Network
        /// row with the same id. If a result's netId has no row, record is null and the exception
        /// ends the loop, so later results are not saved.
        /// </summary>
        public void SaveNetwork(List<NetworkResult> networkResults)
        {
            LogUtil.Logger.Info("SaveNetwork Start.");
            try
            {
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    foreach (var networkResult in networkResults)
                    {
                        var record = conn.Table<Network>().Where(v => v.id == networkResult.netId).FirstOrDefault();
                        record.idType = networkResult.baseType ? IdType.BaseId : IdType.OutId;
                        record.dayType = networkResult.dayType ? DayType.dayId : DayType.nightId;
                        conn.Update(record);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveTemporaryMode Has An Exception " + e.Message);
            }
        }
        /// <summary>
        /// The weekly counterpart of SaveNetworkMax, writing into NetworkOfWeek instead of Network.
        /// A matched row's _weekTypes is replaced by one WeekType labeled with currentWeek. A
        /// missing row is inserted, so every result gets a weekly record.
        /// </summary>
        public void SaveNetworkWeekMax(List<NetworkResultMax> networkResults)
        {
            LogUtil.Logger.Info("SaveNetwork Start.");
            try
            {
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    // Read once before the loop, so a row inserted inside the loop is not found
                    // for a later result with the same netId.
                    var netWorkOfWeekTotal = conn.Table<NetworkOfWeek>().ToList();
                    foreach (var networkResult in networkResults)
                    {
                        var idType = networkResult.baseType ? IdType.BaseId : IdType.OutId;
                        var dayType = networkResult.dayType ? DayType.dayId : DayType.nightId;

                        var netWorkOfWeek = netWorkOfWeekTotal.Where(v => v.netId == networkResult.netId).FirstOrDefault();
                        if (netWorkOfWeek == null)
                        {
                            LogUtil.Logger.Error("Network and NetworkOfWeek are inconsistent!!! Insert a new Data.");
                            netWorkOfWeek = new NetworkOfWeek() { netId = networkResult.netId };
                            netWorkOfWeek._weekTypes = new WeekType() { week = NetWorkSqlLite.currentWeek, idType = idType, dayType = dayType };
                            conn.Insert(netWorkOfWeek);
                        }
                        else
                        {
                            netWorkOfWeek._weekTypes = new WeekType() { week = NetWorkSqlLite.currentWeek, idType = idType, dayType = dayType };
                            conn.Update(netWorkOfWeek);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveTemporaryMode Has An Exception " + e.Message);
            }
        }
        /// <summary>
        /// Handles NetworkResultMax results with the same mapping as SaveNetwork. baseType true
        /// maps to BaseId and false to OutId; dayType true maps to dayId and false to nightId.
        /// </summary>
        public void SaveNetworkMax(List<NetworkResultMax> networkResults)
        {
            LogUtil.Logger.Info("SaveNetwork Start.");
            try
            {
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    foreach (var networkResult in networkResults)
                    {
                        var record = conn.Table<Network>().Where(v => v.id == networkResult.netId).FirstOrDefault();
                        record.idType = networkResult.baseType ? IdType.BaseId : IdType.OutId;
                        record.dayType = networkResult.dayType ? DayType.dayId : DayType.nightId;
                        conn.Update(record);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveTemporaryMode Has An Exception " + e.Message);
            }
        }

        /// <summary>
        /// Stores one weekly temporary mode dated by the newest record in the analyzed weekday
        /// list. Because the caller passes rows sorted by date and hour, that is the latest date in
        /// the list. An empty list stores nothing.
        /// </summary>
        public void SaveTemporaryModeWeek(UserMode userMode, List<NetworkData> totalDatasOfWeek)
        {
            try
            {
                LogUtil.Logger.Info("SaveTemporaryModeWeek Start.");
                var isFreshDB = totalDatasOfWeek.Count() == 0;
                if (isFreshDB)
                {
                    LogUtil.Logger.Info("SaveTemporaryModeWeek Discard The First TemporaryMode [2].");
                    return;// Only save the data, but not use it.
                }
                //Get max inferDate.
                var inferDate = totalDatasOfWeek.LastOrDefault().recordDate.Date;

                var temporaryUserModeOfWeek = new TemporaryUserModeOfWeek();

                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    temporaryUserModeOfWeek.inferDate = inferDate.Date;
                    // The stored week is taken from inferDate's DayOfWeek, not from the static
                    // currentWeek.
                    temporaryUserModeOfWeek.week = (int)inferDate.Date.DayOfWeek;
                    temporaryUserModeOfWeek.userMode = userMode;
                    temporaryUserModeOfWeek.recodeDate = DateTime.Now;

                    conn.Insert(temporaryUserModeOfWeek);
                }

                LogUtil.Logger.Info(string.Format("SaveTemporaryModeWeek week: {0}, userMode: {1}", (DateTime.Now.DayOfWeek), userMode));
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveTemporaryModeWeek Has An Exception " + e.Message);
            }
        }

        /// <summary>
        /// Stores one day-level temporary mode for the calendar day of date, with recodeDate set to
        /// now. It does not look for an existing row, so two calls for one date store two rows.
        /// </summary>
        public void SaveTemporaryMode(UserMode userMode, DateTime date)
        {
            try
            {
                LogUtil.Logger.Info("SaveTemporaryMode Start.");
                var temporaryUserMode = new TemporaryUserMode();

                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    temporaryUserMode.inferDate = date.Date;
                    temporaryUserMode.userMode = userMode;
                    temporaryUserMode.recodeDate = DateTime.Now;

                    conn.Insert(temporaryUserMode);
                }

                LogUtil.Logger.Info(string.Format("SaveTemporaryMode userMode: {0}", userMode));
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveTemporaryMode Has An Exception " + e.Message);
            }
        }

        /// <summary>
        /// Returns weekly temporary modes whose inferDate falls within the last c_expired_db_delete
        /// days, in ascending inferDate order. Returns an empty list if the query fails. Distinct
        /// uses the row type's own equality.
        /// </summary>
        public List<TemporaryUserModeOfWeek> RetriveTemporaryModeWeek()
        {
            List<TemporaryUserModeOfWeek> temporaryModes = new List<TemporaryUserModeOfWeek>();
            try
            {
                var last = ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete;
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    var target = DateTime.Now.AddDays(-last).Date;
                    var datas = conn.Table<TemporaryUserModeOfWeek>().ToList()
                      .OrderBy(v => v.inferDate.Date)
                      .Where(v => v.inferDate.Date >= target)
                      .Distinct();
                    temporaryModes = datas.OrderBy(x => x.inferDate).ToList();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("RetriveTemporaryMode Has An Exception " + e.Message);
            }

            return temporaryModes;
        }
        /// <summary>
        /// Resets attenutionWeeks to seven zeros, then adds each inner value to the slot named by
        /// its outer key. Example: {1: {a: 2.5, b: 1}, 3: {c: 4}} gives [0, 3.5, 0, 4, 0, 0, 0]. A
        /// key outside 0 to 6 throws ArgumentOutOfRangeException and leaves the list partly summed.
        /// </summary>
        public void CountAttenutionCountWeek(Dictionary<int, Dictionary<string, double>> attenutionDict)
        {
            attenutionWeeks.Clear();
            for (int index = 0; index < 7; index++)
            {
                attenutionWeeks.Add(0);
            }
            foreach (var dict in attenutionDict)
            {
                var index = dict.Key;
                foreach (var item in dict.Value)
                {
                    attenutionWeeks[index] += item.Value;
                }
            }
        }

        /// <summary>
        /// The day-level counterpart of RetriveTemporaryModeWeek. It applies the same window,
        /// Distinct and ordering to TemporaryUserMode rows.
        /// </summary>
        public List<TemporaryUserMode> RetriveTemporaryMode()
        {
            List<TemporaryUserMode> temporaryModes = new List<TemporaryUserMode>();
            try
            {
                var last = ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete;
                using (var conn = new SQLiteConnection(dbPath, false))
                {
                    var target = DateTime.Now.AddDays(-last).Date;
                    var datas = conn.Table<TemporaryUserMode>().ToList()
                        .OrderBy(v => v.inferDate.Date)
                        .Where(v => v.inferDate.Date >= target)
                        .Distinct();
                    temporaryModes = datas.OrderBy(x => x.inferDate).ToList();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("RetriveTemporaryMode Has An Exception " + e.Message);
            }

            return temporaryModes;
        }

        /// <summary>
        /// Stores dcRate in the registry as a string. The rate is the share of meeting rows with ac
        /// equal to 0 over the last c_expired_db_delete days, today included. With meeting_limit or
        /// fewer meeting rows the rate is 1. Example: 20 meeting rows, 5 of them with ac 0, and a
        /// limit of 10 give 0.25.
        /// </summary>
        public void UpdateMeetingRate()
        {
            try
            {
                List<NetworkData> recordsList = null;
                var meetingLimit = ObjectManager.GeSmartchargeConfigInstance().meeting_limit;
                using (var conn = new SQLite.SQLiteConnection(dbPath, false))
                {
                    var currentDate = DateTime.Now.AddDays(-ObjectManager.GeSmartchargeConfigInstance().c_expired_db_delete);
                    // Unlike the analysis passes, this window includes today's rows.
                    recordsList = conn.Table<NetworkData>().ToList().Where(v => v.recordDate.Date >= currentDate.Date && v.recordDate.Date <= DateTime.Now.Date).ToList();
                }
                double rate = 0;
                var meetingCount = recordsList.Where(v => v.meeting == 1).Count();
                var attCount = recordsList.Where(v => v.meeting == 1 && v.ac == 0).Count();
                if(meetingCount > meetingLimit)
                {
                    rate = ((double)attCount)/(meetingCount);
                }
                else
                {
                    rate = 1;
                }
                RegistryHelperEx.SetRegistryKeyValue(Constant.CALENDER_REG_PATH, "dcRate", rate.ToString(), RegistryValueKind.String);

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("UpdateMeetingRate Has An Exception: " + ex.Message);
            }
        }
    }
}
