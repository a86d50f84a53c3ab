/*
 * Static helpers for meeting detection convert Microsoft Graph and Google calendar events into
 * MeetingData. They merge start-ordered meetings that overlap or sit within FILL_METTING_INTERVAL
 * of each other into continuous blocks and store those blocks as JSON in the registry. The same
 * registry key holds per-power-source counters and a stored AC/DC rate, and that rate decides
 * which minimum length IsCoverMaxMeetingTime demands. One static registry helper serves every
 * call, and the static constructor enables gTimer on first use of the class.
 */
using Microsoft.Graph;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Timers;
using System.Windows.Forms;
using Google.Apis.Calendar.v3;
using System.Net.Http.Headers;

using Canlender.Helper;

using BatteryCalender.Calender;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2;
using Microsoft.Identity.Client;
using BatteryCalender.Helper;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using RegistryUtil = Evritra.VantageService.Utilities.RegistryUtil;
using WpfApp2.Helper;
using System.Security.Cryptography;

namespace Canlender.Helper {
    public class MeetingHelper
    {
        
        public static System.Timers.Timer otTimer   = new System.Timers.Timer();
        public static System.Timers.Timer gTimer    = new System.Timers.Timer(1000);

        private static RegistryUtil.RegistryHelper registryHelper = new RegistryUtil.RegistryHelper();


        static MeetingHelper()
        {
            gTimer.Enabled = true;
        }

        public static MeetingData GetOnGoingMeeting(List<MeetingData> meetingDatas)
        {
            foreach (MeetingData meeting in meetingDatas) {
                if (meeting.isInMeeting) return meeting;
            }
            return null;
        }

        /// <summary>
        /// Compares the longest total_time in the list with a threshold picked by the stored rate:
        /// a rate above METTING_RATE uses LOW_DC_METTING, otherwise HIGHT_DC_METTING. An empty list
        /// leaves maxTime at 0, and a failed rate read counts as 1.
        /// </summary>
        public static Boolean IsCoverMaxMeetingTime(List<MeetingData> meetingDatas)
        {
            int maxTime = 0;

            float acdcRate = GetAcDcRate();
            int minTime = (acdcRate > Constant.METTING_RATE) ? Constant.LOW_DC_METTING : Constant.HIGHT_DC_METTING;
            foreach (MeetingData meeting in meetingDatas)
            {
                maxTime = Math.Max(maxTime, meeting.total_time);
            }

            return (maxTime >= minTime);
        }

        /// <summary>
        /// Copies only start, end and iCalUID; the Graph time strings go through DateTime.Parse, so
        /// a missing or unparseable time throws to the caller.
        /// </summary>
        public static MeetingData OtMeetingConvert(Microsoft.Graph.Event meetingEvent)
        {
            DateTime startTime = DateTime.Parse(meetingEvent.Start.DateTime);
            DateTime endTime = DateTime.Parse(meetingEvent.End.DateTime);

            MeetingData meetingData = new MeetingData{
                meetingStart = startTime,
                meetingEnd = endTime,
                iCalUID = meetingEvent.ICalUId
            };

            return meetingData;
        }

        public static MeetingData GMeetingConvert(Google.Apis.Calendar.v3.Data.Event meetingEvent)
        {
            // An all-day event has only a date, which is taken as midnight, as Outlook gives it.
            DateTime startTime = DateTime.Parse(meetingEvent.Start.DateTimeDateTimeOffset?.ToString() ?? meetingEvent.Start.Date);
            DateTime endTime = DateTime.Parse(meetingEvent.End.DateTimeDateTimeOffset?.ToString() ?? meetingEvent.End.Date);

            MeetingData meetingData = new MeetingData
            {
                meetingStart = startTime,
                meetingEnd = endTime,
                iCalUID  = meetingEvent.ICalUID
            };

            return meetingData;
        }

