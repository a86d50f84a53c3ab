/*
 * Contract that Controller uses to drive any calendar provider: log in and out, report login state
 * and label, and run a timer-driven scan whose results IsInNormalMeeting and IsInProMeeting
 * expose.
 */
using BatteryCalender.Calender;
using System;
using System.Threading.Tasks;

namespace Canlender
{
    public interface ICalendar
    {
        System.Timers.Timer cTimer { get; set; }
        Task<bool> Login();
        void Logout();
        bool isLogin();
        string GetLable();
        bool SetDateTime(DateTime end, DateTime? start = null);
        void DeserializeToken();
        void SerializeToken();
        void ScanMeetingInfo();
        void ProcessMeetingEvents(Object obj);
        void StopMeetingScan();
        void StatMeetingScan();
        bool IsInNormalMeeting();
        bool IsInProMeeting();
    }
}
