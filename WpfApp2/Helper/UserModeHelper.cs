/*
 * Keeps the user-mode record under SMARTCHARGE_PATH\USER_MODE, whose values are the current mode,
 * recommend, choice, a weekly mode list and an optional JSON timer. UserModeDataAnalyze turns
 * inferred per-day records into a weekly array; SetUserMode and SetUserModeTimer write a
 * recommended mode, the latter also storing a timer. Apply later reads the timer and, once it is
 * more than seven days old, shows a toast whose two callbacks each run ChoiceUserMode.
 * ChoiceUserMode stores the choice, clears the timer, rewrites the weekly list and then rebuilds
 * the setting JSON through SmartChargeHelper.
 */
using CalenderService;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using WpfApp2.ALSViewer;
using WpfApp2.NetworkAnalyze;

namespace WpfApp2.Helper
{
    /// <summary>
    /// Stored as JSON in USER_MODE_TIMER: timer is the local date when it was set and dialogType
    /// picks the toast that Apply shows later.
    /// </summary>
    internal class UserModeTimer
    {
        public DateTime timer;
        public int dialogType;
    }

    public class UserModeHelper
    {
        // 数据分析
        public static int[] UserModeDataAnalyze(List<TemporaryUserMode> query)
        {
            // Sunday-first array of seven day modes: each record writes its mode at its weekday
            // index, later records overwrite earlier ones for the same weekday, and days with no
            // record stay 0.
            int[] tmp = new int[7] { 0,0,0,0,0,0,0};
            try
            {
                foreach (TemporaryUserMode item in query)
                {
                    int num = (int)item.inferDate.DayOfWeek;
                    tmp[num] = (int)item.userMode;
                }
                // If any day is 1, every day not 4 becomes 1, so [0,1,2,2,2,2,4] becomes
                // [1,1,1,1,1,1,4]; otherwise any 2 spreads the same way, so [3,2,0,3,3,3,4]
                // becomes [2,2,2,2,2,2,4]. Mode 3 days change only in these two cases.
                int contSum = tmp.Where(v => v == 1).Count();
                int lifeSum = tmp.Where(v => v == 2).Count();
                // 大于0就10
                if (contSum > 0)
                {
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        if (tmp[i] != 4)
                        {
                            tmp[i] = 1;
                        }
                    }
                }
                // 大于0就01
                else if (lifeSum > 0)
                {
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        if (tmp[i] != 4)
                        {
                            tmp[i] = 2;
                        }
                    }
                }

            } catch (Exception)
            {
                // A null list makes the foreach throw, so the caller gets null instead of an
                // array.
                return null;
            }

