/*
 * Exercises the controller's Init, login info and scan start, and MeetingHelper's merging and
 * length check, against the real HKEY_LOCAL_MACHINE key at CALENDER_REG_PATH. The constructor
 * deletes that key so each test starts with none, and Dispose deletes it again and puts back the
 * static scan and fill intervals that Init or a test may have changed. Parallel runs are turned
 * off for the whole assembly because every test shares that key, those static fields and the
 * controller ObjectManager hands out.
 */
using Canlender;
using Canlender.Helper;
using CalenderService;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfApp2.Tests
{
    public class CalendarControllerTests : IDisposable
    {
        internal const string CalenderKey = CalenderService.Constant.CALENDER_REG_PATH;

        public CalendarControllerTests()
        {
            SmartChargeTestBase.Prepare();
            // The false argument lets the delete pass quietly when the key is not there.
            Registry.LocalMachine.DeleteSubKeyTree(CalenderKey, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(CalenderKey, false);
            Canlender.Constant.SCAN_INTERVAL = 900;
            Canlender.Constant.FILL_METTING_INTERVAL = 7200;
        }

        /// <summary>
        /// Gives null when the key or the value is absent; key is a subkey path under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        internal static object Value(string name, string key = CalenderKey)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k?.GetValue(name);
            }
        }

        [Fact]
        public void InitWritesDefaultsWhenAbsentAndTakesScanIntervalWhenPresent()
        {
            ObjectManager.GetControllerInstance().Init();

            // The boxed value equals the int 900 only if Init stored it as a DWORD, so these
            // asserts also pin the value kind.
            Assert.Equal(900, Value("scanInterval"));
            Assert.Equal(7200, Value("fixedeInterval"));
            Assert.Equal(0, Value("acCount"));
            Assert.Equal(0, Value("dcCount"));

            Registry.LocalMachine.CreateSubKey(CalenderKey).SetValue("scanInterval", 30, RegistryValueKind.DWord);
            // With scanInterval already set to 30, Init copies it into
            // Canlender.Constant.SCAN_INTERVAL, which Dispose resets to 900.
            ObjectManager.GetControllerInstance().Init();

            Assert.Equal(30, Canlender.Constant.SCAN_INTERVAL);
        }

        [Fact]
        public void LoginInfoWithNoCalendarReportsTheDefaultType()
        {
            var info = JObject.Parse(ObjectManager.GetControllerInstance().GetCalenderLoinInfo());

            Assert.False((bool)info["Login"]);
            // With no calendar linked, the reported type is the no-link name, the same string
            // StartCalenderScan takes to unlink.
            Assert.Equal("連携しない", (string)info["Type"]);
            Assert.False((bool)info["Logining"]);
        }

        [Fact]
        public async System.Threading.Tasks.Task ScanWithoutCalendarSucceedsAndClearsTheStoredType()
        {
            // A Google type is stored first so that the scan visibly clears it to an empty string.
            Registry.LocalMachine.CreateSubKey(CalenderKey).SetValue("type", "Googleカレンダー");

            var res = await ObjectManager.GetControllerInstance().StartCalenderScan("連携しない");

            Assert.Equal(1, res.State);
            Assert.Equal(string.Empty, Value("type"));
            Assert.Equal(string.Empty, Value("meeting", CalenderKey + @"\meeting"));
        }

        private static MeetingData Meeting(DateTime start, double hours)
        {
            return new MeetingData { meetingStart = start, meetingEnd = start.AddHours(hours) };
        }

        [Fact]
        public void DataAnalysisMergesAdjacentAndNearbyMeetingsAndDropsContainedOnes()
        {
            // Trace with FILL_METTING_INTERVAL at 7200 s: 9-10 and 10-11 join into 9-11, and
            // 10:30-10:45 lies inside it and is dropped. 12:30 is 5400 s after 11, so 12:30-13:30
            // extends the block to 9-13:30. 16:00 is 9000 s after 13:30, so it starts a second
            // block.
            var day = DateTime.Today.AddDays(1);
            var meetings = new List<MeetingData>
            {
                Meeting(day.AddHours(9), 1),     // 9-10
                Meeting(day.AddHours(10), 1),    // 10-11, back to back
                Meeting(day.AddHours(10.5), 0.25), // inside the block
                Meeting(day.AddHours(12.5), 1),  // 12:30-13:30, within FILL_METTING_INTERVAL of 11
                Meeting(day.AddHours(16), 1),    // 16-17, more than two hours later
            };

            var merged = MeetingHelper.DataAnalysis(meetings);

            Assert.Equal(2, merged.Count);
            Assert.Equal(day.AddHours(9), merged[0].meetingStart);
            Assert.Equal(day.AddHours(13.5), merged[0].meetingEnd);
            Assert.Equal(day.AddHours(16), merged[1].meetingStart);
            // DataAnalysis also writes the blocks as JSON to the meeting subkey, with times in
            // yyyy-MM-dd HH:mm:ss form.
            var stored = JArray.Parse((string)Value("meeting", CalenderKey + @"\meeting"));
            Assert.Equal(day.AddHours(9).ToString("yyyy-MM-dd HH:mm:ss"), (string)stored[0]["meetingStart"]);
        }

        [Fact]
        public void LongestMeetingMustCoverTheLimitThatTheStoredDcRateSelects()
        {
            // A single 2.5 h meeting passes the limit chosen by a dcRate of 0.2 but not the one
            // chosen by 0.8; the rate is read from the registry as a string at each call.
            var meetings = new List<MeetingData> { Meeting(DateTime.Today, 2.5) };

            Registry.LocalMachine.CreateSubKey(CalenderKey).SetValue("dcRate", "0.2");
            Assert.True(MeetingHelper.IsCoverMaxMeetingTime(meetings));

            Registry.LocalMachine.CreateSubKey(CalenderKey).SetValue("dcRate", "0.8");
            Assert.False(MeetingHelper.IsCoverMaxMeetingTime(meetings));
        }
    }
}
