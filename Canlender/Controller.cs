/*
 * Coordinates which calendar provider is active and exposes its login state and meeting status to
 * callers. StartCalenderScan and ReStartCalenderScan build a provider and await its Login. Only
 * when the login succeeds do they stop the previous provider, delete the other provider's token
 * folder and record the chosen type in the registry; Init replays that recorded type at startup.
 * The static flags isLogining, reLogin, showUI and init are shared with GCalender: its Login reads
 * reLogin and sets showUI, and its scan timer skips work while isLogining is set.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Canlender.Calender;
using System.Windows.Automation;
using Google.Apis.Calendar.v3.Data;
using BatteryCalender.Calender;
using Canlender;
using Newtonsoft.Json;
using Canlender.Helper;
using System.Security.Policy;
using System.Runtime;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Canlender
{
    public class Controller
    {


        /// <summary>
        /// Static so GCalender can reach them. isLogining pauses its scans and gates
        /// CancleGoogleLogin, reLogin makes GCalender.Login sign in under a fresh key, showUI
        /// reports that a browser sign-in was needed, and init stops token deletion during the
        /// startup replay.
        /// </summary>
        public static bool isLogining = false;
        public static bool reLogin = false;
        public static bool showUI = false;
        public static bool init = false;

        ICalendar activeCalendar = null;
        RegistryHelper registryHelper = new RegistryHelper();

        /// <summary>
        /// These labels are compared with the caller's type argument and with GetLable results, so
        /// they must match the provider labels exactly.
        /// </summary>
        string defaultType = "連携しない";
        string outlookType = "Outlookの予定表";
        string googleType = "Googleカレンダー";
        int lockNum = 0;
        /// <summary>
        /// Returns the status as JSON with Login, Type and Logining. With no active provider, Type
        /// is the default label and Login is false; if serialising throws, the result is an empty
        /// string.
        /// </summary>
        public string GetCalenderLoinInfo()
        {
            string ret = string.Empty;

            try
            {
              

                CalenderInfoResponse info = new CalenderInfoResponse()
                {
                    Login = (activeCalendar!= null)  ?  activeCalendar.isLogin() : false,
                    Type = activeCalendar == null ? defaultType : activeCalendar.GetLable(),
                    Logining = isLogining,
                };

                ret = JsonConvert.SerializeObject(info);

            }
            catch(Exception e)
            {
                LogUtil.Logger.Info("GetCalenderLoinInfo Has An Exception:" + e.Message + ".");
            }
            finally
            {


            }

            LogUtil.Logger.Info("GetCalenderLoinInfo Exit." + ret);
            return ret;
        }

        public void Init()
        {
            try
            {
                init = true;
                // Each setting is seeded with its default when absent and otherwise copied into
                // Constant, so a missing value and the default lead to the same runtime state.
                var scanInterval = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, Constant.SCAN_INTERVAL_NAME, true);

                if(scanInterval == null)
                {
                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, Constant.SCAN_INTERVAL_NAME, Constant.SCAN_INTERVAL, true, RegistryValueType.REG_DWORD);
                }
                else 
                {
                    // int.Parse throws on a non-numeric value; the catch below logs it, and the
                    // rest of Init, including the scan replay, is skipped.
                    Constant.SCAN_INTERVAL = int.Parse(scanInterval.ToString());
                }


                var fixedInterval = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, Constant.FIXED_INTERVAL_NAME, true);
                if (fixedInterval == null)
                {
                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, Constant.FIXED_INTERVAL_NAME, 
                        Constant.FILL_METTING_INTERVAL, true, RegistryValueType.REG_DWORD);
                }
                else
                {
                    Constant.FILL_METTING_INTERVAL = int.Parse(fixedInterval.ToString());
                }

                LogUtil.Logger.Info(string.Format("Controller.Init.SCAN_INTERVAL:{0}, FIXED_INTERVAL: {1}", Constant.SCAN_INTERVAL, Constant.FILL_METTING_INTERVAL));


                // Only acCount is probed; when it is missing, both counters are reset to zero
                // together.
                var acCount = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, Constant.AC_COUNT_NAME, true);
                if (acCount == null)
                {
                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, Constant.AC_COUNT_NAME, 0, true, RegistryValueType.REG_DWORD);
                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, Constant.DC_COUNT_NAME, 0, true, RegistryValueType.REG_DWORD);
                }

                // A non-empty stored type means a provider was active when the process last ran,
                // so the same provider is started again.
                var type = registryHelper.QueryValue(Constant.CALENDER_REG_PATH, "type", true);

                if (!string.IsNullOrEmpty(type))
                {
                    // Not awaited; StartCalenderScan reads init before its login starts, so the
                    // reset in finally does not reach its DeleteToken.
                    StartCalenderScan(type);
                }
               
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Controller.Init Has An Exception: " + e.Message);
            }
            finally
            {

                init = false;
            }
        }

        public bool IsLogin()
        {
            return activeCalendar != null ? activeCalendar.isLogin() : false;
        }

        public bool isInNormalMeeting()
        {
            if (activeCalendar == null) return false;

            return activeCalendar.IsInNormalMeeting();
        }

        /// <summary>
        /// Read-once: returns whether the last login needed a browser sign-in and clears the flag,
        /// so a second call returns false until another login sets it again.
        /// </summary>
        public bool HasToken()
        {
            bool ret = showUI;
            showUI = false;
            return ret;
        }

        /// <summary>
        /// Clears meeting info, stops the active provider's timer and blanks the registry type so
        /// Init starts nothing next time; exceptions are logged, not rethrown.
        /// </summary>
        public void StopCalender()
        {
            LogUtil.Logger.Info("StopCalender Enter.");
            try
            {

                MeetingHelper.DeleteMettingInfo();
                activeCalendar?.StopMeetingScan();

                activeCalendar = null;

                registryHelper.WriteValue(Constant.CALENDER_REG_PATH, "type",  string.Empty, true, RegistryValueType.REG_SZ);

            }
            catch (Exception e)
            {
              
                LogUtil.Logger.Info("StopCalender Has An Exception:" + e.Message + ".");

            }

            LogUtil.Logger.Info("StopCalender Exit.");

        }

        /// <summary>
        /// Returns a CalenderResponse whose State is left unset on success or for the default type.
        /// It is NO_INTERNET when offline, SCAN_INTERRUPT when the login was cancelled or its token
        /// rejected, and SCAN_FAILED otherwise. Ui is set when offline or when showUI was raised
        /// during login.
        /// </summary>
        public async Task<Canlender.Calender.CalenderResponse> StartCalenderScan(string type)
        {
            CalenderResponse res = new CalenderResponse();
            // Captured before the first await, so it still reflects Init after Init's finally has
            // reset the static flag.
            bool isInit = init;

            try
            {

                // Returning here still runs the finally below, which clears isLogining.
                if (!BatteryCalender.Helper.CustomHelper.IsConnectedToInternet())
                {
                    res.Ui = true;
                    res.State = Calender.CalenderInfoResponse.NO_INTERNET;
                    return res;
                }
              
                reLogin = false; 

                isLogining = true;

                showUI = false;

                // The default type means no calendar: the current provider is stopped and nothing
                // new is started.
                if (type == defaultType)
                {
                    StopCalender();
                    return res;
                }

                // Any type other than the two known labels leaves this null, so the Login call
                // throws and the general catch reports SCAN_FAILED.
                ICalendar newCalender = null;

                if (type == outlookType)
                {
                    newCalender = new OtCalendar();
                }
                else if (type == googleType)
                {
                    newCalender = new GCalender();
                }


                bool islogin = await newCalender.Login();


                if (islogin)
                {
                    // The old provider is stopped only after the new login succeeded, so a failed
                    // switch leaves the previous provider running.
                    StopCalender();

                    // Removes the other provider's token folder; this step is skipped during the
                    // Init replay.
                    if (!isInit) DeleteToken(newCalender.GetLable());

                    activeCalendar = newCalender;

                    // Written after StopCalender has blanked the value, so the registry ends up
                    // holding the new type.
                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, "type", type, true, RegistryValueType.REG_SZ);

                    return res;

                }
                else
                {

                    throw new Exception("Login False");
                }

            }
            catch (InterruptException e)
            {

                res.State = CalenderInfoResponse.SCAN_INTERRUPT;

                LogUtil.Logger.Info("Login Has An InterruptException:"  + e.Message + ".");
            }
            catch (Exception e)
            {

                res.State = Calender.CalenderInfoResponse.SCAN_FAILED;
                LogUtil.Logger.Info("Login Has An Exception:"  + e.Message + ".");
            }
            finally
            {
                res.Ui |= showUI;
                isLogining = false;
            }
            return res;
        }

        /// <summary>
        /// Unlike StartCalenderScan, this pauses the current provider's timer before login and
        /// restarts it on any failure. Setting reLogin makes GCalender.Login sign in under a new
        /// key, so a browser sign-in is forced even when a token exists.
        /// </summary>
        public async Task<Canlender.Calender.CalenderResponse> ReStartCalenderScan(string type)
        {
            CalenderResponse res = new CalenderResponse();

            try
            {
           

                if (!BatteryCalender.Helper.CustomHelper.IsConnectedToInternet())
                {
                    res.Ui = true;
                    res.State = Calender.CalenderInfoResponse.NO_INTERNET;
                    return res;
                }
                

                reLogin = true;
         
                showUI = false;
                isLogining = true;

         
                ICalendar newCalender = null;

                if (type == outlookType)
                {
                    newCalender = new OtCalendar();
                }
                else if (type == googleType)
                {
                    newCalender = new GCalender();
                }

                // Paused rather than stopped, so the failure paths below can resume the same
                // provider with StatMeetingScan.
                activeCalendar?.StopMeetingScan();

                bool islogin = await newCalender.Login();


                if (islogin)
                {
                    StopCalender();

                    // Deleted unconditionally here, since Init replays through StartCalenderScan
                    // and never through this method.
                    DeleteToken(newCalender.GetLable());
                    activeCalendar = newCalender;

                    registryHelper.WriteValue(Constant.CALENDER_REG_PATH, "type", type, true, RegistryValueType.REG_SZ);


                    return res;

                }
                else
                {
                    activeCalendar?.StatMeetingScan();
                    throw new Exception("Login False");
                }


 
 

            }
            catch (InterruptException e)
            {
                activeCalendar?.StatMeetingScan();
                res.State = CalenderInfoResponse.SCAN_INTERRUPT;
                LogUtil.Logger.Info("Login Has An InterruptException:"  +  e.Message + ".");
            }
            catch (Exception e)
            {
                activeCalendar?.StatMeetingScan();
                res.State = CalenderInfoResponse.SCAN_FAILED;
                LogUtil.Logger.Error(e.Message);
            }
            finally
            {
                res.Ui |= showUI;
                reLogin = false;
                isLogining = false;
            }

            return res;

        }

        /// <summary>
        /// Cancels only while a login is running. GCalender.Login turns the cancellation into an
        /// InterruptException, which the scan methods report as SCAN_INTERRUPT.
        /// </summary>
        public void CancleGoogleLogin()
        {
            if (isLogining)
            {
                GCalender.CancelLogin();
            }
        }

        /// <summary>
        /// Does nothing without an active provider. Otherwise the provider drops its own token,
        /// both token folders are removed and the registry type is cleared.
        /// </summary>
        public void Logout()
        {

            if(activeCalendar != null)
            {
                activeCalendar.Logout();

                DeleteAllToken();

                StopCalender();
            }

        }

        /// <summary>
        /// Returns false only when the Google login-name file exists and holds text; a missing
        /// file, empty text or any read error returns true.
        /// </summary>
        public bool ShowGoogleMsgBox()
        {

            try
            {

                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google\\loginname.login";


                if (System.IO.File.Exists(path))
                {
                    string name = System.IO.File.ReadAllText(path);

                    if (!string.IsNullOrEmpty(name))
                        return false;
                }

            }
            catch (Exception e)
            {

            }

            return true;
        }

        public void DeleteAllToken()
        {
            try
            {

                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google"))
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google", true);
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\outlook"))
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\outlook", true);

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("DeleteToken " + e.Message);
            }
        }

        /// <summary>
        /// Deletes the token folder of the provider other than the one named. The Outlook label
        /// removes the Google folder, and every other label removes the Outlook folder; a missing
        /// folder throws and is only logged.
        /// </summary>
        public void DeleteToken(string type)
        {
            try
            {

                if (type == outlookType)
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google", true);
                else
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\outlook", true);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("DeleteToken " + e.Message);
            }
        }
    }
}
