/*
 * Runs the Google and Outlook calendars end to end against CalendarServer.exe, which the class
 * fixture starts on a loopback port with a JSON file of events. Environment variables point both
 * clients at that server and put stubs/browser first on PATH, so an interactive sign-in writes its
 * URL to BROWSER_LOG instead of showing a page. Before each test the registry key is recreated
 * with a one-second scan interval and a dcRate of 0.2, Init runs and all tokens are deleted.
 * Logins go through SignIn's stored tokens. Private fields activeCalendar and ngMeeting are read
 * by reflection, so renaming them breaks these tests.
 */
using Canlender;
using Canlender.Calender;
using CalenderService;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SignInStandIn;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static WpfApp2.Tests.CalendarControllerTests;

namespace WpfApp2.Tests
{
    /// <summary>
    /// Starts the stand-in calendar server on a free loopback port and points both calendar clients at it.
    /// </summary>
    public class CalendarServerFixture : IDisposable
    {
        /// <summary>
        /// The server process runs for the whole test class and is killed in Dispose.
        /// </summary>
        private readonly Process server;
        public readonly string EventsFile = Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid() + ".json");
        /// <summary>
        /// Removes the sub-second ticks so the event times in the file are whole seconds, like the
        /// seconds-precision meeting strings that Local produces for comparison.
        /// </summary>
        public readonly DateTimeOffset Now = DateTimeOffset.UtcNow.AddTicks(-(DateTimeOffset.UtcNow.Ticks % TimeSpan.TicksPerSecond));
        public readonly string BrowserLog = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid() + ".log");

        public CalendarServerFixture()
        {
            // Binding port 0 makes the system choose a free port; the listener is stopped at once
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // A 2 h 10 min meeting under way, one right after it, and a cancelled one.
            File.WriteAllText(EventsFile, new JArray(
                Event("e1", -30, 100, false), Event("e2", 100, 130, false), Event("e3", 140, 200, true)).ToString());

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalendarServer.exe");
            // Under Mono the exe cannot be started directly, so mono is run with the exe path as
            // its first argument; the port and the quoted events file follow.
            bool mono = Type.GetType("Mono.Runtime") != null;
            server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port + " \"" + EventsFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server writes its first line, and only then points the clients at
            // it.
            server.StandardOutput.ReadLine();

            // Both clients read these variables when they are built, so the variables must be set
            // here, before any test constructs a calendar; the Graph stub trims a trailing slash
            // from its URL.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", $"http://127.0.0.1:{port}/calendar/v3/");
            Environment.SetEnvironmentVariable("GRAPH_BASE_URL", $"http://127.0.0.1:{port}/v1.0");
            Environment.SetEnvironmentVariable("BROWSER_LOG", BrowserLog);
            // Climbs four folders up from the output directory to reach the stubs/browser folder.
            string browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "browser"));
            Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Writes one event in the file's own shape, with round-trip ("o") times offset from Now by
        /// the given minutes.
        /// </summary>
        private JObject Event(string id, int startMinutes, int endMinutes, bool cancelled)
        {
            return new JObject
            {
                ["id"] = id, ["subject"] = id, ["cancelled"] = cancelled,
                ["start"] = Now.AddMinutes(startMinutes).ToString("o"), ["end"] = Now.AddMinutes(endMinutes).ToString("o"),
            };
        }

        /// <summary>
        /// Converts an offset from Now to local time in the yyyy-MM-dd HH:mm:ss form the stored
        /// meeting uses.
        /// </summary>
        public string Local(int minutes)
        {
            return Now.AddMinutes(minutes).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public void Dispose()
        {
            server.Kill();
            File.Delete(EventsFile);
        }
    }

    public class CalendarJobTests : IClassFixture<CalendarServerFixture>, IDisposable
    {
        /// <summary>
        /// These are the type names that StartCalenderScan takes and that the registry value type
        /// stores.
        /// </summary>
        private const string Google = "Googleカレンダー";
        private const string Outlook = "Outlookの予定表";
        private readonly CalendarServerFixture server;
        private readonly Controller controller;

        public CalendarJobTests(CalendarServerFixture server)
        {
            SmartChargeTestBase.Prepare();
            controller = ObjectManager.GetControllerInstance();
            this.server = server;
            Registry.LocalMachine.DeleteSubKeyTree(CalenderKey, false);
            var key = Registry.LocalMachine.CreateSubKey(CalenderKey);
            // A one-second scan makes the stored meeting appear within WaitFor's window; Init
            // copies it into SCAN_INTERVAL.
            key.SetValue("scanInterval", 1, RegistryValueKind.DWord);
            // Below METTING_RATE, so a meeting of two hours is long enough to be kept.
            key.SetValue("dcRate", "0.2");
            controller.Init();
            // Removes any sign-in left by an earlier test, so each test decides whether a stored
            // token exists.
            controller.DeleteAllToken();
        }

        public void Dispose()
        {
            // Stops the scan timer before the tokens and the key go, then restores SCAN_INTERVAL
            // to 900.
            controller.StopCalender();
            controller.DeleteAllToken();
            Registry.LocalMachine.DeleteSubKeyTree(CalenderKey, false);
            Canlender.Constant.SCAN_INTERVAL = 900;
        }

        /// <summary>
        /// Writes the stored token first, so Login takes the signed-in path and the scan starts
        /// with State 1 and no browser.
        /// </summary>
        private async Task LoginFromStoredSignIn(string type)
        {
            if (type == Google) SignIn.WriteGoogle(); else SignIn.WriteOutlook();
            var res = await controller.StartCalenderScan(type);
            Assert.Equal(1, res.State);
            Assert.True(controller.IsLogin());
        }

        private ICalendar ActiveCalendar()
        {
            return (ICalendar)typeof(Controller).GetField("activeCalendar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        private static List<MeetingData> NormalMeetings(ICalendar calendar)
        {
            return (List<MeetingData>)calendar.GetType().GetField("ngMeeting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(calendar);
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 s, and returns the last value even when done
        /// never held, so the caller's assert reports the failure.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        [Theory]
        [InlineData(Google)]
        [InlineData(Outlook)]
        public async Task LoginFromTheStoredSignInThenScanStoresTheMergedMeeting(string type)
        {
            await LoginFromStoredSignIn(type);

            Assert.Equal(type, Value("type"));
            string stored = WaitFor(() => Value("meeting", CalenderKey + @"\meeting") as string, v => !string.IsNullOrEmpty(v));
            // Single fails unless e1 and e2 were merged and the cancelled e3 left out.
            var block = (JObject)JArray.Parse(stored).Single();
            Assert.Equal(server.Local(-30), (string)block["meetingStart"]);
            Assert.Equal(server.Local(130), (string)block["meetingEnd"]);
            // Scans on a 1 s timer may overlap: stop the timer and read one whole scan.
            ActiveCalendar().StopMeetingScan();
            ActiveCalendar().ScanMeetingInfo();
            Assert.True(ActiveCalendar().IsInProMeeting());
            // Only e1 and e2 are kept; e3 is cancelled.
            Assert.Equal(new[] { "e1", "e2" }, NormalMeetings(ActiveCalendar()).Select(m => m.iCalUID));
        }

        [Theory]
        [InlineData(Google)]
        [InlineData(Outlook)]
        public async Task LoginInfoAfterALoginNamesTheCalendar(string type)
        {
            await LoginFromStoredSignIn(type);

            var info = JObject.Parse(controller.GetCalenderLoinInfo());

            Assert.True((bool)info["Login"]);
            Assert.Equal(type, (string)info["Type"]);
        }

        [Theory]
        [InlineData(Google)]
        [InlineData(Outlook)]
        public async Task LogoutLeavesNoLogin(string type)
        {
            await LoginFromStoredSignIn(type);
            var calendar = ActiveCalendar();

            // Logout must clear the controller and the calendar, stop the calendar's timer, report
            // the no-link type and clear the stored type.
            controller.Logout();

            Assert.False(controller.IsLogin());
            Assert.False(calendar.isLogin());
            Assert.False(calendar.cTimer.Enabled);
            Assert.Equal("連携しない", (string)JObject.Parse(controller.GetCalenderLoinInfo())["Type"]);
            Assert.Equal(string.Empty, Value("type"));
            Assert.True(controller.ShowGoogleMsgBox());
        }

        [Fact]
        public async Task GoogleLoginWithNoStoredTokenOpensTheBrowserAndCancelEndsIt()
        {
            // Not awaited: with no stored token, Google's Login waits for a browser sign-in that
            // the PATH browser only logs.
            var login = controller.StartCalenderScan(Google);

            string url = WaitFor(() => File.Exists(server.BrowserLog) ? File.ReadAllText(server.BrowserLog) : "", v => v.Contains("client_id"));
            Assert.Contains("client_id=" + Canlender.Constant.G_CLIENTID_PST, url);
            Assert.True(controller.HasToken());
            controller.CancleGoogleLogin();

            // Cancelling the pending sign-in ends the scan with SCAN_INTERRUPT and leaves no
            // login.
            Assert.Equal(CalenderInfoResponse.SCAN_INTERRUPT, (await login).State);
            Assert.False(controller.IsLogin());
        }

        [Fact]
        public async Task ReStartAsksForANewGoogleSignInAndKeepsTheCalendarWhenItIsCancelled()
        {
            await LoginFromStoredSignIn(Google);
            // The log is deleted so that WaitFor sees only the browser call made by the new
            // sign-in.
            File.Delete(server.BrowserLog);

            var relogin = controller.ReStartCalenderScan(Google);

            WaitFor(() => File.Exists(server.BrowserLog), v => v);
            Assert.True(controller.HasToken());
            controller.CancleGoogleLogin();
            // A cancelled re-sign-in interrupts only the new attempt; the earlier Google login,
            // its timer and the stored type remain.
            Assert.Equal(CalenderInfoResponse.SCAN_INTERRUPT, (await relogin).State);
            Assert.True(controller.IsLogin());
            Assert.True(ActiveCalendar().cTimer.Enabled);
            Assert.Equal(Google, Value("type"));
        }

        [Fact]
        public async Task DeleteAllTokenRemovesOutlooksCacheWhenGoogleHasNoFolder()
        {
            await LoginFromStoredSignIn(Outlook);
            // Stops the scan timer first, so no scan runs while the Outlook cache file is deleted.
            ActiveCalendar().StopMeetingScan();

            controller.DeleteAllToken();

            Assert.False(File.Exists(Canlender.Constant.MEETING_TOKEN_FILE));
        }

        [Fact]
        public async Task StartWithAnUnknownTypeFails()
        {
            Assert.Equal(CalenderInfoResponse.SCAN_FAILED, (await controller.StartCalenderScan("unknown")).State);
        }

        /// <summary>
        /// ICalUID is set to the status so a test can tell from ngMeeting which events were kept.
        /// </summary>
        private static Google.Apis.Calendar.v3.Data.Event GoogleEvent(DateTime start, double hours, string status = "confirmed")
        {
            return new Google.Apis.Calendar.v3.Data.Event
            {
                Status = status, ICalUID = status,
                Start = new Google.Apis.Calendar.v3.Data.EventDateTime { DateTimeDateTimeOffset = start },
                End = new Google.Apis.Calendar.v3.Data.EventDateTime { DateTimeDateTimeOffset = start.AddHours(hours) },
            };
        }

        private static Microsoft.Graph.Event GraphEvent(DateTime start, double hours, bool cancelled = false)
        {
            // The cancelled flag also sets ICalUId, so the kept events can be told apart by id.
            return new Microsoft.Graph.Event
            {
                IsCancelled = cancelled, ICalUId = cancelled ? "cancelled" : "confirmed",
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = start.ToString("o") },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = start.AddHours(hours).ToString("o") },
            };
        }

        [Fact]
        public void GoogleAllDayEventRunsFromMidnightOfItsDate()
        {
            // An all-day event has only Date strings; the expected meeting runs from midnight of
            // that date to midnight of the next.
            var calendar = new GCalender();
            var day = new Google.Apis.Calendar.v3.Data.Event
            {
                Status = "confirmed", ICalUID = "all-day",
                Start = new Google.Apis.Calendar.v3.Data.EventDateTime { Date = DateTime.Today.ToString("yyyy-MM-dd") },
                End = new Google.Apis.Calendar.v3.Data.EventDateTime { Date = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") },
            };

            calendar.ProcessMeetingEvents(new Google.Apis.Calendar.v3.Data.Events { Items = new[] { day } });

            var meeting = NormalMeetings(calendar).Single();
            Assert.Equal((DateTime.Today, DateTime.Today.AddDays(1)), (meeting.meetingStart, meeting.meetingEnd));
            calendar.StopMeetingScan();
        }

        [Theory]
        [InlineData(Google)]
        [InlineData(Outlook)]
        public void ProcessMeetingEventsDropsCancelledAndKeepsBlocksOnlyForALongMeeting(string type)
        {
            // Starting 30 min ago makes the events already under way when ProcessMeetingEvents
            // runs.
            DateTime start = DateTime.Now.AddMinutes(-30);
            ICalendar calendar = type == Google ? (ICalendar)new GCalender() : new OtCalendar();
            // Each calendar takes its own client's result type, so the events are built as Google
            // Events or a Graph page and passed as object.
            object Events(double hours) => type == Google
                ? new Google.Apis.Calendar.v3.Data.Events { Items = new[] { GoogleEvent(start, hours), GoogleEvent(start, 5, "cancelled") } }
                : (object)new Microsoft.Graph.UserCalendarViewCollectionPage { Value = { GraphEvent(start, hours), GraphEvent(start, 5, true) } };

            // A 2.5 h meeting is long enough at the dcRate of 0.2 set in the constructor, so a
            // meeting is in progress; the 5 h event is cancelled and dropped.
            calendar.ProcessMeetingEvents(Events(2.5));
            Assert.True(calendar.IsInProMeeting());
            Assert.Equal(new[] { "confirmed" }, NormalMeetings(calendar).Select(m => m.iCalUID));

            // At 1.5 h the meeting is too short to count as in progress, yet it is still kept as a
            // normal meeting.
            calendar.ProcessMeetingEvents(Events(1.5));
            Assert.False(calendar.IsInProMeeting());
            Assert.Single(NormalMeetings(calendar));
            calendar.StopMeetingScan();
        }
    }
}
