/*
 * Dispatches smart-charge commands by name to registry reads and writes, the keyboard-hook object
 * and the network-scanner object, and returns one Response. Every command starts from the same
 * default response, so only the branches that read data fill Payload, each with a small anonymous
 * object serialized to JSON with snake_case names. Unknown commands fall through to default and
 * return the response unchanged.
 */
using CalenderService;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Threading;
using WpfApp2.ALSViewer;
using WpfApp2.Helper;
using WpfApp2.NetworkAnalyze;

namespace WpfApp2.Handler
{
    public class SmartChargeHandler
    {
        public const string Contract = "SmartCharge";

        /// <summary>
        /// Nothing here catches exceptions, so a failure inside a branch leaves this method as an
        /// exception instead of setting ErrorCode.
        /// </summary>
        public static Evritra.VantageService.Utilities.Contract.Response HandleCommand(string command, string payload)
        {
            // ErrorCode 0 with an empty payload means success, and no branch changes ErrorCode, so
            // write commands report success even when the registry helper returns false.
            Evritra.VantageService.Utilities.Contract.Response response = new Evritra.VantageService.Utilities.Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = Evritra.VantageService.Utilities.Contract.ResponseType.Async
            };

            switch (command)
            {
                case "SetSmartChargeSetting": //智能充电参数设置
                    // The payload string is stored verbatim as a string value whose name equals
                    // its subkey, SMARTCHARGE_PATH\SMARTCHARGE_SETTING_NAME, which is the same
                    // place GetSmartChargeSetting reads back.
                    RegistryHelperEx.SetMachineSmartChargeItemValEx(Constant.SMARTCHARGE_SETTING_NAME, Constant.SMARTCHARGE_SETTING_NAME, payload, RegistryValueKind.String);
                    break;
                case "GetSmartChargeSetting":// 智能充电参数获取
                    // A missing value comes back as null, which serializes as {"setting":null}.
                    string settingPara = RegistryHelperEx.GetMachineRegItemVal<String>(Constant.SMARTCHARGE_PATH + @"\" + Constant.SMARTCHARGE_SETTING_NAME, Constant.SMARTCHARGE_SETTING_NAME);
                    response.Payload = JsonConvert.SerializeObject(new { setting = settingPara });
                    break;
                case "SaveHotKey": //保存热键
                    // The payload must be a plain integer string, since int.Parse throws on
                    // anything else such as "" or "12a"; the number is stored as a DWORD in the
                    // current user's hive.
                    RegistryHelperEx.SetUserSmartChargeItemVal(Constant.SMARTCHARGE_HOTKEY_NAME, int.Parse(payload));
                    break;
                case "GetHotKey"://获取热键
                    // Read back from the current user's hive; a missing value gives 0, so the
                    // response is {"cur_id":0}.
                    int ids = RegistryHelperEx.GetUserRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.SMARTCHARGE_HOTKEY_NAME);
                    response.Payload = JsonConvert.SerializeObject(new { cur_id = ids });
                    break;
                case "SetOneTimeMode":
                    ObjectManager.GetKeyboardHookInstance().SetOneTimeMode();
                    break;
                case "CloseOneTimeMode":
                    ObjectManager.GetKeyboardHookInstance().CloseOneTimeMode();
                    break;
                case "GetConflictHotKeyId":
                    int id = ObjectManager.GetKeyboardHookInstance().GetConflictId();
                    response.Payload = JsonConvert.SerializeObject(new { cur_id = id });
                    break;
                case "SetSmartChargeOpenState"://面板点击智能充电开关
                    // Only machines whose SmartChargeFunction flag is exactly 1 can get the
                    // first-open toast.
                    bool isSmartCharge = SmartChargeHelper.IsSmartChargeCapable();
                    if (isSmartCharge)
                    {
                        // The check and the toast run later on the UI thread, because WPF windows
                        // must be created there, so this response is returned before the toast
                        // appears.
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            int _open = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.SMARTCHARGE_PATH, Constant.OPENED_NAME);
                            if (_open == 0)
                            {
                                // Setting OPENED_NAME to 1 before showing the toast makes later
                                // calls skip this block, so the toast appears once per machine.
                                RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.OPENED_NAME, 1);//机器第一次打开智能充电
                                new SmartChargeToast3().ShowWindowToast(null);
                            }
                        });
                    }
                    break;
                case "IsFirstSwitch"://是否第一次点击智能充电开关
                    // Checking and marking happen in one call, and the caller still receives
                    // is_first true on the call that records the flag.
                    bool isFirstSwitch = SmartChargeHelper.IsFirstSwitch();
                    if (isFirstSwitch)
                    {
                        RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.FIRST_SWITCH, 1);//机器第一次打开智能充电
                    }
                    response.Payload = JsonConvert.SerializeObject(new { is_first = isFirstSwitch });
                    break;
                case "SetFirstSwitch":
                    RegistryHelperEx.SetMachineSmartChargeItemVal(Constant.FIRST_SWITCH, 1);//机器第一次打开智能充电
                    break;
                case "HasEnoughData":
                    bool ishasenough = ObjectManager.GetNetworkScannerInstance().HasEnoughData();
                    response.Payload = JsonConvert.SerializeObject(new { has_enough_data = ishasenough });
                    break;
                case "GetUserModeInfo":
                    // Both values come from the network scanner; week_model is passed through as
                    // the string the scanner returns.
                    int moder = ObjectManager.GetNetworkScannerInstance().GetUserModel();
                    String weeks = ObjectManager.GetNetworkScannerInstance().GetUserModelWeeks();
                    response.Payload = JsonConvert.SerializeObject(new { user_model = moder, week_model = weeks });
                    break;
                default:
                    break;
            }
            return response;
        }
    }
}