        /// <summary>
        /// Expects meetings sorted by start. Each meeting either opens a new block or joins the
        /// last one when it starts before that block ends or at most FILL_METTING_INTERVAL seconds
        /// after. Example with a 300-second interval: 10:00–11:00 then 11:03–12:00 gives 11:03
        /// minus 300 s = 10:58, which is before 11:00, so one 10:00–12:00 block results.
        /// </summary>
        public static List<MeetingData> DataAnalysis(List<MeetingData> meetingDatas)
        {
            List<MeetingData> mergeMeeting = new List<MeetingData> { };
            try
            {
                foreach (MeetingData meeting in meetingDatas)
                {
                    if (mergeMeeting.Count == 0)
                    {
                        mergeMeeting.Add(meeting);
                    }
                    else
                    {
                        MeetingData lastMeeting = mergeMeeting.Last();
                        int lastPosition = mergeMeeting.Count - 1;
                        //合并连续会议
                        if (meeting.meetingStart <= lastMeeting.meetingEnd ||
                            meeting.meetingStart.AddSeconds(-Constant.FILL_METTING_INTERVAL) <= lastMeeting.meetingEnd)
                        {
                            // A meeting ending at or after the block takes over the block's start
                            // and becomes the extended block; one ending earlier lies inside the
                            // block and is dropped. The start is written on the input object
                            // itself, so the caller's list sees it too.
                            if (meeting.meetingEnd >= lastMeeting.meetingEnd)
                            {
                                meeting.meetingStart = lastMeeting.meetingStart;
                            }
                            else
                            {
                                continue;
                            }
                            mergeMeeting.RemoveAt(lastPosition);
                        }
                        mergeMeeting.Add(meeting);
                    }
                }

                SaveMettingtoReg(mergeMeeting);
            }
            catch (Exception e)
            {
                // Any failure, including the registry write, discards all merged blocks and
                // returns an empty list.
                LogUtil.Logger.Error($"MeetingHelper.DataAnalysis Has An Exception: {e.Message}");
                mergeMeeting = new List<MeetingData> { };
            }

            return mergeMeeting;
        }

        /// <summary>
        /// Serializes the whole list with dates formatted to the second and overwrites the meeting
        /// value under the meeting subkey of CALENDER_REG_PATH.
        /// </summary>
        public static void SaveMettingtoReg(List<MeetingData> meetings)
        {
            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };

            registryHelper.WriteValue(Constant.CALENDER_REG_PATH+"\\" + "meeting", "meeting", JsonConvert.SerializeObject(meetings, settings), true, RegistryUtil.RegistryValueType.String);

        }

        public static void DeleteMettingInfo()
        {
            registryHelper.WriteValue(Constant.CALENDER_REG_PATH + "\\" + "meeting", "meeting", string.Empty, true, RegistryUtil.RegistryValueType.String);
        }

        /// <summary>
        /// Adds one to the DC counter on battery, otherwise to the AC counter (an unknown line
        /// status counts as AC), then returns the stored rate. A missing or non-numeric counter
        /// throws before the rate is read, so the result is the default 1.
        /// </summary>
        public static float SetAcDcCount() 
        {
            float acdcRate = 1f;
            try
            {
                String valueName = String.Empty;
                if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline)
                {
                    valueName = Constant.DC_COUNT_NAME;
                }
                else
                {
                    valueName = Constant.AC_COUNT_NAME;
                }
                String countValue   = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, valueName, true);
                int    nowValue     = int.Parse(countValue);
                registryHelper.WriteValue(Constant.CALENDER_REG_PATH, valueName, nowValue + 1, true, RegistryUtil.RegistryValueType.DWord);

                acdcRate = GetAcDcRate();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"MeetingHelper.SetAcDcCount Has An Exception: {e.Message}");
            }
            return acdcRate;
        }

        /// <summary>
        /// Reads the stored rate as a float; a missing or unparseable value logs an error and
        /// yields 1.
        /// </summary>
        public static float GetAcDcRate()
        {
            float acdcRate = 1f;
            try
            {
                String rateValue = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, Constant.DC_RATE_NAME, true);
                return float.Parse(rateValue);

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"MeetingHelper.GetAcDcRate Has An Exception: {e.Message}");
            }
            return acdcRate;
        }

        /// <summary>
        /// Asks for the system execution state and reports whether ES_DISPLAY_REQUIRED is among the
        /// returned flags, meaning the display is being held on. flags starts at 0, so if nothing
        /// is written the answer is false.
        /// </summary>
        public static Boolean IsAnimation()
        {
            const int SYSTEM_EXECUTION_STATE = 16;
            const int ES_DISPLAY_REQUIRED = 2;

            int flags = 0;
            Win32Helper.CallNtPowerInformation(SYSTEM_EXECUTION_STATE, IntPtr.Zero, 0, ref flags, 32);
            return ((flags & ES_DISPLAY_REQUIRED) == ES_DISPLAY_REQUIRED);
        }
    }
}
