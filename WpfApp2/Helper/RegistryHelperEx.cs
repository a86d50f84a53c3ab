/*
 * Wraps Windows registry access for the local-machine and current-user hives. Every method opens
 * its key with CreateSubKey, which creates any missing path, and disposes it before returning.
 * Failures are logged and swallowed: setters return false and getters return the type's default,
 * so callers cannot tell a missing value from an unreadable one. Setting and Days give the JSON
 * shape of the smart-charge setting that other helpers store as a string value.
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
    public class RegistryHelperEx
    {
        /// <summary>
        /// Writes one value under the fixed ALS key in HKLM; with the default DWord kind, val must
        /// convert to a 32-bit integer or SetValue throws and false is returned.
        /// </summary>
        public static bool SetAlsItemVal(string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                // Writing under HKLM needs administrative rights; without them CreateSubKey throws
                // and the method returns false.
                using (var subKey = Registry.LocalMachine.CreateSubKey(Constant.ALS_REG_PATH))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.SetOriAlsState Has An Exception. {ex.Message}");
                return false;
            }
            return true;
        }        


        /// <summary>
        /// Reads HKLM\path and casts the value straight to T, so T must match the stored kind: a
        /// DWORD unboxes as int, REG_SZ as string, REG_MULTI_SZ as string[]. A missing value gives
        /// default(T), and a mismatch such as T=int against the string "1" throws
        /// InvalidCastException into the catch and yields 0.
        /// </summary>
        public static T GetMachineRegItemVal<T>(string path, string key)
        {
            T val = default;

            try
            {
                // Even a read creates the key path when it is absent, and CreateSubKey opens the
                // key for writing.
                using (var subKey = Registry.LocalMachine.CreateSubKey(path))
                {

                    if (subKey != null)
                    {
                        val = (T)subKey.GetValue(key, default(T));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.GetMachineRegItemVal Has An Exception. {ex.Message}");
            }
            return val;
        }

        /// <summary>
        /// Same contract as GetMachineRegItemVal, but under HKEY_CURRENT_USER.
        /// </summary>
        public static T GetUserRegItemVal<T>(string path, string key)
        {
            T val = default;

            try
            {
                using (var subKey = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (subKey != null)
                    {
                        val = (T)subKey.GetValue(key, default(T));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.GetMachineRegItemVal Has An Exception. {ex.Message}");
            }
            return val;
        }

        /// <summary>
        /// Yields three kinds of result: the stored DWORD, -1 when the key opens but the value is
        /// absent, and 0 when anything throws, including a value not stored as a DWORD.
        /// </summary>
        public static int GetEcoWorkType()
        {
            int intWorkType = 0;

            try
            {
                using (var subKey = Registry.LocalMachine.CreateSubKey(Constant.WORKTYPE_REG_PATH))
                {

                    if (subKey != null)
                    {
                        intWorkType = (int)subKey.GetValue(Constant.WORKTYPE_VAL_NAME, -1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.GetEcoWorkType Has An Exception. {ex.Message}");
            }
            return intWorkType;
        }

        /// <summary>
        /// General HKLM writer taking a full path, for values outside the smart-charge and ALS
        /// keys.
        /// </summary>
        public static bool SetRegistryKeyValue(string path, string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.CreateSubKey(path))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.SetRegistryKeyValue Has An Exception. {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes directly under SMARTCHARGE_PATH, where the opened-state and first-switch flags
        /// are written.
        /// </summary>
        public static bool SetMachineSmartChargeItemVal(string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.CreateSubKey(Constant.SMARTCHARGE_PATH))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.SetMachineSmartChargeItemVal Has An Exception. {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes under SMARTCHARGE_PATH\subItem; for example subItem "activeTime" with key
        /// "activeTimeOfDay" lands in SMARTCHARGE_PATH\activeTime as value activeTimeOfDay.
        /// </summary>
        public static bool SetMachineSmartChargeItemValEx(string subItem, string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.CreateSubKey(Constant.SMARTCHARGE_PATH + @"\" + subItem))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.SetMachineSmartChargeItemVal Has An Exception. {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// HKCU counterpart of SetMachineSmartChargeItemVal, so the value is kept per user rather
        /// than per machine.
        /// </summary>
        public static bool SetUserSmartChargeItemVal(string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                using (var subKey = Registry.CurrentUser.CreateSubKey(Constant.SMARTCHARGE_PATH))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"RegistryHelperEx.SetMachineSmartChargeItemVal Has An Exception. {ex.Message}");
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Serialized form of the smart-charge setting kept as a string in SMARTCHARGE_PATH\setting;
    /// TramsformUserModeToSetting sets type and fullChargeBeforeHome from the user mode and the day
    /// flags from the weekly list.
    /// </summary>
    internal class Setting
    {
        [JsonProperty("type")]
        public int type { get; set; } = 0;
        public bool fullChargeBeforeHome { get; set; } = false;
        public bool manual { get; set; } = false;
        /// <summary>
        /// Starts empty; a freshly built setting gets its seven days added by
        /// TramsformUserModeToSetting, while a deserialized one keeps whatever list the JSON held.
        /// </summary>
        public List<Days> days { get; set; } = new List<Days>();
    }

    /// <summary>
    /// One weekday entry whose id follows DayOfWeek numbering, Sunday being 0.
    /// </summary>
    internal class Days
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The JSON name is "checked" while the property is named check.
        /// </summary>
        [JsonProperty("checked")]
        public bool check { get; set; }
    }
}
