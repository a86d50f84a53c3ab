/*
 * Turns half-hour network sighting records into per-network time profiles and classifies each
 * network. From those profiles it derives work and home times and a charging mode, which are saved
 * through SmartChargeHelper and UserModeHelper. MakeDataMax gives each record a recency weight
 * from a logistic decay and stores the active-day rate and day span in the static fields, which
 * InferUserModleMax reads later; Filling and FillingMax append records for short gaps.
 * TramsformMax folds records into per-day slot arrays and a weighted mean time per network.
 * DivideDayAndNightMax and DivideBaseAndOutdoorMax then set reverse, dayType and baseType, which
 * FindWorkAndMoveDataMax and InferTemporaryModeMax read, so the two classifiers must run before
 * them. Most public methods log and swallow exceptions and fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.LogUtil;
using WpfApp2.NetworkAnalyze;
using WpfApp2.NetworkConfig;
using Newtonsoft.Json;
using Vanara.PInvoke;
using static Evritra.VantageService.Utilities.LogUtil.SmartLogger;
using WpfApp2.Helper;
using CalenderService;

namespace WpfApp2.Helper
{
    /// <summary>
    /// All members are static, so the two public fields below are shared by every caller and keep
    /// their values between calls.
    /// </summary>
    public class NetworkHelper
    {
        /// <summary>
        /// Share of calendar days, counted from the first record to today, that have at least one
        /// record. MakeDataMax writes it and InferUserModleMax reads it, so it is 0 until
        /// MakeDataMax has run in this process.
        /// </summary>
        public static double last_active_rate = 0;
        /// <summary>
        /// Whole days from the first record's date to today, written by MakeDataMax and passed to
        /// SmartStandbyHelper.GetSmartStandbyModsRate by InferUserModleMax.
        /// </summary>
        public static int all_day = 0;
        /// <summary>
        /// 生成时间表
        /// </summary>
        /// <param name="networks"></param>
        /// <param name="totalDatas"></param>
        public static Dictionary<int, Dictionary<string, double>> MakeDataMax(List<WpfApp2.NetworkAnalyze.Network> networks, List<NetworkData> sourceData, List<WpfApp2.NetworkAnalyze.NetworkData> totalDatas)
        {
            SmartLogger.Logger.Info($"MakeDataMax Start");
            // Today at midnight, so every age computed below is a count of whole calendar days.
            DateTime now = DateTime.Now.Date;
            // c_attenuation_d shifts the age at which the decay weight crosses 0.5, and
            // c_attenuation_a below multiplies the exponent and sets how sharp that drop is.
            double c_attenuation_d = ObjectManager.GeSmartchargeConfigInstance().c_attenuation_d;
            double c_attenuation_a = ObjectManager.GeSmartchargeConfigInstance().c_attenuation_a;
            Dictionary<int, Dictionary<string, double>> attenuationTable = new Dictionary<int, Dictionary<string, double>>();
            // Returning here leaves last_active_rate and all_day untouched, so they keep whatever
            // an earlier call stored.
            if (sourceData.Count() == 0)
            {
                return attenuationTable;
            }
            // The start day is taken from the first element of totalDatas, so it is the earliest
            // day only when that list is ordered by recordDate; an empty totalDatas makes First
            // throw, and nothing in this method catches it.
            DateTime firstDay = totalDatas.First().recordDate.Date;
            // Example: a first record 30 days ago gives all_day 30, and with records on 15
            // distinct dates the next statement sets last_active_rate to 15 / 30 = 0.5.
            all_day = (int)(now - firstDay).TotalDays;

            //记录日期，当天最低活跃率
            last_active_rate = totalDatas.GroupBy(v => v.recordDate.Date).Count() / (double)all_day;
            
            // Each record in sourceData is changed in place: duration, activeRate and
            // attenuationCount are written back onto the object, and TramsformMax later takes a
            // day's weight from the attenuationCount of the records it is given.
            foreach (var data in sourceData)
            {
                int all_days = totalDatas.Where(v => v.recordDate.Date <= data.recordDate.Date).GroupBy(v => v.recordDate.Date).Count();

                // d is the age in days at which the weight equals 0.5, and it moves 52.5 days
                // earlier per unit of active rate; with c_attenuation_d 60 and a rate of 0.5, d =
                // 60 - 26.25 = 33.75.
                double d = -52.5 * last_active_rate + c_attenuation_d;
                // Age in whole days between the record's date and today; records from today get 0.
                data.duration = (int)(now - data.recordDate.Date).TotalDays;
                data.activeRate = last_active_rate;
                // One minus a logistic curve: near 1 for fresh records, exactly 0.5 when duration
                // equals d, near 0 for old ones. With c_attenuation_a 0.1 and d 33.75, age 0 gives
                // 1 - 1/(1+e^3.375) ≈ 0.967 and age 60 gives 1 - 1/(1+e^-2.625) ≈ 0.068.
                data.attenuationCount = 1 - 1 / (1 + Math.Exp(-1.0 * c_attenuation_a * (data.duration - d)));

                // The outer key is the record's week value; the inner key is the date's ToString
                // text, whose format follows the current culture.
                if (!attenuationTable.ContainsKey(data.week))
                {
                    attenuationTable.Add(data.week, new Dictionary<string, double>());
                }

                // Only the first record of each week and date pair is stored. The weight depends
                // only on the date, so later records of the same date would carry the same value
                // anyway.
                if (!attenuationTable[data.week].ContainsKey(data.recordDate.Date.ToString()))
                {
                    attenuationTable[data.week].Add(data.recordDate.Date.ToString(), data.attenuationCount);
                }
            }

            SmartLogger.Logger.Info($"MakeDataMax all_day:{all_day},last_active_rate:{last_active_rate}");
            SmartLogger.Logger.Info($"MakeDataMax End");
            return attenuationTable;
        }
        /// <summary>
        /// 数据填充，但现在用填充数据推
        /// </summary>
        /// <param name="idDbs"></param>
        public static void Filling(List<NetworkData> idDbs)
        {
            // Appends synthetic half-hour records to idDbs itself for gaps of up to 3 hours inside
            // one network's day, copying each from the record of the slot just before the gap.
            SmartLogger.Logger.Info($"Filling Data Start. Records Count {idDbs.Count()}");
            try
            {
                // OrderBy and GroupBy buffer the whole list as the loop starts, so records
                // appended below are neither visited again nor disturb the enumeration. OrderBy is
                // stable, so records with equal recordDate keep their list order, and the walk
                // below treats that order as slot order.
                IEnumerable<IGrouping<int, NetworkData>> netIdGroups = idDbs.OrderBy(x => x.recordDate).GroupBy(x => x.netId);
                foreach (IGrouping<int, NetworkData> networkIdItems in netIdGroups)
                {
                    foreach (IGrouping<DateTime, NetworkData> dateItems in networkIdItems.GroupBy(x => x.recordDate.Date))
                    {
                        // These hold the previous slot of the day. Starting at 0 means the first
                        // record of a day never opens a gap, and neither does a previous slot in
                        // hour 0, because the check below requires a nonzero start hour.
                        int spaceStartHour = 0;
                        int spaceStartMin = 0;
                        foreach (NetworkData eachTimeItem in dateItems)
                        {
                            // Slots become hours, so a previous slot at 9:00 and a current one at
                            // 10:30 give hours = 1.5, leaving 9:30 and 10:00 missing.
                            double endTime = eachTimeItem.hour + 0.5 * eachTimeItem.half;
                            double hours = endTime - (spaceStartHour + spaceStartMin * 0.5);
                            // hours > 0.5 means at least one slot is missing, and hours - 0.5 is
                            // the length of the missing span, capped at 3 hours (six records). A
                            // current slot that is not after the previous one fills nothing.
                            if (spaceStartHour != 0 && hours > 0.5 && hours - 0.5 <= 3)
                            {
                                // The template is the previous slot's record. It is matched on the
                                // current record's exact recordDate, so a fill happens only when
                                // both records carry the same recordDate value; with no match the
                                // gap stays empty.
                                NetworkData data = idDbs.FirstOrDefault(x => x.netId == networkIdItems.Key && x.recordDate == eachTimeItem.recordDate && x.hour == spaceStartHour && x.half == spaceStartMin);
                                if (data != null)
                                {//spaceStartHour=5,spaceEndtHour=8,   spaceStartMin=1,spaceEndtMin=1
                                    int newHour = spaceStartHour;
                                    int newMin = spaceStartMin;
                                    // Runs 2 * (hours - 0.5) times, so a 1.5-hour distance runs
                                    // twice. Each pass advances the half-hour before creating a
                                    // record, so the first added slot is the one right after the
                                    // template and the last is the one right before the current
                                    // record.
                                    for (int i = 0; i < 2 * (hours - 0.5); i++)
                                    {
                                        if (newMin == 1)
                                        {
                                            newHour++;
                                            newMin = 0;
                                        }
                                        else
                                        {
                                            newMin = 1;
                                        }
                                        NetworkData addData = new NetworkData();
                                        addData.recordDate = data.recordDate;
                                        addData.ac = data.ac;
                                        addData.hour = newHour;
                                        addData.half = newMin;
                                        addData.duration = data.duration;
                                        // The template was already checked for null, so the
                                        // null-conditional here always reads its value.
                                        addData.attenuationCount = data?.attenuationCount ?? 0;
                                        // Filled slots get meeting 0 whatever the template held,
                                        // and activeRate is not copied here, so it keeps the
                                        // type's default.
                                        addData.meeting = 0;
                                        addData.netId = data.netId;
                                        addData.week = data.week;
                                        // Added records go to the end of the list, not into slot
                                        // order, and the count logged at the end includes them.
                                        idDbs.Add(addData);
                                        SmartLogger.Logger.Info($"3小时数据填充:NetworkId:{addData.netId},RecordDate:{addData.recordDate},Hour:{addData.hour},Half:{addData.half}");
                                    }
                                }

                            }
                            spaceStartHour = eachTimeItem.hour;
                            spaceStartMin = eachTimeItem.half;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; records appended before it stay in the
                // list.
                SmartLogger.Logger.Info($"Filling Has An Exception {ex.Message}.");
            }
            
            SmartLogger.Logger.Info($"Filling Data End. Records Count {idDbs.Count()}");

        }

        /// <summary>
        /// Same gap walk as Filling, except that the largest span filled comes from configuration
        /// and each filled record also copies activeRate.
        /// </summary>
        public static void FillingMax(List<NetworkData> idDbs)
        {
            SmartLogger.Logger.Info($"FillingMax Data Start. Records Count {idDbs.Count()}");
            try
            {
                IEnumerable<IGrouping<int, NetworkData>> netIdGroups = idDbs.OrderBy(x => x.recordDate).GroupBy(x => x.netId);
                foreach (IGrouping<int, NetworkData> networkIdItems in netIdGroups)
                {
                    foreach (IGrouping<DateTime, NetworkData> dateItems in networkIdItems.GroupBy(x => x.recordDate.Date))
                    {
                        int spaceStartHour = 0;
                        int spaceStartMin = 0;
                        foreach (NetworkData eachTimeItem in dateItems)
                        {
                            double endTime = eachTimeItem.hour + 0.5 * eachTimeItem.half;
                            double hours = endTime - (spaceStartHour + spaceStartMin * 0.5);
                            // TimeSpan.Hours is only the hours component (0 to 23), not the total:
                            // 10800 seconds gives 3, 5400 gives 1 because the half hour is
                            // dropped, and 90000 (25 hours) gives 1. The configuration is read
                            // again for every record that reaches this check.
                            if (spaceStartHour != 0 && hours > 0.5 && hours - 0.5 <= TimeSpan.FromSeconds(ObjectManager.GeSmartchargeConfigInstance().c_fill_free_space).Hours)
                            {
                                NetworkData data = idDbs.FirstOrDefault(x => x.netId == networkIdItems.Key && x.recordDate == eachTimeItem.recordDate && x.hour == spaceStartHour && x.half == spaceStartMin);
                                if (data != null)
                                {//spaceStartHour=5,spaceEndtHour=8,   spaceStartMin=1,spaceEndtMin=1
                                    int newHour = spaceStartHour;
                                    int newMin = spaceStartMin;
                                    for (int i = 0; i < 2 * (hours - 0.5); i++)
                                    {
                                        if (newMin == 1)
                                        {
                                            newHour++;
                                            newMin = 0;
                                        }
                                        else
                                        {
                                            newMin = 1;
                                        }
                                        NetworkData addData = new NetworkData();
                                        addData.recordDate = data.recordDate;
                                        addData.ac = data.ac;
                                        addData.hour = newHour;
                                        addData.half = newMin;
                                        addData.duration = data.duration;
                                        addData.attenuationCount = data?.attenuationCount ?? 0;
                                        addData.meeting = 0;
                                        addData.netId = data.netId;
                                        addData.week = data.week;
                                        // Copying activeRate keeps the rate that MakeDataMax wrote
                                        // on the template in the filled records as well.
                                        addData.activeRate = data.activeRate;
                                        idDbs.Add(addData);
                                        SmartLogger.Logger.Info($"3小时数据填充:NetworkId:{addData.netId},RecordDate:{addData.recordDate},Hour:{addData.hour},Half:{addData.half}");
                                    }
                                }

                            }
                            spaceStartHour = eachTimeItem.hour;
                            spaceStartMin = eachTimeItem.half;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info($"FillingMax Has An Exception {ex.Message}.");
            }

            SmartLogger.Logger.Info($"FillingMax Data End. Records Count {idDbs.Count()}");

        }

        /// <summary>
        /// Builds one NetworkResult per netId with a fixed decay (steepness 0.1, midpoint at 45
        /// days) and slot indices counted straight from midnight, without the shift that
        /// TramsformMax applies. Results are appended to the caller's list.
        /// </summary>
        public static void Tramsform(List<NetworkData> usableDatas, List<NetworkResult> networkResults)
        {
            try
            {
                SmartLogger.Logger.Info($"Tramsform Start.");
                DateTime now = DateTime.Now;
                var netIdGroups = usableDatas.GroupBy(x => x.netId);
                foreach (var networkIdItems in netIdGroups)
                {
                    NetworkResult networkResult = new NetworkResult();
                    networkResult.netId = networkIdItems.Key;
                    // Counts every record of the network, duplicates of the same slot included;
                    // DivideBaseAndOutdoorMax divides by this kind of count.
                    networkResult.recordCount = networkIdItems.Count();
                    var resultDatas = networkIdItems.GroupBy(x => x.recordDate.Date);
                    foreach (var networkDateItems in resultDatas)
                    {
                        var dayData = new DayData();
                        dayData.recordDate = networkDateItems.Key;
                        // Age in whole days from the record date to today.
                        dayData.duration = (int)(now.Date - dayData.recordDate.Date).TotalDays;
                        // Ignores the records' own attenuationCount. Age 45 gives 0.5, age 0 gives
                        // about 0.989 and age 90 about 0.011. Past roughly 412 days the
                        // exponential term becomes too small to change 1 in double arithmetic, and
                        // the weight is exactly 0.
                        dayData.attenutionCount = 1 - 1 / (1 + Math.Exp(-0.1*(dayData.duration - 45)));
                        
                        // Records are sorted by hour and then half, so the first and last indices
                        // set below are the earliest and latest slots of the day.
                        foreach (var eachTimeItem in networkDateItems.OrderBy(x => x.hour).ThenBy(x => x.half))
                        {
                            int timeIndex = 0;
                            double timePoint = eachTimeItem.hour + 0.5 * eachTimeItem.half;
                            // Example: 13:30 gives 13.5 hours and index 27; a day spans indices 0
                            // to 47.
                            timeIndex = (int)(timePoint * 2);
                            // A second record for the same slot writes the same value here but
                            // still adds again to staticCountArray and dayStaticCount below.
                            dayData.times[timeIndex] = dayData.attenutionCount;
                            networkResult.staticCountArray[timeIndex] += dayData.attenutionCount; //静态统计
                            // 统计出勤频率 -统计单日的有效网e
                            networkResult.acCount += (eachTimeItem.ac == 1 ? 1 : 0);

                            //统计天的总衰减时间
                            dayData.dayStaticCount += dayData.attenutionCount;
                            //统计天的开始时间
                            if (dayData.times[timeIndex] != 0 && dayData.firstTimeIndex == -1)
                            {
                                // firstTimeIndex is set only while it still holds -1, and only for
                                // nonzero weights, so a day whose weight is exactly 0 never gets a
                                // first or last index.
                                dayData.firstTimeIndex = timeIndex;
                            }
                            //统计天的结束时间
                            if (dayData.times[timeIndex] != 0)
                            {
                                dayData.lastTimeIndex = timeIndex;
                            }
                        }
                        //在运算哪天都是，网络添加每一天的数据
                        networkResult.dayDatas.Add(dayData);
                    }
                    //每个netId的总权重
                    networkResult.staticCount = networkResult.dayDatas.Sum(x => x.dayStaticCount);
                    //计算每个网络的权重平均值
                    for (int i = 0; i < Constant.simple_data_length; i++)
                    {
                        // Slot i starts at i / 2 hours after midnight.
                        double slotTime = i / 2.0;
                        //每个时间轴的权重计算
                        double slotWeight = networkResult.dayDatas.Sum(x => x.times[i]);//计算每个点的权重
                        // meanTime is the weight-averaged slot time. Example: one day with equal
                        // weights at 9:00 and 10:00 gives shares 0.5 and 0.5 and a meanTime of
                        // 9.5. A total weight of 0 makes every share NaN, and meanTime becomes
                        // NaN.
                        double slotShare = slotWeight / networkResult.staticCount;//计算每个时间点占比
                        networkResult.meanTime += slotShare * slotTime;
                    }
                    // Appended to the caller's list, so any results already in it are kept.
                    networkResults.Add(networkResult);
                }

                // Logs every entry in the list, including ones that were there before this call.
                foreach (var networkResult in networkResults)
                {
                    SmartLogger.Logger.Info($"========> netId {networkResult.netId}  staticCount: {networkResult.staticCount}, meanTime: {networkResult.meanTime}, ");
                    foreach (var dayData in networkResult.dayDatas)
                    {
                        SmartLogger.Logger.Info($"{dayData.recordDate} firstTime:{dayData.firstTimeIndex / 2.0}, lastTime: {dayData.lastTimeIndex / 2.0}, dayDuration:{dayData.duration}, datAttenution:{dayData.attenutionCount}, dayAttenuationArray:[{string.Join(" , ", dayData.times)}]\n");
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Swallowed: networks finished before the exception stay in networkResults, and
                // the rest are missing.
                SmartLogger.Logger.Info($"Tramsform Has An Exception {ex.Message}.");
            }
            
        }

        /// <summary>
        /// 根据上班时间划分白天夜间
        /// </summary>
        /// <param name="networkResults"></param>
        public static void DivideDayAndNightMax(List<NetworkResultMax> networkResults, bool canReverse=true)
        {
            try
            {
                // Sets reverse and dayType on every network. All networks get the same reverse
                // value, which later methods read from the first element only.
                SmartLogger.Logger.Info($"DivideDayAndNight Start.");
                int c_nighttable_start = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_start;
                int c_nighttable_end = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_end;
                int c_daytable_start = ObjectManager.GeSmartchargeConfigInstance().c_daytable_start;
                int c_daytable_end = ObjectManager.GeSmartchargeConfigInstance().c_daytable_end;

                bool isReverse = false;

                // Total weight of all networks, used to weight each network's meanTime in the loop
                // below.
                double sumValue = 0;
                double meanValue = 0;
                foreach (var item in networkResults)
                {
                    sumValue += item.staticCount;
                }

                foreach (var data in networkResults)
                {
                    // meanValue is the mean of all networks' meanTime, weighted by each network's
                    // share of total weight. If every staticCount is 0, this is NaN, all
                    // comparisons below are false, and the result is not reversed.
                    meanValue += (data.staticCount / sumValue) * data.meanTime;
                }

                // The night window runs from c_nighttable_start to c_nighttable_end + 24, because
                // TramsformMax moves slots before c_nighttable_end past hour 24. With 20 and 6 the
                // window is 20 to 30, so a meanValue of 27 (3:00 after midnight) sets reverse.
                isReverse = (meanValue >= c_nighttable_start && meanValue <= c_nighttable_end + 24) ? true : false;

                foreach (var networkResult in networkResults)
                {
                    // With canReverse false, the daytime window always decides, whatever meanValue
                    // is.
                    if (canReverse && isReverse)
                    {
                        networkResult.reverse = true;
                        // In reverse mode a network is night (dayType false) when its own meanTime
                        // lies in the night window; every other network counts as day.
                        if (networkResult.meanTime >= c_nighttable_start && networkResult.meanTime <= c_nighttable_end + 24)
                        {
                            networkResult.dayType = false;
                        }
                        else
                        {
                            networkResult.dayType = true;
                        }
                    }
                    else
                    {
                        networkResult.reverse = false;
                        // Otherwise only a meanTime inside the inclusive day window counts as day;
                        // anything outside it, including NaN, counts as night.
                        if (networkResult.meanTime >= c_daytable_start && networkResult.meanTime <= c_daytable_end)
                        {
                            networkResult.dayType = true;
                        }
                        else
                        {
                            networkResult.dayType = false;
                        }
                    }
                    SmartLogger.Logger.Info($"DivideDayAndNight NetId {networkResult.netId} dayType:{networkResult.dayType}");
                }
            }
            catch (System.Exception ex)
            {
                // Swallowed: networks handled before the exception keep their new flags, and the
                // rest keep whatever they held.
                SmartLogger.Logger.Info($"DivideDayAndNight Has An Exception {ex.Message}.");
            }
        }

        /// <summary>
        /// 根据到访频率划分基站和室外wifi
        /// </summary>
        /// <param name="networkResults"></param>
        public static void DivideBaseAndOutdoorMax(List<NetworkResultMax> networkResults)
        {
            try
            {
                // Sets baseType on each network from the share of its records whose ac equals 1
                // and from how many days it was seen.
                SmartLogger.Logger.Info($"DivideBaseAndOutdoor Start.");
                int c_id_recgnition_count = ObjectManager.GeSmartchargeConfigInstance().c_id_recgnition_count;
                double c_id_ac_threshold_rate = ObjectManager.GeSmartchargeConfigInstance().c_id_ac_threshold_rate;
                foreach (var networkResult in networkResults)
                {
                    // Example: 12 of 20 records with ac 1 gives 0.6. A network with no records
                    // gives 0 / 0 = NaN, which the next check turns into 0.
                    double value = (double)networkResult.acCount / networkResult.recordCount;
                    if (double.IsNaN(value))
                    {
                        value = 0;
                    }
                    // The day count is the number of dayDatas entries. With c_id_recgnition_count
                    // 7, a network seen on 10 days with rate 0.6 becomes base when the threshold
                    // is 0.5. The comparison is strict, and networks seen on fewer days are never
                    // base.
                    if (networkResult.dayDatas.Count() >= c_id_recgnition_count)
                    {
                        if (value > c_id_ac_threshold_rate)
                        {
                            networkResult.baseType = true;// 基站
                        }
                        else
                        {
                            networkResult.baseType = false;
                        }
                    }
                    else
                    {
                        networkResult.baseType = false;
                    }
                    SmartLogger.Logger.Info($"DivideBaseAndOutdoor NetId {networkResult.netId} acRate:{value}, baseType:{networkResult.baseType}");
                }
            }
            catch (System.Exception ex)
            {
                SmartLogger.Logger.Info($"DivideBaseAndOutdoor Has An Exception {ex.Message}.");
            }
        }


        /// <summary>
        /// 推测模式模块 
        /// </summary>
        /// <param name="networkResults"></param>
        /// <param name="isMove"></param>
        /// <returns></returns>
        public static UserMode InferTemporaryModeMax(List<NetworkResultMax> networkResults, bool isMove)
        {
            try
            {
                // Chooses one of four modes from peak slot weights. It reads dayType, reverse and
                // baseType, which only the two Divide methods set.
                SmartLogger.Logger.Info($"InferTemporaryModeMax Start.");
                if (networkResults.Count() == 0)
                {
                    // No networks means full charge, before any configuration is read.
                    return UserMode.AllFullCharge;
                }
                double c_night_statistic_threshold = ObjectManager.GeSmartchargeConfigInstance().c_night_statistic_count_threshold;
                double c_profile_outing_rate = ObjectManager.GeSmartchargeConfigInstance().c_profile_outing_rate;
                //统计白天网络
                var dayNetworkResults = networkResults.Where(x => x.dayType);
                //统计夜间网络
                var nightNetworkResults = networkResults.Where(x => !x.dayType);
                // reverse is read from the first network only. dayNetworkResults and
                // nightNetworkResults are lazy queries and are re-run each time they are
                // enumerated below.
                if (!networkResults.FirstOrDefault().reverse)
                {
                    double dayBaseStaticCount = 0;
                    double dayOutdoorStaticCount = 0;
                    double nightStaticCount = 0;
                    foreach (var networkResult in dayNetworkResults)
                    {
                        // Each network's days are added slot by slot, and Max picks the busiest
                        // slot. Example: 0.9 and 0.8 at 8:00 on two days plus 0.5 at 9:00 give a
                        // peak of 1.7. AddArrays throws when a times array is not max_data_length
                        // long, and the catch below then returns full charge.
                        double[] dayStaticCountArray = new double[Constant.max_data_length];
                        foreach (var dayData in networkResult.dayDatas)
                        {
                            dayStaticCountArray = AddArrays(dayStaticCountArray, dayData.times);
                        }
                        if (networkResult.baseType)
                        {
                            dayBaseStaticCount += dayStaticCountArray.Max();
                        }
                        else
                        {
                            dayOutdoorStaticCount += dayStaticCountArray.Max();
                        }
                    }
                    
                    //TemporaryMode dayOutdoorRate 
                    double dayOutdoorRate = dayOutdoorStaticCount / (dayBaseStaticCount + dayOutdoorStaticCount);
                    // Both totals at 0 give 0 / 0 = NaN, treated as no outdoor share. Example:
                    // base 3.2 and outdoor 0.8 give a rate of 0.2.
                    if (double.IsNaN(dayOutdoorRate))
                    {
                        dayOutdoorRate = 0;
                    }

                    SmartLogger.Logger.Info($"InferTemporaryModeMax dayOutdoorStaticCount: {dayOutdoorStaticCount}, dayBaseStaticCount: {dayBaseStaticCount}, dayOutdoorRate: {dayOutdoorRate} ");
                    // This test comes before isMove, so a high outdoor share gives full charge
                    // even when a move was found. The comparison is strict.
                    if (dayOutdoorRate > c_profile_outing_rate)
                    {
                        SmartLogger.Logger.Info($"InferTemporaryModeMax dayOutdoorRate: {dayOutdoorRate} - TemporaryMode: {UserMode.AllFullCharge} ");
                        return UserMode.AllFullCharge;
                    }
                    // Checked before any night weight is summed, so a move alone gives
                    // MoreFullCharge.
                    if (isMove)
                    {
                        SmartLogger.Logger.Info($"InferTemporaryModeMax isMove: {isMove} - TemporaryMode: {UserMode.MoreFullCharge} ");
                        return UserMode.MoreFullCharge;
                    }
                    foreach (var networkResult in nightNetworkResults)
                    {
                        double[] nightStaticCountArray = new double[Constant.max_data_length];
                        foreach (var dayData in networkResult.dayDatas)
                        {
                            nightStaticCountArray = AddArrays(nightStaticCountArray, dayData.times);
                        }

                        // The peaks of the night networks are summed, base and outdoor alike.
                        nightStaticCount += nightStaticCountArray.Max(); 
                    }
                    SmartLogger.Logger.Info($"InferTemporaryModeMax nightStaticCount: {nightStaticCount},  c_statistic_count_threshold:{c_night_statistic_threshold}");
                    // LessFullCharge needs some day weight (above 0.1) and night weight above the
                    // threshold. With no day networks both day totals are 0, so the result falls
                    // through to AllClimping.
                    if ((dayBaseStaticCount + dayOutdoorStaticCount > 0.1) && nightStaticCount > c_night_statistic_threshold)
                    {
                        SmartLogger.Logger.Info($"InferTemporaryModeMax dayNetwork Count: {dayNetworkResults.Count()}, nightNetwork Count: {nightNetworkResults.Count()} - TemporaryMode: {UserMode.LessFullCharge} ");
                        return UserMode.LessFullCharge;
                    }

                    SmartLogger.Logger.Info($"InferTemporaryModeMax  - TemporaryMode: {UserMode.AllClimping}");
                    return UserMode.AllClimping;
                }
                else
                {
                    // Mirror of the branch above with the roles swapped: night networks are split
                    // into base and outdoor, and the day networks give the total compared with the
                    // same night threshold.
                    double nightBaseStaticCount = 0;
                    double nightOutdoorStaticCount = 0;
                    double dayStaticCount = 0;
                    foreach (var networkResult in nightNetworkResults)
                    {
                        double[] nightStaticCountArray = new double[Constant.max_data_length];
                        foreach (var dayData in networkResult.dayDatas)
                        {
                            nightStaticCountArray = AddArrays(nightStaticCountArray, dayData.times);
                        }
                        if (networkResult.baseType)
                        {
                            nightBaseStaticCount += nightStaticCountArray.Max();
                        }
                        else
                        {
                            nightOutdoorStaticCount += nightStaticCountArray.Max();
                        }
                    }
                    
                    //TemporaryMode nightOutdoorRate 
                    double nightOutdoorRate = nightOutdoorStaticCount / (nightBaseStaticCount + nightOutdoorStaticCount);
                    if (double.IsNaN(nightOutdoorRate))
                    {
                        nightOutdoorRate = 0;
                    }

                    SmartLogger.Logger.Info($"InferTemporaryModeMax nightOutdoorStaticCount: {nightOutdoorStaticCount}, nightBaseStaticCount: {nightBaseStaticCount}, nightOutdoorRate: {nightOutdoorRate} ");
                    if (nightOutdoorRate > c_profile_outing_rate)
                    {
                        SmartLogger.Logger.Info($"InferTemporaryMode nightOutdoorRate: {nightOutdoorRate} - TemporaryMode: {UserMode.AllFullCharge} ");
                        return UserMode.AllFullCharge;
                    }
                    if (isMove)
                    {

                        SmartLogger.Logger.Info($"InferTemporaryMode isMove: {isMove} - TemporaryMode: {UserMode.MoreFullCharge} ");
                        return UserMode.MoreFullCharge;
                    }
                    foreach (var networkResult in dayNetworkResults)
                    {
                        double[] dayStaticCountArray = new double[Constant.max_data_length];
                        foreach (var dayData in networkResult.dayDatas)
                        {
                            dayStaticCountArray = AddArrays(dayStaticCountArray, dayData.times);
                        }

                        dayStaticCount += dayStaticCountArray.Max(); 
                    }
                    SmartLogger.Logger.Info($"InferTemporaryModeMax dayStaticCount: {dayStaticCount},  c_statistic_count_threshold:{c_night_statistic_threshold}");
                    // Same test as in the other branch, with the night totals as the required
                    // weight and the day total compared against c_night_statistic_count_threshold.
                    if ((nightBaseStaticCount + nightOutdoorStaticCount > 0.1) && dayStaticCount > c_night_statistic_threshold)
                    {
                        SmartLogger.Logger.Info($"InferTemporaryModeMax nightNetwork Count: {nightNetworkResults.Count()}, dayNetwork Count: {dayNetworkResults.Count()} - TemporaryMode: {UserMode.LessFullCharge} ");
                        return UserMode.LessFullCharge;
                    }

                    SmartLogger.Logger.Info($"InferTemporaryModeMax  - TemporaryMode: {UserMode.AllClimping}");
                    return UserMode.AllClimping;
                }
            }
            catch (System.Exception ex)
            {
                SmartLogger.Logger.Error($"NetworkHelper.InferTemporaryModeMax Has An Exception." + ex.Message);
            }

            // Reached only after an exception: the catch logs it as an error, and the method falls
            // back to full charge.
            return UserMode.AllFullCharge;
        }

        /// <summary>
        /// Merges work and home times into the stored ActiveTime JSON and saves it with
        /// SetActiveTimeOfWeek. A time of -1 means none was found and is replaced by a configured
        /// window boundary. SetWorkAndHomeTime below does the same work but saves with
        /// SetActiveTimeOfDay.
        /// </summary>
        public static void SetWorkAndHomeTimeWeek(double workTime, double homeTime, List<NetworkResultMax> networkResults)
        {
            try
            {
                SmartLogger.Logger.Info("SetWorkAndHomeTime Start.");
                bool reverse = false;
                // The first network's reverse flag picks which configured window supplies the
                // fallbacks; an empty list uses the day window.
                if (networkResults.Count > 0)
                {
                    reverse = networkResults.FirstOrDefault().reverse;
                }
                int day_start = ObjectManager.GeSmartchargeConfigInstance().c_daytable_start;
                int day_end = ObjectManager.GeSmartchargeConfigInstance().c_daytable_end;
                int night_start = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_start;
                int night_end = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_end;

                // The current JSON is loaded first, so fields of ActiveTime that are not set here
                // survive the round trip; a null or empty string starts from a new ActiveTime.
                string activeTimeStr = SmartChargeHelper.GetActiveTime();
                ActiveTime activeTime = new ActiveTime();
                if (!string.IsNullOrEmpty(activeTimeStr))
                {
                    activeTime = JsonConvert.DeserializeObject<ActiveTime>(activeTimeStr);
                }

                if (workTime != -1)
                {
                    // The hour is the floor, and any fractional part becomes 30 minutes: 7.5 gives
                    // "7:30", 7.25 also gives "7:30", and 8.0 gives "8:0" with no zero padding.
                    int work_hour = (int)Math.Floor(workTime);
                    int work_min = (workTime % 1) > 0 ? 30 : 0;
                    activeTime.workTime = $"{work_hour}:{work_min}";

                }
                else
                {
                    // With reverse set the work time falls back to the night window start, so
                    // c_nighttable_start 20 gives "20:0"; otherwise the day window start is used.
                    if (reverse)
                    {
                        activeTime.workTime = $"{night_start}:0";
                    }
                    else
                    {
                        activeTime.workTime = $"{day_start}:0";
                    }
                }
                if (homeTime != -1)
                {
                    int home_hour = (int)Math.Floor(homeTime);
                    int home_min = (homeTime % 1) > 0 ? 30 : 0;
                    activeTime.homeTime = $"{home_hour}:{home_min}";
                }
                else
                {
                    // The home time falls back to the end of the same window the work time used.
                    if (reverse)
                    {
                        activeTime.homeTime = $"{night_end}:0";
                    }
                    else
                    {
                        activeTime.homeTime = $"{day_end}:0";
                    }
                }
                activeTimeStr = JsonConvert.SerializeObject(activeTime);
                // Written to the weekly setting. If an exception occurs earlier, nothing is saved
                // and the catch only logs it.
                SmartChargeHelper.SetActiveTimeOfWeek(activeTimeStr);
                SmartLogger.Logger.Info($"SetWorkAndHomeTime activeTime: {activeTimeStr}");
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info($"SetWorkAndHomeTime Has An Exception {ex.Message}");
            }
        }

        /// <summary>
        /// Same merge as SetWorkAndHomeTimeWeek, including the -1 fallbacks and the half-hour
        /// rounding, but the result is saved with SetActiveTimeOfDay.
        /// </summary>
        public static void SetWorkAndHomeTime(double workTime, double homeTime, List<NetworkResultMax> networkResults)
        {
            try
            {
                SmartLogger.Logger.Info("SetWorkAndHomeTime Start.");
                bool reverse = false;
                if (networkResults.Count > 0)
                {
                    reverse = networkResults.FirstOrDefault().reverse;
                }
                int day_start = ObjectManager.GeSmartchargeConfigInstance().c_daytable_start;
                int day_end = ObjectManager.GeSmartchargeConfigInstance().c_daytable_end;
                int night_start = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_start;
                int night_end= ObjectManager.GeSmartchargeConfigInstance().c_nighttable_end;

                string activeTimeStr = SmartChargeHelper.GetActiveTime();
                ActiveTime activeTime = new ActiveTime();
                if (!string.IsNullOrEmpty(activeTimeStr))
                {
                    activeTime = JsonConvert.DeserializeObject<ActiveTime>(activeTimeStr);
                }


                // Any fractional part again becomes ":30", and -1 falls back to the configured
                // window boundary chosen by reverse.
                if (workTime != -1)
                {
                    int work_hour = (int)Math.Floor(workTime);
                    int work_min = (workTime % 1) > 0 ? 30 : 0;
                    activeTime.workTime = $"{work_hour}:{work_min}";

                }
                else
                {
                    if (reverse)
                    {
                        activeTime.workTime = $"{night_start}:0";
                    }
                    else
                    {
                        activeTime.workTime = $"{day_start}:0";
                    }
                }
                if (homeTime != -1)
                {
                    int home_hour = (int)Math.Floor(homeTime);
                    int home_min = (homeTime % 1) > 0 ? 30 : 0;
                    activeTime.homeTime = $"{home_hour}:{home_min}";
                }
                else
                {
                    if (reverse)
                    {
                        activeTime.homeTime = $"{night_end}:0";
                    }
                    else
                    {
                        activeTime.homeTime = $"{day_end}:0";
                    }
                }
                activeTimeStr = JsonConvert.SerializeObject(activeTime);
                // Written to the daily setting instead of the weekly one.
                SmartChargeHelper.SetActiveTimeOfDay(activeTimeStr);
                SmartLogger.Logger.Info("SetWorkAndHomeTime activeTime: " + activeTimeStr);
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info("SetWorkAndHomeTime Has An Exception " + ex.Message);
            }
        }

        public static void InferUserMode(List<TemporaryUserMode> temporaryUserModes)
        {
        }

        /// <summary>
        /// Counts consecutive 7-day windows that contain records and returns true once there are at
        /// least c_week_profile_minimum of them.
        /// </summary>
        public static bool IsTemporaryModeEnoughWeeks(List<TemporaryUserMode> temporaryUserModes)
        {
            SmartLogger.Logger.Info("IsTemporaryModeEnoughWeeks Start.");
            bool flag = false;
            try
            {
                int c_week_profile_minimum = ObjectManager.GeSmartchargeConfigInstance().c_week_profile_minimum;
                // No records means false.
                if (temporaryUserModes.Count() == 0)
                {
                    SmartLogger.Logger.Info("IsTemporaryModeEnoughWeeks Hasn't Enough Data");
                    return flag;
                }
                var userModes = temporaryUserModes;
                // Windows are anchored on the first element's inferDate, not on calendar weeks, so
                // records dated before that element are never counted.
                DateTime firstDay = temporaryUserModes.First().inferDate.Date;
                int weeks = 0;
                // Each 7-day window with any records adds 1 to weeks, and an empty window ends
                // the loop. With a minimum of 3 and data in every week, weeks goes 1, 2, 3, 4,
                // and stops.
                while (weeks <= c_week_profile_minimum && userModes.Count() > 0)
                {
                    DateTime nextDay = firstDay.AddDays(7);
                    // Each window filters the whole list, so the order of the list matters only
                    // through its first element.
                    userModes = temporaryUserModes.Where(v => v.inferDate.Date >= firstDay && v.inferDate.Date < nextDay).ToList();
                    if (userModes.Count() > 0)
                    {
                        weeks++;
                    }
                    firstDay = nextDay;
                }
                // Example: with a minimum of 3, data in the first two windows and an empty third
                // window, weeks stops at 2 and the result is false.
                if (weeks < c_week_profile_minimum)
                {
                    SmartLogger.Logger.Info($"IsTemporaryModeEnoughWeeks Isn't Match c_week_profile_minimum = {c_week_profile_minimum}");
                    return flag;
                }
                flag = true;
            }
            catch (Exception ex)
            {
                // An exception is logged as an error, and the method returns false.
                SmartLogger.Logger.Error("NetworkHelper.IsTemporaryModeEnoughWeeks Has An Exception." + ex.Message);
            }
            SmartLogger.Logger.Info("IsTemporaryModeEnoughWeeks End.");
            return flag;
        }
        public static bool IsTemporaryModeEnoughDays(List<TemporaryUserMode> temporaryUserModes)
        {
            SmartLogger.Logger.Info("IsTemporaryModeEnoughDays Start.");
            bool flag = false;
            try
            {
                // Counts distinct calendar dates of recodeDate. Ten dates against a minimum of 7
                // gives true; an empty list gives 0 and passes only when the minimum is 0 or less.
                int c_days_profile_minimum = ObjectManager.GeSmartchargeConfigInstance().c_days_profile_minimum;
                int days = temporaryUserModes.GroupBy(v => v.recodeDate.Date).Count();
                if (days >= c_days_profile_minimum)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Error("NetworkHelper.IsTemporaryModeEnoughDays Has An Exception." + ex.Message);
            }
            SmartLogger.Logger.Info("IsTemporaryModeEnoughDays End.");
            return flag;
        }

        public static List<UserMode> HandleUserModeWeekMax(List<TemporaryUserModeOfWeek> temporaryUserModesOfWeek, List<double> attenutionCountWeek)
        {
            //默认全部充满
            UserMode defaultMode = UserMode.AllFullCharge;
            // Index i follows DayOfWeek, so Sunday is 0 and Saturday is 6; a weekday with no
            // record keeps the enum's default value.
            UserMode[] mode = new UserMode[7];
            try
            {
                int c_week_profile_minimum = ObjectManager.GeSmartchargeConfigInstance().c_week_profile_minimum;
                double mode_threshold = ObjectManager.GeSmartchargeConfigInstance().mode_threshold;
                SmartLogger.Logger.Info("InferUserMode Start.");
                if (temporaryUserModesOfWeek.Count() == 0)
                {
                    SmartLogger.Logger.Info("InferUserMode Hasn't Enough Data");
                    // With no records every weekday is full charge, and that mode is also applied
                    // at once through SetUserMode.
                    mode = new UserMode[] { defaultMode, defaultMode, defaultMode, defaultMode, defaultMode, defaultMode, defaultMode };
                    UserModeHelper.SetUserMode(defaultMode);
                }
                else
                {
                    // When several records fall on the same weekday, the later one in the list
                    // wins.
                    foreach (var temporaryUserMode in temporaryUserModesOfWeek)
                    {
                        int index = (int)temporaryUserMode.inferDate.DayOfWeek;
                        mode[index] = temporaryUserMode.userMode;
                    }

                    for(int i=0; i< 7; i++)
                    {
                        // attenutionCountWeek is indexed by the same weekday and must hold 7
                        // values. Otherwise the exception is caught and the partly processed array
                        // is returned. A weekday whose weight is below mode_threshold becomes
                        // AllClimping unless it is Unkown.
                        if(attenutionCountWeek[i] < mode_threshold && mode[i] != UserMode.Unkown)
                        {
                            mode[i] = UserMode.AllClimping;
                        }
                    }
                    
                    // If any weekday is full charge, every weekday that is not AllClimping or
                    // Unkown becomes full charge, including weekdays still holding the default
                    // value.
                    int c_fulmodeCount = mode.Where(x => x ==UserMode.AllFullCharge).Count();
                    int c_lessmodeCount = mode.Where(x => x == UserMode.MoreFullCharge).Count();
                    if (c_fulmodeCount > 0)
                    {
                        for (int i = 0; i < mode.Length; i++)
                        {
                            if (mode[i] != UserMode.AllClimping && mode[i] != UserMode.Unkown)
                            {
                                mode[i] = UserMode.AllFullCharge;
                            }
                        }
                    }
                    else if(c_lessmodeCount > 0)
                    {
                        // c_lessmodeCount counts MoreFullCharge entries. Example: Unkown,
                        // LessFullCharge, MoreFullCharge and AllClimping become Unkown,
                        // MoreFullCharge, MoreFullCharge and AllClimping, so LessFullCharge
                        // survives only when neither full mode is present.
                        for (int i = 0; i < mode.Length; i++)
                        {
                            if (mode[i] != UserMode.AllClimping && mode[i] != UserMode.Unkown)
                            {
                                mode[i] = UserMode.MoreFullCharge;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info("InferUserMode Has An Exception " + ex.Message);
            }
            // Always 7 entries, in DayOfWeek order.
            return mode.ToList();
        }

        /// <summary>
        /// Returns seven copies of the last record's mode. With no records the result is seven
        /// full-charge entries, and unlike HandleUserModeWeekMax nothing is applied.
        /// </summary>
        public static List<UserMode> HandleUserModeMax(List<TemporaryUserMode> temporaryUserModes)
        {
            //默认全部充满
            UserMode defaultMode = UserMode.AllFullCharge;
            UserMode[] mode = { defaultMode, defaultMode, defaultMode, defaultMode, defaultMode, defaultMode, defaultMode };
            try
            {
                SmartLogger.Logger.Info("InferUserMode Start.");
                if (temporaryUserModes.Count() == 0)
                {
                    SmartLogger.Logger.Info("InferUserMode Hasn't Enough Data");
                }
                else
                {
                    UserMode lastMode = temporaryUserModes.Last().userMode;
                    for (int i = 0; i < 7; i++)
                    {
                        mode[i] = lastMode;
                    }
                }
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info("InferUserMode Has An Exception " + ex.Message);
            }
            return mode.ToList();
        }

        public static void InferUserModleMax(List<UserMode> modes, bool enough)
        {
            try
            {
                // Picks one mode from the weekday list, applies it through UserModeHelper and then
                // stores the list.
                SmartLogger.Logger.Info("InferUserModeMax Start.");
                double c_active_rate_factor = ObjectManager.GeSmartchargeConfigInstance().c_active_rate_factor;
                UserMode userMode = UserMode.AllFullCharge;
                string modesStr = JsonConvert.SerializeObject(modes, Formatting.Indented);
                double c_morining_profile_active_rate_min = ObjectManager.GeSmartchargeConfigInstance().c_morining_profile_active_rate_min;
                double c_morining_profile_modern_rate_min = ObjectManager.GeSmartchargeConfigInstance().c_morining_profile_modern_rate_min;
                // all_day and last_active_rate come from the static fields, so MakeDataMax must
                // have run earlier in the process for them to be non-zero.
                double modsRate = SmartStandbyHelper.GetSmartStandbyModsRate(all_day);
                bool invalidDataExist = modes.Where(x => x == UserMode.Unkown).Count() > 0;
                // Set only when both scaled rates fall below their minimums. Example: a rate of
                // 0.4 with factor 1.5 gives 0.6, under a minimum of 0.7. If the mods rate 0.5
                // gives 0.75 against a minimum of 0.6, the flag stays false.
                bool unEnoughRateFlag = last_active_rate * c_active_rate_factor < c_morining_profile_active_rate_min && c_active_rate_factor * modsRate < c_morining_profile_modern_rate_min;

                SmartLogger.Logger.Info($"InferUserModeMax last_active_rate:{last_active_rate}, activeRate:{last_active_rate * c_active_rate_factor}, modsRate:{c_active_rate_factor * modsRate}, unEnoughRateFlag:{unEnoughRateFlag}");
                // Without enough data the result is full charge, whatever the list holds.
                if (!enough)
                {
                    userMode = UserMode.AllFullCharge;
                    UserModeHelper.SetUserMode(userMode);
                }
                else
                {
                    // Priority runs full charge, then MoreFullCharge, then LessFullCharge, and the
                    // first mode present decides.
                    int c_fulmodeCount = modes.Where(x => x == UserMode.AllFullCharge).Count();
                    int c_morefullmodeCount = modes.Where(x => x == UserMode.MoreFullCharge).Count();
                    int c_lessfullmodeCount = modes.Where(x => x == UserMode.LessFullCharge).Count();
                    
                    //进行简单判断，但这里可能会有误判情况的
                    if (c_fulmodeCount > 0)
                    {
                        // In each of the three mode branches, low rates replace the mode with
                        // AllClimping applied through SetUserModeTimer with 3.
                        if (unEnoughRateFlag)
                        {
                            userMode = UserMode.AllClimping;
                            UserModeHelper.SetUserModeTimer(userMode, 3);
                        }
                        else
                        {
                            userMode = UserMode.AllFullCharge;
                            UserModeHelper.SetUserMode(userMode);
                           
                        }
                    }
                    else if (c_morefullmodeCount > 0)
                    {
                        if (unEnoughRateFlag)
                        {
                            userMode = UserMode.AllClimping;
                            UserModeHelper.SetUserModeTimer(userMode, 3);
                        }
                        else
                        {
                            userMode = UserMode.MoreFullCharge;
                            UserModeHelper.SetUserMode(userMode);
                        }
                    }
                    else if(c_lessfullmodeCount > 0)
                    {
                        if (unEnoughRateFlag)
                        {
                            userMode = UserMode.AllClimping;
                            UserModeHelper.SetUserModeTimer(userMode, 3);
                        }
                        else
                        {
                            userMode = UserMode.LessFullCharge;
                            // LessFullCharge is applied through the timer call with 2, while the
                            // two full modes use SetUserMode directly.
                            UserModeHelper.SetUserModeTimer(userMode, 2);
                        }
                    }
                    else
                    {
                        // Reached when none of the three charge modes is present. Without Unkown
                        // entries AllClimping is set directly; with them it goes through the timer
                        // with 3 when the rates are low and with 1 otherwise.
                        if (!invalidDataExist)
                        {
                            SmartLogger.Logger.Info("InferUserModeMax invalidDataExist false.");
                            userMode = UserMode.AllClimping;
                            UserModeHelper.SetUserMode(userMode);
                        }
                        else
                        {
                            SmartLogger.Logger.Info("InferUserModeMax invalidDataExist true.");
                            if (unEnoughRateFlag)
                            {
                                userMode = UserMode.AllClimping;
                                UserModeHelper.SetUserModeTimer(userMode, 3);
                            }
                            else
                            {
                                userMode = UserMode.AllClimping;
                                UserModeHelper.SetUserModeTimer(userMode, 1);
                            }
                        }
                       
                    }
                }
                // The list is stored as indented JSON in both branches, after the mode; an
                // exception before this point skips it.
                UserModeHelper.SetUserModeWeeks(modesStr);
            }
            catch (Exception ex)
            {
                SmartLogger.Logger.Info("InferUserModeMax Has An Exception " + ex.Message);
            }
            finally
            {
                SmartLogger.Logger.Info("InferUserModeMax End.");
            }
        }

        public static void TramsformMax(List<NetworkData> usableDatas, List<NetworkResultMax> networkResults)
        {
            // No try or catch here, so exceptions reach the caller, unlike Tramsform.
            DateTime now = DateTime.Now;

            double c_attenuation_a = ObjectManager.GeSmartchargeConfigInstance().c_attenuation_a;
            double c_attenuation_d = ObjectManager.GeSmartchargeConfigInstance().c_attenuation_d;
            // Slots earlier than this hour are moved past hour 24, so a night that crosses
            // midnight stays on one day's row.
            int c_nighttable_end = ObjectManager.GeSmartchargeConfigInstance().c_nighttable_end;

            var netIdGroups = usableDatas.GroupBy(x => x.netId);
            foreach (var networkIdItems in netIdGroups)
            {
                NetworkResultMax networkResult = new NetworkResultMax();
                networkResult.netId = networkIdItems.Key;
                networkResult.recordCount = networkIdItems.Count();
                var resultDatas = networkIdItems.GroupBy(x => x.recordDate.Date);
                foreach (var networkDateItems in resultDatas)
                {
                    var dayData = new DayDataMax();
                    dayData.recordDate = networkDateItems.Key;
                    // Uses the current time, not midnight, and truncates. A recordDate of
                    // yesterday, checked at 10:00 today, gives 1.4 and then 1.
                    dayData.duration = (int)(now - dayData.recordDate).TotalDays;

                    // The day's weight comes from the first record's attenuationCount, as written
                    // by MakeDataMax or copied by FillingMax; records with 0 there make the day
                    // count for nothing.
                    dayData.attenutionCount = networkDateItems.First().attenuationCount; 

                    // Records are not sorted here, so firstTimeIndex and lastTimeIndex follow list
                    // order. They are the earliest and latest slots only when the day's records
                    // arrive in slot order.
                    foreach (var eachTimeItem in networkDateItems)
                    {
                        int timeIndex = 0;
                        double timePoint = eachTimeItem.hour + 0.5 * eachTimeItem.half;
                        
                        // Example with c_nighttable_end 6: 7:00 gives index 14, 23:30 gives 47 and
                        // 2:30 gives 2 * 26.5 = 53, so indices span 12 to 59. Every times array
                        // must be long enough for the highest shifted index.
                        if (timePoint >= c_nighttable_end)
                        {
                            timeIndex = (int)(timePoint * 2);
                        }
                        else
                        {
                            timeIndex = (int)(2 * (timePoint + 24));
                        }

                        // A repeated slot writes the same value here but is added again to
                        // staticCountArray and dayStaticCount.
                        dayData.times[timeIndex] = dayData.attenutionCount;
                        networkResult.staticCountArray[timeIndex] += dayData.attenutionCount; //静态统计
                                                                                              // 统计出勤频率 -统计单日的有效网e
                        networkResult.acCount += (eachTimeItem.ac == 1 ? 1 : 0);

                        //统计天的总衰减时间
                        dayData.dayStaticCount += dayData.attenutionCount;
                        //统计天的开始时间
                        if (dayData.times[timeIndex] != 0 && dayData.firstTimeIndex == -1)
                        {
                            dayData.firstTimeIndex = timeIndex;
                        }
                        //统计天的结束时间
                        if (dayData.times[timeIndex] != 0)
                        {
                            dayData.lastTimeIndex = timeIndex;
                        }
                    }
                    //在运算哪天都是，网络添加每一天的数据
                    networkResult.dayDatas.Add(dayData);
                }
                //每个netId的总权重
                networkResult.staticCount = networkResult.dayDatas.Sum(x => x.dayStaticCount);
                //计算每个网络的权重平均值
                for (int i = 0; i < Constant.max_data_length; i++)
                {
                    // Slot times above 24 stand for hours after midnight of the record day.
                    double slotTime = i / 2.0;
                    //每个时间轴的权重计算
                    double slotWeight = networkResult.dayDatas.Sum(x => x.times[i]);//计算每个点的权重
                    // Example: equal weights at 23:00 (index 46) and 1:00 (index 50) give 0.5 * 23
                    // + 0.5 * 25 = 24.0, which DivideDayAndNightMax then compares with the shifted
                    // night window. A total weight of 0 gives NaN.
                    double slotShare = slotWeight / networkResult.staticCount;//计算每个时间点占比
                    double weightedTime = slotShare * slotTime;
                    networkResult.meanTime += weightedTime;
                    // Logs one line per slot per network, so its volume grows with
                    // max_data_length.
                    SmartLogger.Logger.Info($"{networkResult.netId} time {slotTime} {slotWeight} - {slotShare} - {weightedTime}");
                }
                // Appended to the caller's list; the logging loop below also covers entries that
                // were already there.
                networkResults.Add(networkResult);
            }

            foreach (var networkResult in networkResults)
            {
                SmartLogger.Logger.Info($"netId {networkResult.netId}  staticCount: {networkResult.staticCount}, meanTime: {networkResult.meanTime}");
                foreach (var dayData in networkResult.dayDatas)
                {
                    SmartLogger.Logger.Info($"{dayData.recordDate} dayDuration:{dayData.duration}, datAttenution:{dayData.attenutionCount}, dayAttenuationArray:[{string.Join(" , ", dayData.times)}]\n");
                }

            }
        }
        /// <summary>
        /// 查找上下班的时间 >20 & 防止数据记录错误也推算
        /// </summary>
        /// <param name="networkResults"></param>
        /// <returns></returns>
        public static (double worktime, double hometime, bool isMove) FindWorkAndMoveData(List<NetworkResult> networkResults)
        {
            // -1 means no time was found, and the SetWorkAndHomeTime methods treat that value as a
            // request for the configured default.
            int workTimeIndex = -1;
            int homeTimeIndex = -1;
            bool isMove = false;
            try
            {
                var dayNetworkResults = networkResults.Where(x => x.dayType);
                var nightNetworkResults = networkResults.Where(x => !x.dayType);

                // Move detection compares day networks with night networks, so both kinds must
                // exist; otherwise all three results keep their initial values.
                if (dayNetworkResults.Count() == 0 || nightNetworkResults.Count() == 0)
                {
                    SmartLogger.Logger.Info($"FindWorkAndMoveData No Enough DayNetwork (dayNetworkResults:{dayNetworkResults.Count()}) Or NightNetwork  (nightNetworkResults:{nightNetworkResults.Count()}) Data, Calculate MoveCount Need DayId Swith To NightId.");
                    return (workTimeIndex, homeTimeIndex, isMove);
                }

                foreach (var dayNetwork in dayNetworkResults)
                {
                    foreach (var dayData in dayNetwork.dayDatas)
                    {
                        foreach (var nightNetwork in nightNetworkResults)
                        {
                            // A move needs a night network whose same-date first slot is at least
                            // two slots after the day's last slot. A last index of 35 (17:30)
                            // matches a night start of 37 but not one of 36.
                            var nightData = nightNetwork.dayDatas.Where(x => x.recordDate.Date == dayData.recordDate.Date && x.firstTimeIndex > dayData.lastTimeIndex + 1);
                            if(nightData.Count() > 0)
                            {
                                dayData.isMove = true;
                                // The day's weight is added on top of whatever moveCountArray
                                // already holds, since this method does not clear it. A
                                // lastTimeIndex of -1 would throw here, and the catch keeps the -1
                                // results.
                                dayNetwork.moveCountArray[dayData.lastTimeIndex] += dayData.attenutionCount;
                                SmartLogger.Logger.Info($"FindWorkAndMoveData NetId {dayNetwork.netId} {dayData.recordDate} move at {dayData.lastTimeIndex / 2.0}, night:{nightData.First().firstTimeIndex / 2.0}");
                                // Stops at the first matching night network, so each day adds its
                                // weight at most once.
                                break;
                            }
                        }
                    }
                }
                double[] moveCountArray = new double[Constant.simple_data_length];
                double[] staticCountArray = new double[Constant.simple_data_length];
                foreach (var result in dayNetworkResults)
                {
                    staticCountArray = AddArrays(staticCountArray, result.staticCountArray);
                    moveCountArray = AddArrays(moveCountArray, result.moveCountArray);
                    SmartLogger.Logger.Info($"FindWorkAndMoveData NetId {result.netId} MoveData at [{string.Join(" , ", result.moveCountArray)}]\n");
                }
                // Any summed slot above 0.2 counts as a move.
                isMove = moveCountArray.Where(x => x > 0.2).Count() > 0;

                if (isMove)
                {
                    // Takes the earliest slot above 0.2, not the largest one: 0.3 at index 34 and
                    // 0.9 at index 36 give index 34, a home time of 17.0.
                    var maxIndexValue = moveCountArray.Select((value, index) => new { value, index }).Where(x=>x.value> 0.2).FirstOrDefault();
                    homeTimeIndex = maxIndexValue.index;
                }
                // The work time is the earliest slot where the summed day-network weight exceeds
                // 0.2.
                var nightIndexValue = staticCountArray.Select((value, index) => new { value, index }).Where(x => x.value > 0.2);
                
                if (nightIndexValue.Count() > 0)
                {
                    workTimeIndex = nightIndexValue.FirstOrDefault().index;
                }
            }
            catch (System.Exception ex)
            {
                SmartLogger.Logger.Error("NetworkHelper.FindWorkAndMoveData Has An Exception." + ex.Message);
            }
            // Indices become hours by halving, so index 17 gives 8.5; -1 stays -1.
            double workTime = (workTimeIndex == -1 ? -1 : workTimeIndex / 2.0);
            double homeTime = (homeTimeIndex == -1 ? -1 : homeTimeIndex / 2.0);
            SmartLogger.Logger.Info($"FindWorkAndMoveData WorkIndex:{workTimeIndex}, WorkTime:{workTime}, HomeIndex:{homeTimeIndex},HomeTime:{homeTime} isMove:{isMove}");
            return (workTime, homeTime, isMove);
        }
        /// <summary>
        /// 查找上下班的时间 >20 & 防止数据记录错误也推算
        /// </summary>
        /// <param name="networkResults"></param>
        /// <returns></returns>
        public static (double worktime, double hometime, bool isMove) FindWorkAndMoveDataMax(List<NetworkResultMax> networkResults)
        {
            // Like FindWorkAndMoveData but on shifted indices with configured thresholds. It also
            // handles the reverse case, where night base networks hand over to day outdoor ones.
            int workTimeIndex = -1;
            int homeTimeIndex = -1;
            bool isMove = false;
            bool reverse = false;
            try
            {
                if (networkResults.Count > 0)
                {
                    // Reverse is read from the first network, matching the single value
                    // DivideDayAndNightMax sets on all of them.
                    reverse = networkResults.FirstOrDefault().reverse;
                }
                double c_move_threshold = ObjectManager.GeSmartchargeConfigInstance().c_move_threshold;
                double c_morning_activities_decision_count = ObjectManager.GeSmartchargeConfigInstance().c_morning_activities_decision_count;
                double c_evening_activities_decision_count = ObjectManager.GeSmartchargeConfigInstance().c_evening_activities_decision_count;
                // ToList evaluates each partition once, so the counts and loops below all see the
                // same sets.
                var dayNetworkResults = networkResults.Where(x => x.dayType).ToList<NetworkResultMax>();
                var nightNetworksResult = networkResults.Where(x => !x.dayType).ToList<NetworkResultMax>();
                var dayBaseNetworksResults = dayNetworkResults.Where(x => x.baseType).ToList<NetworkResultMax>();
                var dayOutNetworkResults = dayNetworkResults.Where(x => !x.baseType).ToList<NetworkResultMax>();
                var nightBaseNetworksResults = nightNetworksResult.Where(x => x.baseType).ToList<NetworkResultMax>();
                var nightOutNetworkResults = nightNetworksResult.Where(x => !x.baseType).ToList<NetworkResultMax>();

                // Both day and night networks are required before any base or outdoor split is
                // tried.
                if (dayNetworkResults.Count() == 0 || nightNetworksResult.Count() == 0)
                {
                    SmartLogger.Logger.Info($"FindWorkAndMoveDataMax reverse:{reverse},  No Enough DayNetwork (dayNetworkResults:{dayNetworkResults.Count()}) Or NightNetwork  (nightNetworksResult:{nightNetworksResult.Count()}) Data.");
                    return (workTimeIndex, homeTimeIndex, isMove);
                }

                //reset moveCount数组=0
                foreach (var networkResult in dayBaseNetworksResults)
                {
                    // Only base networks are cleared, so moves counted in an earlier call do not
                    // add up here; the moveCountArray of outdoor networks is left as it was.
                    Array.Clear(networkResult.moveCountArray, 0, networkResult.moveCountArray.Length);
                }
                foreach (var networkResult in nightBaseNetworksResults)
                {
                    Array.Clear(networkResult.moveCountArray, 0, networkResult.moveCountArray.Length);
                }
                //不倒班
                if (!reverse)
                {
                    // Without reverse, a move is a day base network handing over to a night
                    // outdoor network, so both sets must be non-empty.
                    if (dayBaseNetworksResults.Count() == 0 || nightOutNetworkResults.Count() == 0)
                    {
                        SmartLogger.Logger.Info($"FindWorkAndMoveData No Enough DayNetwork (dayNetworkResults:{dayBaseNetworksResults.Count()}) Or NightNetwork  (nightNetworkResults:{nightOutNetworkResults.Count()}) Data, Calculate MoveCount Need DayId Swith To NightId.");
                        return (workTimeIndex, homeTimeIndex, isMove);
                    }

                    foreach (var baseNetwork in dayBaseNetworksResults)
                    {
                        foreach (var dayData in baseNetwork.dayDatas)
                        {
                            foreach (var outNetwork in nightOutNetworkResults)
                            {
                                // Same rule as FindWorkAndMoveData: the same date and a start at
                                // least two slots after the base day's last slot, here on shifted
                                // indices.
                                var nightData = outNetwork.dayDatas.Where(x => x.recordDate.Date == dayData.recordDate.Date && x.firstTimeIndex > dayData.lastTimeIndex + 1);
                                if (nightData.Count() > 0)
                                {
                                    dayData.isMove = true;
                                    baseNetwork.moveCountArray[dayData.lastTimeIndex] += dayData.attenutionCount;
                                    SmartLogger.Logger.Info($"FindWorkAndMoveDataMax NetId {baseNetwork.netId} {dayData.recordDate} move at {dayData.lastTimeIndex / 2.0}, night:{nightData.First().firstTimeIndex / 2.0}");
                                    // The first matching outdoor network ends the search, so each
                                    // base day adds its weight once at most.
                                    break;
                                }
                            }
                        }
                    }


                    double[] moveCountArray = new double[Constant.max_data_length];
                    double[] staticCountArray = new double[Constant.max_data_length];
                    foreach (var result in dayBaseNetworksResults)
                    {
                        moveCountArray = AddArrays(moveCountArray, result.moveCountArray);
                        SmartLogger.Logger.Info($"FindWorkAndMoveDataMax NetId {result.netId} MoveData at [{string.Join(" , ", result.moveCountArray)}]\n");
                    }
                    // Inclusive comparison, so a slot exactly at c_move_threshold counts as a
                    // move.
                    isMove = moveCountArray.Where(x => x >= c_move_threshold).Count() > 0;

                    if (isMove)
                    {
                        // If no slot reaches the evening count, this yields null and the home
                        // time stays -1.
                        var maxIndexValue = moveCountArray.Select((value, index) => new { value, index }).Where(x => x.value >= c_evening_activities_decision_count).FirstOrDefault();
                        if (maxIndexValue != null) homeTimeIndex = maxIndexValue.index;
                    }
                    // The work time uses the weight of all day networks, base and outdoor, while
                    // moves use only base networks.
                    foreach (var result in dayNetworkResults)
                    {
                        staticCountArray = AddArrays(staticCountArray, result.staticCountArray);
                    }
                    // Earliest slot whose summed weight reaches
                    // c_morning_activities_decision_count; the index may be shifted and is wrapped
                    // back to clock time at the end.
                    var nightIndexValue = staticCountArray.Select((value, index) => new { value, index }).Where(x => x.value >= c_morning_activities_decision_count);

                    if (nightIndexValue.Count() > 0)
                    {
                        workTimeIndex = nightIndexValue.FirstOrDefault().index;
                    }
                }
                else //倒班
                {
                    // In reverse mode, a move is a night base network handing over to a day
                    // outdoor network.
                    if (nightBaseNetworksResults.Count() == 0 || dayOutNetworkResults.Count() == 0)
                    {
                        SmartLogger.Logger.Info($"FindWorkAndMoveData reverse:{reverse}, No Enough DayNetwork (nightBaseNetworksResults:{nightBaseNetworksResults.Count()}) Or NightNetwork  (dayOutNetworkResults:{dayOutNetworkResults.Count()}) Data, Calculate MoveCount Need Night Swith To DayId.");
                        return (workTimeIndex, homeTimeIndex, isMove);
                    }

                    //晚上出去的用户，
                    foreach (var baseNetwork in nightBaseNetworksResults)
                    {
                        foreach (var dayData in baseNetwork.dayDatas)
                        {
                            foreach (var outNetwork in dayOutNetworkResults)
                            {
                                // The test does not depend on the outdoor network, so a base day
                                // whose last index is below 10 is skipped entirely.
                                if (dayData.lastTimeIndex < 10)
                                {
                                    break;
                                }
                                DateTime nextDate = dayData.recordDate.AddDays(1).Date;
                                bool moveFound = false;
                                var currentDayNetwork = outNetwork.dayDatas.Where(x => x.recordDate.Date == dayData.recordDate.Date);
                                if (currentDayNetwork.Count() > 0)
                                {
                                    var data = currentDayNetwork.First();
                                    double firstTime = 0;
                                    double lastTime = 0;
                                    double firstTime1 = 0;
                                    double lastTime1 = 0;
                                    // Shifted indices are turned back into clock hours so that
                                    // times on both sides of midnight compare as times of day.
                                    firstTime = (double)dayData.firstTimeIndex / 2;
                                    //优化时间对比
                                    if (firstTime >= 24)
                                    {
                                        firstTime -= 24;
                                    }
                                    lastTime = (double)dayData.lastTimeIndex / 2;
                                    if (lastTime >= 24)
                                    {
                                        lastTime -= 24;
                                    }

                                    firstTime1 = (double)data.firstTimeIndex / 2;
                                    if (firstTime1 >= 24)
                                    {
                                        firstTime1 -= 24;
                                    }
                                    lastTime1 = (double)data.firstTimeIndex / 2;
                                    if (lastTime1 >= 24)
                                    {
                                        lastTime1 -= 24;
                                    }
                                    // Example: a base last index of 52 gives 26.0 and then 2.0; an
                                    // outdoor first index of 20 gives 10.0, which is above 2.5, so
                                    // a move is recorded at index 52.
                                    if (firstTime1 > lastTime + 0.5)
                                    {
                                        moveFound = true;
                                    }
                                    if (moveFound)
                                    {
                                        dayData.isMove = true;
                                        baseNetwork.moveCountArray[dayData.lastTimeIndex] += dayData.attenutionCount;
                                        SmartLogger.Logger.Info($"FindWorkAndMoveDataMax NetId {baseNetwork.netId} {dayData.recordDate} move at {dayData.lastTimeIndex / 2.0}, night:{data.firstTimeIndex / 2.0}");
                                    }
                                }
                                // Also counts an outdoor start on the following date with an index
                                // from 48 to 57 (0:00 to 4:30 after the shift) that lies more than
                                // one slot past the base day's last slot. Example: base last 40
                                // and next-day outdoor first 50 give a move.
                                var nightData = outNetwork.dayDatas.Where(x => (x.recordDate.Date == nextDate && x.firstTimeIndex >= 48 && x.firstTimeIndex <= 57 && x.firstTimeIndex > dayData.lastTimeIndex + 1));

                                if (nightData.Count() > 0)
                                {
                                    dayData.isMove = true;
                                    // There is no break in this loop, so one base day can add its
                                    // weight twice for each outdoor network that matches both
                                    // checks.
                                    baseNetwork.moveCountArray[dayData.lastTimeIndex] += dayData.attenutionCount;
                                    SmartLogger.Logger.Info($"FindWorkAndMoveDataMax NetId {baseNetwork.netId} {dayData.recordDate} move at {dayData.lastTimeIndex / 2.0}, night:{nightData.First().firstTimeIndex / 2.0}");
                                }
                            }
                        }
                    }


                    double[] moveCountArray = new double[Constant.max_data_length];
                    double[] staticCountArray = new double[Constant.max_data_length];
                    // Move sums come from the night base networks only, the ones the loop above
                    // wrote to.
                    foreach (var result in nightBaseNetworksResults)
                    {
                        moveCountArray = AddArrays(moveCountArray, result.moveCountArray);
                        SmartLogger.Logger.Info($"FindWorkAndMoveDataMax NetId {result.netId} MoveData at [{string.Join(" , ", result.moveCountArray)}]\n");
                    }
                    isMove = moveCountArray.Where(x => x >= c_move_threshold).Count() > 0;

                    if (isMove)
                    {
                        var maxIndexValue = moveCountArray.Select((value, index) => new { value, index }).Where(x => x.value >= c_evening_activities_decision_count).FirstOrDefault();
                        if (maxIndexValue != null) homeTimeIndex = maxIndexValue.index;
                    }
                    // The work time uses the summed weight of all night networks, base and
                    // outdoor.
                    foreach (var result in nightNetworksResult)
                    {
                        staticCountArray = AddArrays(staticCountArray, result.staticCountArray);
                    }
                    var nightIndexValue = staticCountArray.Select((value, index) => new { value, index }).Where(x => x.value >= c_morning_activities_decision_count);

                    if (nightIndexValue.Count() > 0)
                    {
                        workTimeIndex = nightIndexValue.FirstOrDefault().index;
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                SmartLogger.Logger.Error("NetworkHelper.FindWorkAndMoveDataMax Has An Exception." + ex.Message);
            }
            // Shifted indices are wrapped back to clock time. Index 53 gives 26.5 and then 2.5, and
            // index 48 gives 0.
            double workTime = (workTimeIndex == -1 ? -1 : workTimeIndex / 2.0 >= 24 ? (workTimeIndex / 2.0 - 24) : workTimeIndex / 2.0);
            double homeTime = (homeTimeIndex == -1 ? -1 : homeTimeIndex / 2.0 >= 24 ? (homeTimeIndex / 2.0 - 24) : homeTimeIndex / 2.0);
            SmartLogger.Logger.Info($"FindWorkAndMoveDataMax WorkIndex:{workTimeIndex}, WorkTime:{workTime}, HomeIndex:{homeTimeIndex},HomeTime:{homeTime} isMove:{isMove}");
            return (workTime, homeTime, isMove);
        }

        /// <summary>
        /// Returns a new array with the element-wise sums and leaves both inputs unchanged. The
        /// callers seed it with new arrays of a fixed length, so every array they pass must have
        /// that same length.
        /// </summary>
        private static double[] AddArrays(double[] array1, double[] array2)
        {

            // Different lengths throw ArgumentException; the callers above catch it and fall back
            // to their defaults.
            if (array1.Length != array2.Length)
                throw new ArgumentException("Arrays must be of the same length.");

            double[] result = new double[array1.Length];

            for (int i = 0; i < array1.Length; i++)
            {
                result[i] = array1[i] + array2[i];
            }

            return result;
        }
    }
}
