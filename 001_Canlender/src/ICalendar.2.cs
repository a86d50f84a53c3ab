using UIAutomationClient;
using System.Threading.Tasks;
using System;

namespace Canlender
{
    /// <summary>
    /// Shared contract for the calendar back ends. cTimer drives the periodic ScanMeetingInfo
    /// calls.
    /// </summary>
    public interface ICalendar
    {
        System.Timers.Timer cTimer { get; set; }

        Task<bool> Login();

        void Logout();

        void StopMeetingScan();
        void StatMeetingScan();

        void SerializeToken();

        void DeserializeToken();

        void ScanMeetingInfo();

        Boolean SetDateTime(DateTime end, DateTime? start = null); 

        void ProcessMeetingEvents(Object obj);

        String GetLable();

        Boolean isLogin();

        /// <summary>
        /// Normal meetings are all upcoming events, while Pro meetings are the merged long blocks.
        /// </summary>
        Boolean IsInNormalMeeting();

        Boolean IsInProMeeting();
    }
}
