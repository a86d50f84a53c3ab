/*
 * Defines the data models for network-based activity analysis, plus a helper for the
 * adaptive-brightness power setting. The SQLite-mapped tables are Network, NetworkOfWeek, the
 * temporary user-mode tables, NetworkData and NetworkExtentData. Alongside them are in-memory
 * aggregation and result classes whose arrays are sized by CalenderService.Constant lengths; the
 * Max variants use max_data_length instead of simple_data_length. NetworkOfWeek keeps one
 * JSON-serialized WeekType per weekday column and selects the column through reflection on its
 * lowercase property names. AlsHelper reads and writes the DC adaptive-brightness value of the
 * active power scheme. PreSwitchSysAlsState uses the registry to remember the original value
 * before forcing it off and to restore it later.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json;
using SQLite;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Vanara.Extensions.Reflection;
using CalenderService;

#region WpfApp2.NetworkAnalyze
namespace WpfApp2.NetworkAnalyze
{

    public class DataContainer
    {
        public DateTime dateTime;
        public double[] dataArry;
        public double attenuationCount;
    }

    public class MoveDate
    {
        public int netId;
        /// <summary>
        /// Created empty per instance, so callers can add date-keyed lists without a null check.
        /// </summary>
        public Dictionary<DateTime, List<int>> moveData = new Dictionary<DateTime, List<int>>();
        public double moveCount;
    }

    /// <summary>
    /// Shape stored as JSON in each weekday column of NetworkOfWeek; both enums default to Unkown,
    /// so a default instance means nothing has been classified.
    /// </summary>
    public class WeekType
    {
        public IdType idType { get; set; } = IdType.Unkown;
        public DayType dayType { get; set; } = DayType.Unkown;
        public int week;
    }

    [Table("Network")]
    public class Network
    {
        /// <summary>
        /// Id and recordDate carry JsonIgnore, so serializing a Network emits only ssid, idType and
        /// dayType.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int id { get; set; }
        public string ssid { get; set; }
        [JsonIgnore]
        public DateTime recordDate { get; set; }
        public IdType idType { get; set; } = IdType.Unkown;
        public DayType dayType { get; set; } = DayType.Unkown;
    }



    /// <summary>
    /// The seven weekday properties are named exactly as DayOfWeek.ToString().ToLower() yields,
    /// which is what lets _weekTypes pick a column by name; renaming one breaks that lookup.
    /// </summary>
    [Table("NetworkOfWeek")]
    public class NetworkOfWeek
    {
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int id { get; set; }
        public int netId { get; set; }
        public string sunday { get; set; }
        public string monday { get; set; }
        public string tuesday { get; set; }
        public string wednesday { get; set; }
        public string thursday { get; set; }
        public string friday { get; set; }
        public string saturday { get; set; }

        /// <summary>
        /// Ignore keeps this computed property out of the table schema. The getter and setter
        /// address different columns: reads use yesterday's weekday, writes use
        /// NetWorkSqlLite.currentWeek, so a value just set is not necessarily the one read back.
        /// </summary>
        [Ignore]
        public WeekType _weekTypes
        {
            get
            {
                // Example: run on a Monday, yesterday is Sunday, so the "sunday" column is read.
                DateTime yesterday = DateTime.Now.AddDays(-1);
                string weekStr = yesterday.DayOfWeek.ToString().ToLower();//设置字段前一天
                string val = this.GetPropertyValue<string>(weekStr);

                // A column that was never written is null, and a default WeekType is returned
                // instead.
                if (val != null)
                {
                    //反序列化对象
                    WeekType weekType = JsonConvert.DeserializeObject<WeekType>(val);
                    // JSON that deserializes to null also falls back to a default, so the getter
                    // does not return null; text that is not valid JSON throws from
                    // DeserializeObject.
                    if (weekType != null)
                    {
                        return weekType;
                    }
                    else
                    {
                        return new WeekType();
                    }

                }
                else
                {
                    return new WeekType();
                }
            }
            set
            {
                // currentWeek is cast as a DayOfWeek number where 0 is Sunday; for example 3 gives
                // "wednesday", and the whole WeekType is written there as JSON.
                string weekStr = ((DayOfWeek)NetWorkSqlLite.currentWeek).ToString().ToLower();
                this.SetPropertyValue(weekStr, JsonConvert.SerializeObject(value));
            }
        }
    }


    /// <summary>
    /// A table row pairing an inferred date with a UserMode and the time the row was recorded.
    /// </summary>
    [Table("TemporaryUserMode")]
    public class TemporaryUserMode
    {
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int id { get; set; }
        public DateTime inferDate { get; set; }
        public UserMode userMode { get; set; }
        public DateTime recodeDate { get; set; }
    }

    /// <summary>
    /// Same as TemporaryUserMode but with a week number, so modes can be kept per weekday.
    /// </summary>
    [Table("TemporaryUserModeOfWeek")]
    public class TemporaryUserModeOfWeek
    {
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int id { get; set; }
        public UserMode userMode { get; set; }
        public DateTime inferDate { get; set; }
        public int week { get; set; }
        public DateTime recodeDate { get; set; }
    }

    [Table("NetworkData")]
    public class NetworkData
    {
        /// <summary>
        /// Only id through originalCount are stored columns.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int netId { get; set; }
        public DateTime recordDate { get; set; }
        public int week { get; set; }
        public int hour { get; set; }
        public int half { get; set; }
        public int ac { get; set; }
        public int meeting { get; set; }

        public int originalCount { get; set; }
        /// <summary>
        /// The Ignore members here live only in memory during analysis; they are not persisted and
        /// come back with default values when rows are reloaded.
        /// </summary>
        [Ignore]
        public bool delete { get; set; } = false;
        [Ignore]
        public bool dayType { get; set; }
        [Ignore]
        public bool baseType { get; set; }
        [Ignore]
        public int duration { get; set; }
        /// <summary>
        /// 衰减次数
        /// </summary>
        [Ignore]
        public double attenuationCount { get; set; }
        [Ignore]
        public double activeRate { get; set; }
    }

    [Table("NetworkExtentData")]
    public class NetworkExtentData
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int netId { get; set; }
        public double statisticalCount { get; set; }
        public double attenuationCount { get; set; }
        /// <summary>
        /// Declared float, while the corresponding move counts in the other classes here are
        /// double.
        /// </summary>
        public float moveCount { get; set; }
        public int varid { get; set; }
        public int reverse { get; set; }

        public int nightTime { get; set; }
        public int outdoor { get; set; }
    }

    public class AggregationDb
    {
        public DateTime check { get; set; }
        public int week { get; set; }
        public int hour { get; set; }
        public int half { get; set; }
        public int netId { get; set; }
        public double originalCount { get; set; }
        public double statisticalCount { get; set; }
        public double moveCount { get; set; }
        public bool valid { get; set; }
        public bool reverse { get; set; }
        public bool daytime { get; set; }
        public bool nighttime { get; set; }
        public bool outdoor { get; set; }

        /// <summary>
        /// Every assignment except netId repeats the C# default; netId = -1 marks an aggregation
        /// not yet tied to a network.
        /// </summary>
        public AggregationDb()
        {
            check = DateTime.MinValue;
            week = 0;
            hour = 0;
            half = 0;
            netId = -1;
            originalCount = 0;
            statisticalCount = 0;
            moveCount = 0;
            valid = false;
            reverse = false;
            daytime = false;
            nighttime = false;
            outdoor = false;
        }
    }

    public class EachNetIdResult
    {
        public int netId { get; set; }
        public double originalCountSum { get; set; }
        public double attenuationCountSum { get; set; }
        public double attenuationMeanTime { get; set; }
        public double originalCountMean { get; set; }
        public bool over_id_statistic_count { get; set; }
    }

    public class Result
    {
        public double allMeatnTime { get; set; }
        public double allMeatnTimeForOriginalCount { get; set; }
        public bool decisionDayTable { get; set; }
        public bool decisionNigthTable { get; set; }
    }


    public class DayData
    {
        public DateTime recordDate;
        /// <summary>
        /// The array is allocated per instance with simple_data_length slots, so each day owns its
        /// own buffer.
        /// </summary>
        public double[] times = new double[CalenderService.Constant.simple_data_length];
        public int duration = 0;
        public double attenutionCount = 0d;  //全天衰减          
        public double dayStaticCount = 0;     //全天统计 
        /// <summary>
        /// Both indexes stay -1 until a slot in times is set, meaning the day has no recorded slot.
        /// </summary>
        public int lastTimeIndex = -1;
        public int firstTimeIndex = -1;
        public bool isMove = false;
    }

    public class NetworkResult
    {
        public int netId { get; set; }
        public double staticCount { get; set; }
        public bool dayType { get; set; }
        public bool baseType { get; set; }
        /// <summary>
        /// Both arrays use the same simple_data_length as DayData.times, so indexes line up slot
        /// for slot.
        /// </summary>
        public double[] staticCountArray { get; set; } = new double[CalenderService.Constant.simple_data_length];
        public double meanTime { get; set; }

        public int recordCount { get; set; }

        public double[] moveCountArray = new double[CalenderService.Constant.simple_data_length];

        public int acCount { get; set; }

        public List<DayData> dayDatas { get; set; } = new List<DayData>();
    }

    public class ActiveTime
    {
        public string workTime;
        public string homeTime;
    }

    #region max
    /// <summary>
    /// Same layout as DayData but sized by max_data_length; it is used only with NetworkResultMax.
    /// </summary>
    public class DayDataMax
    {
        public DateTime recordDate;
        public double[] times = new double[CalenderService.Constant.max_data_length];
        public int duration = 0;

        public double attenutionCount = 0d;  //全天衰减          
        public double dayStaticCount = 0;     //全天统计 
        public int lastTimeIndex = -1;
        public int firstTimeIndex = -1;
        public bool isMove = false;
    }

    public class NetworkResultMax
    {
        public int netId { get; set; }
        public double staticCount { get; set; }
        public bool dayType { get; set; }
        public bool baseType { get; set; }

        /// <summary>
        /// A plain field that exists only on the Max result.
        /// </summary>
        public bool reverse = false;

        public double[] staticCountArray { get; set; } = new double[CalenderService.Constant.max_data_length];
        public double meanTime { get; set; }

        public int recordCount { get; set; }

        public double[] moveCountArray = new double[CalenderService.Constant.max_data_length];

        public int acCount { get; set; }
        public List<DayDataMax> dayDatas { get; set; } = new List<DayDataMax>();
    }
    #endregion
}
#endregion

#region WpfApp2.Helper
namespace WpfApp2.Helper
{
    public class AlsHelper
    {

        /// <summary>
        /// 读取亮度传感器状态
        /// </summary>
        public static int GetSysAlsState()
        {
            // Stays 0 when any interop step throws, so a failure reads the same as the off state.
            int alsState = 0;
            try
            {
                IntPtr pActiveSchemeGuid = IntPtr.Zero;
                // The active scheme GUID comes back in a native buffer; it is copied into a
                // managed Guid before LocalFree, because the pointer must not be read after it is
                // freed.
                uint rs = Constant.PowerGetActiveScheme(IntPtr.Zero, ref pActiveSchemeGuid);
                Guid activeSchemeGuid = (Guid)System.Runtime.InteropServices.Marshal.PtrToStructure(pActiveSchemeGuid, typeof(Guid));
                Constant.LocalFree(pActiveSchemeGuid);
                // Only the DC (battery) value index is read; the AC setting of the scheme is not
                // consulted.
                Constant.PowerReadDCValueIndex(IntPtr.Zero, activeSchemeGuid, Constant.GUID_VIDEO_SUBGROUP, Constant.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS, out alsState);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("AlsHelper.GetSysAlsState Has An Exception " + e.Message);
            }
            return alsState;
        }

        public static void SwitchSysAlsState(int val)
        {

            try
            {
                IntPtr pActiveSchemeGuid = IntPtr.Zero;
                Constant.PowerGetActiveScheme(IntPtr.Zero, ref pActiveSchemeGuid);
                Guid activeSchemeGuid = (Guid)System.Runtime.InteropServices.Marshal.PtrToStructure(pActiveSchemeGuid, typeof(Guid));
                Constant.LocalFree(pActiveSchemeGuid);
                // Writes only the DC value index of the active scheme.
                Constant.PowerWriteDCValueIndex(IntPtr.Zero, activeSchemeGuid, Constant.GUID_VIDEO_SUBGROUP, Constant.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS, val);
                // Reapplying the active scheme makes the newly written value take effect.
                Constant.PowerSetActiveScheme(IntPtr.Zero, activeSchemeGuid);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("AlsHelper.SwitchSysAlsState Has An Exception " + e.Message);
            }
        }

        /// <summary>
        /// 切换亮度开关前先记录首次记录时的状态，退出low power mode时把记录值还原回去
        /// </summary>
        /// <param name="payload"></param>
        public static void PreSwitchSysAlsState(string payload)
        {
            LogUtil.Logger.Info("PreSwitchSysAlsState Enter.");
            try
            {
                // The payload must be integer text; anything else throws, is caught below and
                // logged, and no registry or power setting is changed.
                int val = int.Parse(payload);
                int alsCheckVal = val;
                int sysAlsState = 0;
                int oriSysAlsState = 0;
                // Payload 0 means leaving low-power mode: the value saved under Ori_VAL_NAME is
                // read back and applied. Any other payload saves the current state first and then
                // forces brightness adaptation to 0. Example: with adaptation on (1), payload "1"
                // saves 1 and switches it off; a later "0" reads 1 and switches it back on. Either
                // branch finally stores the payload under CHECK_VAL_NAME.
                if (val == 0)
                {
                    //退出时读取之前的状态
                    sysAlsState = RegistryHelperEx.GetMachineRegItemVal<int>(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME);
                }
                else
                {
                    sysAlsState = 0;
                    // Captured before SwitchSysAlsState runs, so the saved value is the user's
                    // setting rather than the forced 0.
                    oriSysAlsState = GetSysAlsState();
                    RegistryHelperEx.SetAlsItemVal(Constant.Ori_VAL_NAME, oriSysAlsState, RegistryValueKind.DWord);
                }
                LogUtil.Logger.Info(string.Format("PreSwitchSysAlsState alsCheckVal:{0},sysAlsState:{1},oriSysAlsState:{2} .",
                    alsCheckVal, sysAlsState, oriSysAlsState));
                //强制回退状态
                SwitchSysAlsState(sysAlsState);
                //记录低功耗开关值
                RegistryHelperEx.SetAlsItemVal(Constant.CHECK_VAL_NAME, alsCheckVal, RegistryValueKind.DWord);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("AlsHelper.PreSwitchSysAlsState Has An Exception " + e.Message);
            }
            LogUtil.Logger.Info("PreSwitchSysAlsState Exit.");
        }
    }
}
#endregion
