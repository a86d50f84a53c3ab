/*
 * Signs into Google Calendar through the installed-app OAuth flow and, on a timer, fetches the
 * next day's events from the primary calendar into two in-memory meeting lists. Login resolves a
 * user key from a login-name file, authorizes with tokens kept in a FileDataStore under that key,
 * saves the key back and starts the timer. Each tick refreshes a stale token, lists the events and
 * rebuilds the lists through ProcessMeetingEvents; IsInNormalMeeting and IsInProMeeting then read
 * those lists. A static constructor patches the library's browser-launch method with Harmony
 * before any instance exists.
 */
using System;
using System.Collections.Generic;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows;
using BatteryCalender.Helper;
using System.Net.Sockets;
using System.Windows.Automation;
using System.Windows.Forms;
using BatteryCalender.Calender;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Canlender.Helper;
using Google.Apis.Auth;
using Google.Apis.Http;
using HarmonyLib;

namespace Canlender
{
    public  class GCalender : ICalendar
    {
        private static object instanceLock = new object();
        private static GCalender calendar = null;

        /// <summary>
        /// Copied once during static initialisation, so the timer below keeps whatever interval was
        /// in force when this type was first used; 900 seconds gives a 900000 ms timer.
        /// </summary>
        private static int timeInterval = Constant.SCAN_INTERVAL;

        public System.Timers.Timer cTimer { get => _gTimer; set => _gTimer = value; }

        private  UserCredential credential = null;
        private List<MeetingData> gMeeting = new List<MeetingData>();
        private List<MeetingData> ngMeeting = new List<MeetingData>();

        /// <summary>
        /// System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread, so
        /// ScanMeetingInfo runs off the caller's thread at every interval until the timer is
        /// stopped.
        /// </summary>
        System.Timers.Timer _gTimer = new System.Timers.Timer(TimeSpan.FromSeconds(timeInterval).TotalMilliseconds);

        private  string iCalUID = string.Empty;

        private static Harmony harmony = new Harmony("com.company.project.product");

