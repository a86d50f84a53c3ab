using BatteryCalender.Calender;
using System;
using System.Threading.Tasks;

namespace Canlender
{
    /// <summary>
    /// Shared contract for the Google and Outlook calendars, so the Controller can switch between
    /// them through one type.
    /// </summary>
    public interface ICalendar
    {
        Task<bool> Login();
        void Logout();
        bool isLogin();
        string GetLable();
        bool SetDateTime(DateTime end, DateTime? start = null);
        void DeserializeToken();
        void SerializeToken();
        void ScanMeetingInfo();
        void StopMeetingScan();
        void StatMeetingScan();
        bool IsInNormalMeeting();
        bool IsInProMeeting();
    }
}
