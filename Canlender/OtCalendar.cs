/*
 * Supplies Outlook meetings from Microsoft Graph. Login builds the MSAL client once, attaches the
 * file-backed token cache and creates a Graph client whose every request fetches a bearer token
 * through SignInUserAndGetTokenUsingMSAL; reading the signed-in user sets isLogin and then starts
 * the timer. Each tick runs ScanMeetingInfo, which requests the next 24 hours of the calendar view
 * and rebuilds ngMeeting and otMeeting, the lists IsInNormalMeeting and IsInProMeeting answer
 * from.
 */
using BatteryCalender.Calender;
using BatteryCalender.Helper;
using Canlender.Helper;
using Google.Apis.Auth.OAuth2;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;



namespace Canlender
{


    public class OtCalendar : ICalendar
    {
        private static int timeInterval = Constant.SCAN_INTERVAL;


        /// <summary>
        /// Static and reloaded by every constructor, so the last instance created decides the
        /// clientId Login uses.
        /// </summary>
        private static OutlookInfo info = null;

        private GraphServiceClient graphClient = null;
        private IPublicClientApplication otApp;
        /// <summary>
        /// Merged meeting blocks, filled only when the longest meeting reaches the rate-based
        /// threshold; ngMeeting holds every non-cancelled event of the last scan.
        /// </summary>
        private List<MeetingData> otMeeting = new List<MeetingData> { };
        private List<MeetingData>  ngMeeting = new List<MeetingData> { };
        private AuthenticationResult authResult;

        private System.Timers.Timer _otTimer = new System.Timers.Timer(
            TimeSpan.FromSeconds(timeInterval).TotalMilliseconds
        );
        /// <summary>
        /// Replacing the timer through this setter leaves the new one without the Elapsed handler
        /// added in the constructor.
        /// </summary>
        public System.Timers.Timer cTimer { get { return _otTimer; } set { _otTimer = value; } }
        private User user = null;
        private string iCalUID = string.Empty;
        private IAccount _currentUserAccount;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        /// <summary>
        /// The timer is only wired here; it first starts at the end of a successful Login.
        /// </summary>
        public OtCalendar() {
            cTimer.Elapsed += OtTimer_Elapsed;
            info = CustomHelper.GetOutlookInfo();
        }




        /// <summary>
        /// Elapsed runs on a thread-pool thread, where the scan blocks on its Graph call.
        /// </summary>
        private void OtTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
               ScanMeetingInfo();
        }

        public IPublicClientApplication GetOtApp()
        {
            return otApp;
        }

        public GraphServiceClient GetGraphClient() { return graphClient; }

        public void DeserializeToken()
        {

        }

