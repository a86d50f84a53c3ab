using CalenderService;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

namespace WpfApp2.Helper
{
    public class SmartStandbyHelper
    {
        public static bool IsEnableByAuto()
        {
            // Auto is taken as enabled when the stored active-hours multi-string exists and has at
            // least one entry.
            string[] oriAutonomicArray = RegistryHelperEx.GetMachineRegItemVal<string[]>(Constant.SMARTSTANDBY_PATH + "\\" + "Autonomic", Constant.SMARTSTANDBY_ACTIVE_HOURS);
            if (oriAutonomicArray != null && oriAutonomicArray.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Ratio of distinct days, over the last allDay days, with at least one Smart Standby wake,
        /// capped at 1. For example, wakes on 3 distinct days over 7 days gives about 0.43. Zero or
        /// negative allDay is not guarded against.
        /// </summary>
        public static double GetSmartStandbyModsRate(int allDay)
        {
            double smartStandbyModsRate = 0;

            List<String> list = new List<string>();
            try
            {
                var allDayDate = DateTime.Now.AddDays(-allDay).Date;
                // Local midnight is formatted as if it were UTC with a Z suffix, so the window
                // edge shifts by the machine's UTC offset.
                var queryDate = $"{allDayDate.Year}-{allDayDate.Month.ToString("D2")}-{allDayDate.Day.ToString("D2")}" +
                    $"T{allDayDate.Hour.ToString("D2")}:{allDayDate.Minute.ToString("D2")}:{allDayDate.Second.ToString("D2")}.000000000Z";
                var logName = "Evritra-Power-SmartStandby/Operational";
                var xPathQuery = $"*[System[TimeCreated[@SystemTime >= '{queryDate}']]]";
                var eventLogQuery = new EventLogQuery(logName, PathType.LogName, xPathQuery);
                var eventLogReader = new EventLogReader(eventLogQuery);

                for (var eventInstance = eventLogReader.ReadEvent(); eventInstance != null; eventInstance = eventLogReader.ReadEvent())
                {
                    // Matching is done on the localized description text, so only an English
                    // message matches.
                    if (eventInstance.FormatDescription() == "The wake was initiated by Smart Standby.")
                    {
                        var des = eventInstance.FormatDescription();

                        if (!list.Contains(eventInstance.TimeCreated?.Date.ToString()))
                        {
                            list.Add(eventInstance.TimeCreated?.Date.ToString());
                        }
                    }
                }
                // Dates are de-duplicated as strings, so several wakes on one day count once.
                smartStandbyModsRate = (double)list.Count() / allDay;
                if (smartStandbyModsRate > 1)
                {
                    smartStandbyModsRate = 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"GetSmartStandbyModsRate Has An Exception: {ex.Message}");
            }
            return smartStandbyModsRate;
        }
    }
}