            return tmp;
        }

        /// <summary>
        /// Sets mode, recommend and choice to the same value and clears the timer, so Apply will
        /// not prompt for it.
        /// </summary>
        public static void SetUserMode(UserMode userMode)
        {
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE, userMode, RegistryValueKind.DWord);
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE_TIMER, String.Empty, RegistryValueKind.String);
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "recommend", userMode, RegistryValueKind.DWord);
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "choice", userMode, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Only LessFullCharge and AllClimping are handled, and only when recommend is not already
        /// 3 or 4 respectively; any other mode writes nothing. The timer records today's date with
        /// dialogType for Apply.
        /// </summary>
        public static void SetUserModeTimer(UserMode userMode, int dialogType)
        {
            int managerType = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, "recommend");
            UserModeTimer userModeTimer = new UserModeTimer { timer = DateTime.Now.Date, dialogType = dialogType };
            if (userMode == UserMode.LessFullCharge)
            {
                if (managerType != 3)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE_TIMER, JsonConvert.SerializeObject(userModeTimer), RegistryValueKind.String);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE, userMode, RegistryValueKind.DWord);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "recommend", userMode, RegistryValueKind.DWord);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "choice", userMode, RegistryValueKind.DWord);
                }
            } 
            else if (userMode == UserMode.AllClimping)
            {
                if (managerType != 4)
                {
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE_TIMER, JsonConvert.SerializeObject(userModeTimer), RegistryValueKind.String);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE, userMode, RegistryValueKind.DWord);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "recommend", userMode, RegistryValueKind.DWord);
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "choice", userMode, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Unlike SetUserMode, this leaves recommend as it was; clearing the timer stops Apply from
        /// prompting again.
        /// </summary>
        public static void ChoiceUserMode(UserMode userMode)
        {
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE, userMode, RegistryValueKind.DWord);
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, Constant.USER_MODE_TIMER, string.Empty, RegistryValueKind.String);
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "choice", userMode, RegistryValueKind.DWord);
            String weekJson = RegistryHelperEx.GetMachineRegItemVal<String>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, "weeks");
            if (!string.IsNullOrEmpty(weekJson))
            {
                List<UserMode> userModeList = JsonConvert.DeserializeObject<List<UserMode>>(weekJson);
                // Every weekday entry except AllClimping takes the chosen mode; choosing
                // LessFullCharge turns a list with AllClimping on sun and sat into LessFullCharge
                // on the other five days, leaving the weekend entries alone.
                for (int i = 0; i < userModeList.Count(); i++)
                {
                    if (userModeList[i] != UserMode.AllClimping)
                    {
                        userModeList[i] = userMode;
                    }
                }
                RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "weeks", JsonConvert.SerializeObject(userModeList), RegistryValueKind.String);
            }

            // Must run after the mode and weeks are written, since it reads both to rebuild the
            // setting.
            SmartChargeHelper.TramsformUserModeToSetting();
        }

        public static void SetUserModeWeeks(String weeks)
        {
            // Stored verbatim; TramsformUserModeToSetting later expects an integer array in it.
            RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.USER_MODE, "weeks", weeks, RegistryValueKind.String);
        }

        public static void Apply()
        {
            // Prompts only while smart charge is open and not set manually.
            bool isSmartChargeOpen = SmartChargeHelper.IsSmartChargeOpen();
            bool manualSelect = SmartChargeHelper.IsSmartChargeManualSelect();
            if (!isSmartChargeOpen || manualSelect)
                return;
            String timer = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, Constant.USER_MODE_TIMER);
            if (!String.IsNullOrEmpty(timer))
            {
                UserModeTimer userModeTimer = JsonConvert.DeserializeObject<UserModeTimer>(timer);
                // Compares whole days, so a timer set on day D first prompts on day D+8. The timer
                // is cleared only when a callback runs ChoiceUserMode, so until then each later
                // Apply call queues another toast.
                if ((DateTime.Now.Date - userModeTimer.timer).Days > 7)
                {
                    // dialogType 1 offers LessFullCharge or AllClimping, 2 offers MoreFullCharge
                    // or LessFullCharge, and 3 offers AllFullCharge or AllClimping; any other
                    // value shows nothing.
                    switch (userModeTimer.dialogType)
                    {
                        case 1:
                            // WPF windows must be created on the UI thread, so the toast is queued
                            // on the dispatcher.
                            Application.Current.Dispatcher.InvokeAsync(async () =>
                            {
                                new SmartChargeToast2().ShowWindowToast(1, () =>
                                {//用户选择生活勤
                                    ChoiceUserMode(UserMode.LessFullCharge);
                                }, () =>
                                {
                                    ChoiceUserMode(UserMode.AllClimping);
                                });
                            });
                            break;
                        case 2:
                            Application.Current.Dispatcher.InvokeAsync(async () =>
                            {
                                new SmartChargeToast2().ShowWindowToast(2, () =>
                                {
                                    ChoiceUserMode(UserMode.MoreFullCharge);
                                }, () =>
                                {
                                    ChoiceUserMode(UserMode.LessFullCharge);
                                });
                            });
                            break;
                        case 3:
                            Application.Current.Dispatcher.InvokeAsync(async () =>
                            {
                                new SmartChargeToast2().ShowWindowToast(3, () =>
                                {//用户选择日常充满
                                    ChoiceUserMode(UserMode.AllFullCharge);
                                }, () =>
                                {//用户选择生活勤
                                    ChoiceUserMode(UserMode.AllClimping);
                                });
                            });
                            break;
                    }
                    
                }
            }
            
        }
    }
}