        public async Task<Boolean> Login()
        {
            try
            {
                LogUtil.Logger.Info("OtCalendar.Login Enter.");

                // The client is built once per instance, and its token cache is hooked to the file
                // before any account lookup so persisted accounts are found.
                if(otApp == null)
                {
                    otApp = PublicClientApplicationBuilder.Create(info.clientId)
                                            .WithAuthority("https://login.microsoftonline.com/common/oauth2/nativeclientYOUR_TENANT_ID", true)
                                            .WithDefaultRedirectUri()
                                            .Build();
                    SerializeToken();
                }
                
                LogUtil.Logger.Info("OtCalendar.Login Enter.");

                // Blocks until the cached accounts are read; the first one, or null when none, is
                // the account used for silent token requests.
                _currentUserAccount = Task.Run(async () => await otApp.GetAccountsAsync()).Result.FirstOrDefault();

                // The delegate runs before each Graph request, so tokens are fetched and refreshed
                // lazily rather than at login.
                graphClient = new GraphServiceClient("https://graph.microsoft.com/v1.0",
                  new DelegateAuthenticationProvider( async (requestMessage) =>
                  {
                      requestMessage.Headers.Authorization = 
                                                             new AuthenticationHeaderValue("bearer", await SignInUserAndGetTokenUsingMSAL(Constant.SCOPES));
                  }));

                LogUtil.Logger.Info($"OtCalendar.Login _currentUserAccount is null:{_currentUserAccount == null}.");

                // This first request triggers token acquisition, possibly with an interactive
                // prompt. A Graph service error is rethrown as InterruptException; any other
                // failure logs, returns false and leaves the timer stopped and user unset.
                user = await graphClient.Me.Request().GetAsync();

                cTimer?.Start(); 
            }
            catch (ServiceException ex) { throw new InterruptException($"{ex.Message}"); }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"OtCalendar.Login Has An Exception: {e.Message}");
                return false;
            }
            LogUtil.Logger.Info("OtCalendar.Login Exit.");
            return true;
        }

        public void ScanMeetingInfo() {

            // Skips the whole scan while a login is in progress, leaving the previous lists
            // unchanged.
            if (Controller.isLogining) return;

            LogUtil.Logger.Info("OtCalendar.ScanMeetingInfo Enter.");
            Console.WriteLine(Thread.CurrentThread.ManagedThreadId);
            try
            {
                if (graphClient !=  null)
                {
                    // The window runs from now to 24 hours later in RFC 1123 form, and the Prefer
                    // header asks Graph for event times in the local zone, so later parsing yields
                    // local times.
                    var timeZone = TimeZoneInfo.Local.Id;
                    var startTime = DateTime.UtcNow.ToString("r");
                    var endTime = DateTime.UtcNow.AddDays(1).ToString("r");

                    List<Option> Options = new List<Option>
                                            {
                                                new QueryOption("StartDateTime", startTime),
                                                new QueryOption("EndDateTime", endTime),
                                                new HeaderOption("Prefer", "outlook.timezone=\"" + timeZone +"\"")
                                            };
                    Console.WriteLine(startTime + ", " + endTime + ", " + timeZone);
                    // Ordering by start is what DataAnalysis needs to merge neighbours; a failed
                    // request is logged and the previous lists stay in place.
                    var results = graphClient.Me.CalendarView.Request(Options).OrderBy("start/DateTime").GetAsync().Result;
                    ProcessMeetingEvents(results);
                }
                
            }catch(Exception e)
            {
                LogUtil.Logger.Error($"OtCalendar.ScanMeetingInfo Has An Exception: {e.Message}");
            }

            LogUtil.Logger.Info("OtCalendar.ScanMeetingInfo Exit.");
        }

        public void SerializeToken()
        {
            TokenCacheHelper.EnableSerialization(otApp.UserTokenCache);

        }

        public Boolean SetDateTime(DateTime end, DateTime? start = null)
        {
            return true;
        }


        /// <summary>
        /// Tries a silent token for the cached account unless Controller.reLogin is set, in which
        /// case it throws MsalUiRequiredException itself to reach the interactive branch. A silent
        /// failure that needs user input lands there too; other errors propagate to the Graph
        /// request.
        /// </summary>
        private async Task<string> SignInUserAndGetTokenUsingMSAL(string[] scopes)
        {
            LogUtil.Logger.Info("OtCalendar.SignInUserAndGetTokenUsingMSAL.");
            CancellationTokenSource tcts = new CancellationTokenSource();
            _currentUserAccount = _currentUserAccount ?? (await otApp.GetAccountsAsync()).FirstOrDefault();
            try
            {
                if (!Controller.reLogin)
                {
                    authResult = await otApp.AcquireTokenSilent(scopes, _currentUserAccount)
                                                .ExecuteAsync();
                }
                else
                {
                    throw new MsalUiRequiredException("500", "ReLogin!!");
                }
            }
            catch (MsalUiRequiredException ex)
            {
                // Flags the UI as shown, then opens the interactive sign-in with account
                // selection.
                Controller.showUI = true;
                Task task = Task.Run(async () =>
                     {
                     }, tcts.Token);
                authResult = await otApp.AcquireTokenInteractive(scopes)
                                        .WithPrompt(Prompt.SelectAccount)
                                        .ExecuteAsync();
            }finally{
                tcts.Cancel();
            }
            return authResult.AccessToken;
        }




        /// <summary>
        /// Reassigning the interval restarts the timer's countdown, so the next tick comes a full
        /// interval after this scan.
        /// </summary>
        public void ProcessMeetingEvents(object obj)
        {
            LogUtil.Logger.Info("==================== ProcessMeetingEvents Enter. ====================");

            cTimer.Interval = TimeSpan.FromSeconds(timeInterval).TotalMilliseconds;

            IUserCalendarViewCollectionPage results = (IUserCalendarViewCollectionPage)obj;

            otMeeting.Clear();
            ngMeeting.Clear();
            List<MeetingData> meetings = new List<MeetingData> { };

            foreach (var meetingEvent in results)
            {
                if ((bool)meetingEvent.IsCancelled) continue;
                MeetingData meetingData = MeetingHelper.OtMeetingConvert(meetingEvent);

                LogUtil.Logger.Info($"Outlook: [ id:{meetingEvent.Id},iCalUID:{meetingEvent.ICalUId},Subject:{meetingEvent.Subject}, meetingStart:{ meetingEvent.Start.DateTime }, meetingEnd:{ meetingEvent.End.DateTime }, inMeeting:{ meetingData.isInMeeting } ]\n");
                meetings.Add(meetingData);
            }


            // When even the longest meeting is below the threshold, otMeeting stays empty and
            // IsInProMeeting reports false.
            if (MeetingHelper.IsCoverMaxMeetingTime(meetings))
            {
                otMeeting.AddRange(MeetingHelper.DataAnalysis(meetings));
            }
            // ngMeeting holds the same objects DataAnalysis worked on, so a meeting merged into an
            // earlier block shows that block's start here: with 10:00–11:00 and 11:03–12:00
            // merged, the second entry reads 10:00–12:00.
            ngMeeting.AddRange(meetings);
            LogUtil.Logger.Info("==================== ProcessMeetingEvents Exit. ====================");
        }

        /// <summary>
        /// True only when some ongoing meeting has isOverMinutes set and the display is held on;
        /// the execution state is queried once per ongoing meeting.
        /// </summary>
        public Boolean IsInNormalMeeting()
        {
            foreach (var meeting in ngMeeting)
            {
                if (meeting.isInMeeting)
                {
                    bool isAnimation = MeetingHelper.IsAnimation();
                    LogUtil.Logger.Info($"IsInNormalMeeting iCalUID:{meeting.iCalUID}, distance_start:{meeting.distance_start} isOverMinutes:{meeting.isOverMinutes}, isAnimation:{isAnimation}");
                    if (meeting.isOverMinutes && isAnimation) { return true; }
                }
            }
            return false;
        }

        public Boolean IsInProMeeting()
        {
            foreach (var meeting in otMeeting)
            {
                if (meeting.isInMeeting) return true;
            }
            return false;
        }


        public String GetLable()
        {
            return "Outlookの予定表";
        }

        public Boolean isLogin()
        {
            return user != null ? true : false;
        }

        /// <summary>
        /// Scanning stops first so no tick runs while the first cached account is being removed
        /// from the client.
        /// </summary>
        public async void Logout()
        {
            try
            {
                StopMeetingScan();
                user = null;
                IEnumerable<IAccount> accounts = await otApp.GetAccountsAsync().ConfigureAwait(false);
                IAccount firstAccount = accounts.FirstOrDefault();
                await otApp.RemoveAsync(firstAccount).ConfigureAwait(false);
            }
            catch (MsalException ex)
            {
                LogUtil.Logger.Error($"OtCalendar.Logout Has An Exception: {ex.Message}");
            }
        }


        public void StopMeetingScan() { cTimer?.Stop(); }

        public void StatMeetingScan() { cTimer?.Start(); }

    }
}
