/*
 * Reads and derives smart-charge state kept in the registry. Panel flags for capability, open
 * state and auto mode come from the key in SmartChargeRegPath, while user mode, active time and
 * the setting JSON live under subkeys of Constant.SMARTCHARGE_PATH. SetActiveTime copies one of
 * two stored times into activeTime depending on stepType, and TramsformUserModeToSetting rewrites
 * the setting JSON from the weekly user-mode list when smart charge is enabled, open, automatic
 * and not set manually. Every read goes through RegistryHelperEx, so a missing value behaves as 0
 * or null.
 */
using CalenderService;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WpfApp2.NetworkAnalyze;

namespace WpfApp2.Helper
{
    public class SmartChargeHelper
    {
        /// <summary>
        /// Public and mutable, so every flag read below follows any reassignment.
        /// </summary>
        public static string SmartChargeRegPath = @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent";

        /// <summary>
        /// True only for a DWORD of exactly 1; missing values, other numbers and non-DWORD values
        /// all read as false.
        /// </summary>
        public static bool IsSmartChargeCapable()
        {
            int num = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "SmartChargeFunction");
            if (num == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inverse sense: a missing or unreadable value reads as 0, which counts as the first
        /// switch.
        /// </summary>
        public static bool IsFirstSwitch()
        {
            int num = RegistryHelperEx.GetMachineRegItemVal<int>(@"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", Constant.FIRST_SWITCH);
            if (num == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when nothing has been stored yet.
        /// </summary>
        public static string GetActiveTime()
        {
            return RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\activeTime", "activeTime");
        }

        /// <summary>
        /// stepType 1 selects activeTimeOfDay and 2 selects activeTimeOfWeek; any other value,
        /// including a missing one, stores an empty string.
        /// </summary>
        public static void SetActiveTime()
        {
            int num = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, "stepType");
            string activeTime = string.Empty;

            if (num == 1)
            {
                activeTime = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\activeTime", "activeTimeOfDay");
            }
            else if (num == 2)
            {
                activeTime = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\activeTime", "activeTimeOfWeek");
            }
            // RegistryKey.SetValue rejects a null value, so null is turned into an empty string
            // before the write.
            RegistryHelperEx.SetMachineSmartChargeItemValEx("activeTime", "activeTime", activeTime == null ? String.Empty : activeTime, RegistryValueKind.String);
        }

        public static void SetActiveTimeOfDay(string activeTime)
        {
            RegistryHelperEx.SetMachineSmartChargeItemValEx("activeTime", "activeTimeOfDay", activeTime, RegistryValueKind.String);
        }

        public static void SetActiveTimeOfWeek(string activeTime)
        {
            RegistryHelperEx.SetMachineSmartChargeItemValEx("activeTime", "activeTimeOfWeek", activeTime, RegistryValueKind.String);
        }

        public static bool IsSmartChargeOpen()
        {
            int num = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "SmartChargeOpen");
            if (num == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when all three hold: smart charge is open, AutoModeSmartCharge is non-zero,
        /// and the stored setting JSON has manual true; JSON that fails to parse or convert ends in
        /// the catch and gives false.
        /// </summary>
        public static bool IsSmartChargeManualSelect()
        {
            try
            {
                bool isSmartChargeOpen = IsSmartChargeOpen();
                int res = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "AutoModeSmartCharge");
                if (isSmartChargeOpen && res != 0)
                {
                    String settingJsonStr = RegistryHelperEx.GetMachineRegItemVal<String>(Constant.SMARTCHARGE_PATH + @"\setting", "setting");
                    if (!string.IsNullOrEmpty(settingJsonStr))
                    {
                        JToken jToken = JsonConvert.DeserializeObject<JToken>(settingJsonStr);
                        bool isManual = (bool)jToken.SelectToken("manual");
                        if(isManual)
                            return isManual;
                    }

                }

            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.IsSmartChargeManualSelect Has An Exception. {ex.Message}");

            }
            return false;
        }

        /// <summary>
        /// Does nothing unless SmartChargeFunction, SmartChargeOpen and AutoModeSmartCharge are
        /// each 1, the user mode is non-zero and a weeks list is stored.
        /// </summary>
        public static void TramsformUserModeToSetting()
        {
            try
            {
                int managerType = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, Constant.USER_MODE);
                string weeks = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\" + Constant.USER_MODE, "weeks");
                string settingJsonStr = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.SMARTCHARGE_PATH + @"\" + "setting", "setting");
                int panelEnable = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "SmartChargeFunction");
                int panelOpened = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "SmartChargeOpen");
                int autoMode = RegistryHelperEx.GetMachineRegItemVal<int>(SmartChargeRegPath, "AutoModeSmartCharge");
                Setting setting = new Setting();
                if (panelEnable == 1 && panelOpened == 1 && autoMode == 1 && managerType != 0 && !string.IsNullOrEmpty(weeks))
                {
                    // With a stored setting, only a non-manual one is changed; a manual setting is
                    // written back as it was read.
                    if (!string.IsNullOrEmpty(settingJsonStr))
                    {
                        setting = JsonConvert.DeserializeObject<Setting>(settingJsonStr);
                        if (setting != null && setting.manual == false)
                        {
                            // Cleared first so that only user mode 2 leaves fullChargeBeforeHome
                            // set. Mapping: 1 gives type 1, 2 gives type 2 with full charge before
                            // home, 3 gives type 2, and 4 or any other mode keeps the stored type.
                            setting.fullChargeBeforeHome = false;
                            if (managerType == 1)
                            {
                                setting.type = 1;
                            }
                            else if (managerType == 2)
                            {
                                setting.type = 2;
                                setting.fullChargeBeforeHome = true;
                            }
                            else if (managerType == 3)
                            {
                                setting.type = 2;
                            }
                            else if (managerType == 4)
                            {
                            }
                        }
                    }
                    else
                    {
                        // A fresh setting starts at type 0, so user mode 4 or any unmapped value
                        // leaves type 0.
                        setting.manual = false;
                        if (managerType == 1)
                        {
                            setting.type = 1;
                        }
                        else if (managerType == 2)
                        {
                            setting.type = 2;
                            setting.fullChargeBeforeHome = true;
                        }
                        else if (managerType == 3)
                        {
                            setting.type = 2;
                        }
                        else if (managerType == 4)
                        {

                        }
                        // Sunday first with ids 0 to 6, matching DayOfWeek numbering and the index
                        // order of the weeks list.
                        setting.days.Add(new Days { id = 0, name = "sun", check = false });
                        setting.days.Add(new Days { id = 1, name = "mon", check = false });
                        setting.days.Add(new Days { id = 2, name = "tue", check = false });
                        setting.days.Add(new Days { id = 3, name = "wed", check = false });
                        setting.days.Add(new Days { id = 4, name = "thu", check = false });
                        setting.days.Add(new Days { id = 5, name = "fri", check = false });
                        setting.days.Add(new Days { id = 6, name = "sat", check = false });

                    }

                    if (setting != null && setting.manual == false)
                    {
                        // weeks must be a JSON integer array indexed like days; a day is checked
                        // unless its mode is 0 or 4, so [4,1,1,1,1,1,4] leaves sun and sat
                        // unchecked and the other five checked.
                        List<int> weekModes = JsonConvert.DeserializeObject<List<int>>(weeks);
                        for (int i = 0; i < setting.days.Count; i++)
                        {
                            try
                            {
                                setting.days[i].check = weekModes[i] != 4 && weekModes[i] != 0;
                            }
                            catch (Exception)
                            {
                                // A weeks list shorter than days throws on the index and checks
                                // that day; with five entries, fri and sat end up checked.
                                setting.days[i].check = true;
                            }

                        }
                        
                    }
                    // Written to the same setting value that IsSmartChargeManualSelect reads.
                    RegistryHelperEx.SetMachineSmartChargeItemValEx("setting", "setting", JsonConvert.SerializeObject(setting), RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                // A weeks value that is not an integer array fails before the write and lands
                // here, leaving the stored setting unchanged.
                Logger.Error($"TramsformUserModeToSetting Has An Exception；{ex.Message}");
            }
        }
    }
}
