/*
 * Reports two smart-standby facts: whether an Autonomic active-hours list is stored in the
 * registry, and what share of recent days saw a wake started by Smart Standby, counted from the
 * Operational event log. The log scan switches the thread culture while reading and restores it in
 * finally.
 */
using CalenderService;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace WpfApp2.Helper
{
    public class SmartStandbyHelper
    {
        /// <summary>
        /// True only for a non-empty string array; a missing value or one of another kind reads as
        /// null and gives false.
        /// </summary>
        public static bool IsEnableByAuto()
        {
            string[] oriAutonomicArray = RegistryHelperEx.GetMachineRegItemVal<string[]>(Constant.SMARTSTANDBY_PATH + "\\" + "Autonomic", Constant.SMARTSTANDBY_ACTIVE_HOURS);
            if (oriAutonomicArray != null && oriAutonomicArray.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Counts distinct calendar days with at least one matching wake since local midnight
        /// allDay days ago and divides by allDay; for allDay 7 with wakes on 3 days the rate is
        /// 3/7, about 0.43. Returns 0 when the log cannot be read.
        /// </summary>
        public static double GetSmartStandbyModsRate(int allDay)
        {
            double smartStandbyModsRate = 0;

            List<String> list = new List<string>();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            EventLogReader eventLogReader = null;
            try
            {
                // Local midnight in UTC, as the Z suffix says.
                var allDayDate = DateTime.Now.AddDays(-allDay).Date.ToUniversalTime();
                // Formats the bound as the ISO timestamp with nanosecond digits that SystemTime is
                // compared against in the XPath filter.
                var queryDate = $"{allDayDate.Year}-{allDayDate.Month.ToString("D2")}-{allDayDate.Day.ToString("D2")}" +
                    $"T{allDayDate.Hour.ToString("D2")}:{allDayDate.Minute.ToString("D2")}:{allDayDate.Second.ToString("D2")}.000000000Z";
                var logName = "Evritra-Power-SmartStandby/Operational";
                var xPathQuery = $"*[System[TimeCreated[@SystemTime >= '{queryDate}']]]";
                var eventLogQuery = new EventLogQuery(logName, PathType.LogName, xPathQuery);
                eventLogReader = new EventLogReader(eventLogQuery);
                // Descriptions are formatted in the thread's culture, so it is English while the
                // log is read, whatever the display language.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                for (var eventInstance = eventLogReader.ReadEvent(); eventInstance != null; eventInstance = eventLogReader.ReadEvent())
                {
                    // An exact text match, which depends on the culture having been set to en-US
                    // above.
                    if (eventInstance.FormatDescription() == "The wake was initiated by Smart Standby.")
                    {
                        // The key is the event's local date as text, so several wakes on one day
                        // count once.
                        if (!list.Contains(eventInstance.TimeCreated?.Date.ToString()))
                        {
                            list.Add(eventInstance.TimeCreated?.Date.ToString());
                        }
                    }
                    // Each record is disposed as soon as it has been checked.
                    eventInstance.Dispose();
                }
                smartStandbyModsRate = (double)list.Count() / allDay;
                // The window spans today plus allDay earlier days, so up to allDay+1 distinct
                // dates can match; with allDay 7 a wake every day gives 8/7, which is capped to 1.
                if (smartStandbyModsRate > 1)
                {
                    smartStandbyModsRate = 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"GetSmartStandbyModsRate Has An Exception: {ex.Message}");
            }
            finally
            {
                eventLogReader?.Dispose();
                // Restored even after an exception so the caller's thread keeps its own culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            return smartStandbyModsRate;
        }
    }
}
