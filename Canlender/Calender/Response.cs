/*
 * Plain data holders for calendar status: CalenderInfoResponse carries login, login-in-progress
 * and UI flags with a type string, and CalenderResponse carries a numeric state with a UI flag.
 */
using System;
using System.Security.AccessControl;

namespace Canlender.Calender
{
    class Response
    {
    }

    public sealed class CalenderInfoResponse
    {
        public const int NO_INTERNET = 2;
        public const int SCAN_FAILED = 3;
        public const int SCAN_INTERRUPT = 4;
     
        public bool Login { get; set; }
        public string Type { get; set; }
        public bool Logining { get; set; }
        public bool Ui { get; set; }
        public CalenderInfoResponse()
        {
        }
    }

    public sealed class CalenderResponse
    {
        public int State { get; set; }

        public bool Ui { get; set; }
        public CalenderResponse()
        {
            // A fresh response starts at State 1 with no UI.
            State = 1;
            Ui = false;
        }
    }
}