        FileDataStore fileDataStore = new FileDataStore(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google\", true);

        private static string loginPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google\loginname.login";

        private string loginName = string.Empty;
        static GoogleInfo info = null;
        /// <summary>
        /// Static so the static CancelLogin can reach the source created by the most recent Login.
        /// </summary>
        static CancellationTokenSource cancelToken = null;

        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(ref int Description, int ReservedValue);

        /// <summary>
        /// Runs once, before the first GCalender is used. It applies the Harmony transpiler to
        /// LocalServerCodeReceiver's non-public OpenBrowser and loads the client ID and secret used
        /// by every later Login.
        /// </summary>
        static GCalender()
        {
            MethodInfo method = typeof(LocalServerCodeReceiver).GetMethod("OpenBrowser", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo replace = typeof(GCalender).GetMethod("Transpiler", BindingFlags.NonPublic | BindingFlags.Static);
            harmony.Patch(method, transpiler: new HarmonyMethod(replace));

            info = CustomHelper.GetGoogleInfo();
        }

        public GCalender()
        {
            cTimer.Elapsed += GTimer_Elapsed;
        }

        private void GTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ScanMeetingInfo();
        }

        public  void DeserializeToken()
        {


        }

        /// <summary>
        /// Double-checked lock around the shared instance. StopMeetingScan sets it back to null, so
        /// the next call builds a new GCalender.
        /// </summary>
        public static ICalendar GetInstance()
        {
            if (calendar == null)
            {
                lock (instanceLock)
                {
                    if (calendar == null)
                    {
                        calendar = new GCalender();
                    }
                }
            }

            return calendar;
        }

        /// <summary>
        /// Returns the stored key when the file exists. When it does not, the field is returned
        /// unchanged; a read error returns an empty string.
        /// </summary>
        public string GetLastLoginName()
        {
            try
            {

                if (System.IO.File.Exists(loginPath))
                {
                    loginName = System.IO.File.ReadAllText(loginPath);
                }
            }
            catch (Exception e)
            {
                return string.Empty;
            }

            return loginName;

        }

        /// <summary>
        /// A non-empty new name means a re-login: the old user's token is dropped before the new
        /// name is written, and the new name becomes the key Logout deletes, so only one stored
        /// login stays live.
        /// </summary>
        public void SaveLoginName(string lastLoginName, string newLoginName)
        {
            try
            {
                if (newLoginName != string.Empty)
                {

                    fileDataStore.DeleteAsync<Google.Apis.Auth.OAuth2.Responses.TokenResponse>(lastLoginName);
                    loginName = newLoginName;
                    System.IO.File.WriteAllText(loginPath, newLoginName);

                }
                else
                {
                    System.IO.File.WriteAllText(loginPath, lastLoginName);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GCalender.SaveLoginName Has An Exception: " + e.Message);
            }
        }

        public void DeleteLoginName()
        {

            System.IO.File.WriteAllText(loginPath, string.Empty);

        }

        /// <summary>
        /// Returns true once a credential is obtained. Cancellation or a token error is rethrown as
        /// InterruptException, and any other failure clears the credential and returns false.
        /// </summary>
        public async Task<bool> Login()
        {


            loginName = GetLastLoginName();
            // showUI starts true when no key is stored, because the broker then has no token and
            // must open the browser.
            Controller.showUI = loginName == string.Empty ? true : false;
            try
            {

                fileDataStore = new FileDataStore(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google\", true);
                GoogleAuthorizationCodeFlow.Initializer initializer = new GoogleAuthorizationCodeFlow.Initializer
                {

                    ClientSecrets = new ClientSecrets
                    {
                        ClientId = info.clientId,

                        ClientSecret = info.clientSecret
                    }

                };

                cancelToken = new CancellationTokenSource();
                // The sign-in gives up after 300 seconds, or earlier if CancelLogin cancels this
                // source.
                cancelToken.CancelAfter(TimeSpan.FromSeconds(300));


                // The store's constructor creates its folder, so GetFiles sees an existing
                // directory; no files means no token has been saved yet.
                string[] files = Directory.GetFiles(fileDataStore.FolderPath);
                if (files.Length== 0)
                {
                    GoogleWindowFront.Excute((isFullScreen, element, hWnd) => {
                    });

                }

                string newLoginName = string.Empty;

                // A re-login signs in under a fresh random key that has no stored token, so the
                // broker must prompt again; the old key stays in loginName for SaveLoginName.
                if (Controller.reLogin)
                {
                    Controller.showUI = true;
                    newLoginName = Guid.NewGuid().ToString();
                }

                if (loginName == string.Empty)
                {
                    Controller.showUI = true;
                    loginName = Guid.NewGuid().ToString();
                }

                // The broker reuses a token stored under the given key and opens the browser only
                // when none exists. Example: on a first run with no file, key g1 is authorized and
                // saved. A later re-login authorizes g2, and SaveLoginName drops g1's token and
                // writes g2.
                credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                        initializer,
                        Constant.G_SCOPES,
                        newLoginName == string.Empty ? loginName : newLoginName,
                        cancelToken.Token,
                        fileDataStore);

                SaveLoginName(loginName, newLoginName);

                LogUtil.Logger.Info(String.Format("login credential: {0}", credential != null));
                // Scanning starts only after a successful authorization.
                cTimer?.Start();

            }
            catch (OperationCanceledException e)
            {
                throw new InterruptException(e.Message ?? string.Empty);
            }
            catch (Google.Apis.Auth.OAuth2.Responses.TokenResponseException e)
            {
                throw new InterruptException(e.Message ?? string.Empty);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GCalender.Login Has An Exception: " + e.Message);
                credential = null;
                return false;
            }
            finally
            {

                // Cancels the source after every outcome, which also ends the 300-second
                // countdown; a CancelLogin after this point cannot affect the finished login.
                cancelToken.Cancel();

            }

            return true;
        }

        /// <summary>
        /// Inserts a load of a fixed executable name at the start of OpenBrowser's IL and replaces
        /// the instruction now at index 2 with a call to Process.Start(fileName, arguments), so the
        /// browser is launched through that executable. The patch relies on fixed instruction
        /// positions in the patched method.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(MethodBase original, IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> instructionList = instructions.ToList();
            instructionList.Insert(0, new CodeInstruction(System.Reflection.Emit.OpCodes.Ldstr, "msedge.exe"));

            MethodInfo method = typeof(Process).GetMethod("Start", new[] { typeof(string), typeof(string) });
            instructionList[2] = new CodeInstruction(System.Reflection.Emit.OpCodes.Call, method);

            return instructionList;
        }


        public void ProcessMeetingEvents(object obj)
        {

            LogUtil.Logger.Info("==================== GCalender.ProcessMeetingEvents Enter. ====================");
            // Both lists are rebuilt from scratch on every scan, so events that have ended or left
            // the window drop out.
            gMeeting.Clear();
            ngMeeting.Clear();

            Google.Apis.Calendar.v3.Data.Events events = (Google.Apis.Calendar.v3.Data.Events)obj;

            List<MeetingData> meetingList = new List<MeetingData>();

            foreach (var eventItem in events.Items)
            {
                //获取会议数据

                if (eventItem.Status == "cancelled")
                {
                    continue;
                }

                MeetingData meeting = MeetingHelper.GMeetingConvert(eventItem);

                LogUtil.Logger.Info(String.Format("Google: [ Subject:{0}, meetingStart:{1}, meetingEnd:{2} ]\n",
                        eventItem.Summary, eventItem.Start.DateTimeDateTimeOffset, eventItem.End.DateTimeDateTimeOffset));
                meetingList.Add(meeting);
             
            }

            //判断会议是否满足条件
            if (MeetingHelper.IsCoverMaxMeetingTime(meetingList))
            {

                // gMeeting is filled only when MeetingHelper.IsCoverMaxMeetingTime accepts the
                // whole list, and then holds DataAnalysis's output rather than the raw events;
                // ngMeeting gets every non-cancelled event.
                gMeeting.AddRange(MeetingHelper.DataAnalysis(meetingList));

            }

            ngMeeting.AddRange(meetingList);

            LogUtil.Logger.Info("==================== GCalender.ProcessMeetingEvents Exit. ====================");
        }

        /// <summary>
        /// True when some event is in progress, began at least CHECK_INTERVAL seconds ago and
        /// MeetingHelper.IsAnimation reports true. With 900, a meeting that started 16 minutes ago
        /// gives distance_start -960; since |-960| is at least 900, it qualifies.
        /// </summary>
        public bool IsInNormalMeeting()
        {
            foreach (var item in ngMeeting)
            {
                
                if (item.isInMeeting)
                {
                    bool animation = MeetingHelper.IsAnimation();
                    LogUtil.Logger.Info(String.Format("IsInNormalMeeting iCalUID:{0}, distance_start:{1} isOverMinutes:{2}, isAnimation:{3}",
                        item.iCalUID,item.distance_start, item.isOverMinutes, animation));

                    if (item.isOverMinutes & animation) return true;

                }
            }
            return false;
        }
        /// <summary>
        /// True when any entry of gMeeting is in progress; the list stays empty unless the last
        /// scan passed IsCoverMaxMeetingTime.
        /// </summary>
        public bool IsInProMeeting()
        {
           
            foreach (var item in gMeeting)
            {     
                if (item.isInMeeting) return true;
            }
            return false;
        }

        public void ScanMeetingInfo()
        {
            try
            {
                // A tick that arrives during a login does nothing; the first tick after the login
                // ends does the scan.
                if (Controller.isLogining)
                {
                    return;
                }

                if (credential != null && credential.Token.IsStale)
                {
                    // The refresh is waited on synchronously, so the request below uses the
                    // refreshed token.
                    Task.Run(async () => await credential.RefreshTokenAsync(CancellationToken.None)).Wait();

                }



                if (credential != null)
                {

                    var service = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential
                    });

                    var request = service.Events.List("primary");
                    // The window runs from now to 24 hours ahead in UTC. SingleEvents expands
                    // recurring events into separate occurrences, which StartTime ordering
                    // requires.
                    request.TimeMinDateTimeOffset = DateTime.UtcNow;
                    request.TimeMaxDateTimeOffset = DateTime.UtcNow.AddDays(1);
                    request.ShowDeleted = false;
                    request.SingleEvents = true;
                    request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;

                    var events = request.Execute();

                    ProcessMeetingEvents(events);
                    service.Dispose();

                }


            }
            catch (Exception e)
            {
                // A failed scan leaves the meeting lists as the last successful scan built them.
                LogUtil.Logger.Error("GCalender.ScanMeetingInfo Has An Exception: " + e.Message);
            }

        }

        public void SerializeToken()
        {
        }

        /// <summary>
        /// Not supported here; it returns false without doing anything.
        /// </summary>
        public bool SetDateTime(DateTime end, DateTime? start = null)
        {
            return false;
        }

        public string GetLable()
        {
            return "Googleカレンダー";
        }

        public bool isLogin()
        {
 
            LogUtil.Logger.Info(String.Format("isLogin credential: {0}", credential != null));
            return credential != null;
        }

       

        /// <summary>
        /// Deletes the token stored under the current key, stops the timer and drops the
        /// credential, so isLogin turns false. The login-name file is left in place.
        /// </summary>
        public void Logout()
        {
            try
            {
                fileDataStore.DeleteAsync<Google.Apis.Auth.OAuth2.Responses.TokenResponse>(loginName);

                StopMeetingScan();
                credential = null;

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GCalender.Logout Has An Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Besides stopping the timer, this clears the shared instance held for GetInstance.
        /// </summary>
        public  void StopMeetingScan()
        {
            cTimer?.Stop();
            calendar = null;
        }
        public void StatMeetingScan()
        {
            cTimer?.Start();
        }

        public static void CancelLogin()
        {
            if(cancelToken != null)
            {
                cancelToken.Cancel();
            }
        }
    }
}
