/*
 * Runs the smart-charge helpers against the temporary database, registry keys and
 * accesspoints.json that SmartChargeTestBase sets up, while network detection ticks in the
 * background. A test seeds data through the NetWorkSqlLite instance from ObjectManager or through
 * the registry, calls a helper or re-runs Store.Init, then reads the results back from the
 * registry or the SQLite file. Detection publishes on its own timer, so its output is polled with
 * WaitForPublished rather than read once. Dispose deletes the access-point file and waits before
 * the base class removes the keys, and it restores meeting_limit, which one test changes.
 */
using CalenderService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using WpfApp2.Helper;
using WpfApp2.NetworkAnalyze;
using Xunit;

namespace WpfApp2.Tests
{
    public class SmartChargeTests : SmartChargeTestBase
    {
        public override void Dispose()
        {
            // Only tests that wrote the access-point file pay the one-second wait.
            if (File.Exists(AccessPoints))
            {
                // Lets a detection that read the file end before the keys are removed.
                File.Delete(AccessPoints);
                Thread.Sleep(1000);
            }
            // Restored because the meeting-rate test sets it to 3 and then 4 on a config object
            // that outlives the test.
            ObjectManager.GeSmartchargeConfigInstance().meeting_limit = 10;
            base.Dispose();
        }

        /// <summary>
        /// Fetched from ObjectManager on each use, the same way the base class reached it to call
        /// Init.
        /// </summary>
        private static NetWorkSqlLite Store => ObjectManager.GetNetWorkSqlLiteInstance();

        private static string Published()
        {
            // Null when either the network subkey or its value is missing, as Value uses
            // OpenSubKey with a null check.
            return (string)Value(Constant.SMARTCHARGE_PATH + @"\network", "network");
        }

        private static void WaitForPublished(string expected)
        {
            // Polls every 100 ms for up to 100 tries, about ten seconds, because detection writes
            // on its own schedule; the final assert shows the last value seen if none matched.
            for (int i = 0; i < 100 && Published() != expected; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(expected, Published());
        }

        private static JObject Setting()
        {
            // The whole setting is one JSON string in the setting value under SettingKey.
            return JObject.Parse((string)Value(SettingKey, "setting"));
        }

        private static bool[] CheckedDays(JObject setting)
        {
            // One flag per entry of the stored days array, in stored order.
            return setting["days"].Select(d => (bool)d["checked"]).ToArray();
        }

        [Fact]
        public void LanDetectPublishesTheConnectedNetworkAsStepTypeSays()
        {
            // Only lan-home is connected, so it is the network published, even though cafe has the
            // stronger signal.
            File.WriteAllText(AccessPoints, "[{\"Name\":\"cafe\",\"SignalStrength\":90,\"IsConnected\":false},"
                + "{\"Name\":\"lan-home\",\"SignalStrength\":60,\"IsConnected\":true}]");

            Set(UserModeKey, "stepType", 1);
            WaitForPublished("{\"ssid\":\"lan-home\",\"idType\":0,\"dayType\":0}");

            // Yesterday's weekly classification, as the weekly analysis saves it.
            NetWorkSqlLite.currentWeek = (int)DateTime.Now.AddDays(-1).DayOfWeek;
            // Saves lan-home as a base in yesterday's weekly entry; setting currentWeek first is
            // what makes the save land where the stepType 2 read looks, as the weekday test in
            // NetworkAnalysisTests shows.
            Store.SaveNetworkWeekMax(new List<NetworkResultMax> { new NetworkResultMax { netId = Store.RetriveFromNetWork("lan-home").id, baseType = true } });
            // stepType 2 publishes the types from that weekly entry, while stepType 1 above
            // published lan-home with both types 0.
            Set(UserModeKey, "stepType", 2);
            WaitForPublished("{\"ssid\":\"lan-home\",\"idType\":1,\"dayType\":2}");

            Set(UserModeKey, "stepType", 0);
            // stepType 0 clears the published value to an empty JSON object.
            WaitForPublished("{}");
        }

        [Fact]
        public void DailyAnalysisOfHomeNightsAndOfficeDaysOnAcInfersLessFullChargeByWeek()
        {
            SetCapable();
            int home = Store.RetriveFromNetWork("home").id;
            int office = Store.RetriveFromNetWork("office").id;
            // Three weeks of rows ending yesterday: slot 13 (hour 6) gets none, slot 18 (hour 9)
            // goes to office, slot 44 (hour 22) goes to home, each on ac.
            for (var day = DateTime.Today.AddDays(-21); day < DateTime.Today; day = day.AddDays(1))
            {
                for (int slot = 0; slot < 48; slot++)
                {
                    int hour = slot / 2;
                    int netId = hour < 6 || hour >= 22 ? home : hour >= 9 && hour < 17 ? office : 0;
                    if (netId != 0)
                    {
                        // recordDate carries the time of day, 30 minutes per slot, as recorded
                        // data does, unlike the rows built in NetworkAnalysisTests.
                        Store.InsertNetworkData(new NetworkData { netId = netId, recordDate = day.AddMinutes(30 * slot), ac = 1,
                            week = (int)day.DayOfWeek, hour = hour, half = slot % 2, originalCount = 1 });
                    }
                }
            }

            // Re-running Init is what produces the classifications and inferred modes checked
            // below.
            Store.Init();

            // One day of inferred modes is too little history for the week or the day pass. The inference
            // (userMode, weeks, then the setting) is not reached under Mono either: GetSmartStandbyModsRate
            // names EventLogQuery, which Mono's System.Core lacks.
            Assert.Equal((int)StepType.Unkown, Value(UserModeKey, "stepType"));
            var homeNet = Store.RetriveFromNetWork("home");
            var officeNet = Store.RetriveFromNetWork("office");
            var homeWeek = Store.RetriveFromNetWorkOfWeekByNetid(home)._weekTypes;
            // home is a base at night, office a base by day; the weekly entry read for yesterday
            // agrees with home's row.
            Assert.Equal((IdType.BaseId, DayType.nightId), (homeNet.idType, homeNet.dayType));
            Assert.Equal((IdType.BaseId, DayType.dayId), (officeNet.idType, officeNet.dayType));
            Assert.Equal((IdType.BaseId, DayType.nightId), (homeWeek.idType, homeWeek.dayType));
            var yesterday = (DateTime.Today.AddDays(-1), UserMode.LessFullCharge);
            // Exactly one inferred day, dated yesterday, is stored in each of the two tables.
            Assert.Equal(yesterday, Store.RetriveTemporaryMode().Select(m => (m.inferDate, m.userMode)).Single());
            Assert.Equal(yesterday, Store.RetriveTemporaryModeWeek().Select(m => (m.inferDate, m.userMode)).Single());
        }

        [Fact]
        public void AlsSwitchSavesTheSensorStateOnEntryAndRecordsTheCheckValue()
        {
            Set(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME, 7);

            // "on" leaves the saved 7 alone and writes no check value.
            AlsHelper.PreSwitchSysAlsState("on");
            Assert.Equal(7, Value(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME));
            Assert.Null(Value(Constant.ALS_REG_PATH, Constant.CHECK_VAL_NAME));

            // The sensor state read here is 0: powrprof.dll is not there.
            AlsHelper.PreSwitchSysAlsState("1");
            // "1" overwrites the saved state with the sensor's current 0 and records 1 as the
            // check value.
            Assert.Equal(0, Value(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME));
            Assert.Equal(1, Value(Constant.ALS_REG_PATH, Constant.CHECK_VAL_NAME));

            Set(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME, 5);
            AlsHelper.PreSwitchSysAlsState("0");
            // "0" leaves the saved 5 untouched and records 0 as the check value.
            Assert.Equal(5, Value(Constant.ALS_REG_PATH, Constant.Ori_VAL_NAME));
            Assert.Equal(0, Value(Constant.ALS_REG_PATH, Constant.CHECK_VAL_NAME));
        }

        [Fact]
        public void ScanRewritesAFirstLaunchWrittenInAnotherCulture()
        {
            // The German full date and time pattern uses German day and month names, which en-US
            // parsing cannot read as written.
            Set(Constant.SMARTCHARGE_PATH, Constant.FIRST_LAUNCH_NAME, DateTime.Now.AddDays(-30).ToString("F", new CultureInfo("de-DE")));
            var culture = CultureInfo.CurrentCulture;
            // The finally block restores the thread's culture even if Init throws, so later tests
            // keep their culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Store.Init();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // Parse throws, failing the test, unless the stored value was rewritten in a form the
            // invariant culture reads.
            DateTime.Parse((string)Value(Constant.SMARTCHARGE_PATH, Constant.FIRST_LAUNCH_NAME), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void InsertNetworkDataSkipsOnlyARepeatOfTheLastRowsSlot()
        {
            // Beyond the 90 days the analyses read, within the 100 days that are kept.
            var day = DateTime.Today.AddDays(-95);
            // Four rows at 8:00: the second half 0 repeats the last row's slot and is skipped,
            // half 1 is new, and the final half 0 differs from the row just before it, so it is
            // kept though 8:00 already exists.
            foreach (var half in new[] { 0, 0, 1, 0 })
            {
                Store.InsertNetworkData(new NetworkData { recordDate = day.AddHours(8), hour = 8, half = half });
            }

            using (var conn = new SQLiteConnection(Path.Combine(Constant.DATABASE_PATH, Constant.DATABASE_NAME), false))
            {
                Assert.Equal(3, conn.Table<NetworkData>().ToList().Count(v => v.recordDate.Date == day));
            }
        }

        [Fact]
        public void MeetingRateIsTheShareOfMeetingSlotsOnBatteryOnceAboveTheLimit()
        {
            for (int hour = 0; hour < 4; hour++)
            {
                // Four meeting rows today, one per hour, with only hour 0 on battery.
                Store.InsertNetworkData(new NetworkData { recordDate = DateTime.Today.AddHours(hour), hour = hour, meeting = 1, ac = hour == 0 ? 0 : 1 });
            }

            ObjectManager.GeSmartchargeConfigInstance().meeting_limit = 3;
            Store.UpdateMeetingRate();
            // Four rows exceed the limit of 3, so the rate is 1 of 4 = 0.25, compared as the
            // current culture formats it.
            Assert.Equal(0.25.ToString(), Value(Constant.CALENDER_REG_PATH, "dcRate"));

            ObjectManager.GeSmartchargeConfigInstance().meeting_limit = 4;
            Store.UpdateMeetingRate();
            // Four rows do not exceed a limit of 4, and the rate is stored as "1".
            Assert.Equal("1", Value(Constant.CALENDER_REG_PATH, "dcRate"));
        }

        [Theory]
        [InlineData(1, "day")]
        [InlineData(2, "week")]
        [InlineData(0, "")]
        public void SetActiveTimeStoresTheScheduleOfTheStepTypeWhereGetActiveTimeReadsIt(int stepType, string expected)
        {
            // Both schedules are stored first; the stepType then picks which one SetActiveTime
            // moves to where GetActiveTime reads, and stepType 0 leaves an empty string.
            SmartChargeHelper.SetActiveTimeOfDay("day");
            SmartChargeHelper.SetActiveTimeOfWeek("week");
            Set(UserModeKey, "stepType", stepType);

            SmartChargeHelper.SetActiveTime();

            Assert.Equal(expected, SmartChargeHelper.GetActiveTime());
        }

        [Fact]
        public void ManualSelectNeedsSmartChargeOnInAutoModeAndAManualSetting()
        {
            SetCapable();
            Set(SettingKey, "setting", "{\"type\":2,\"manual\":true}");
            // Requires manual true in the setting and AutoModeSmartCharge 1: a missing manual
            // counts as false, and auto 0 turns down the same manual setting.
            Assert.True(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2,\"manual\":false}");
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2}");
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2,\"manual\":true}");
            SetCapable(auto: 0);
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());
        }

        [Theory]
        [InlineData(UserMode.AllFullCharge, 1, false)]
        [InlineData(UserMode.MoreFullCharge, 2, true)]
        [InlineData(UserMode.LessFullCharge, 2, false)]
        [InlineData(UserMode.AllClimping, 0, false)]
        public void NewSettingTakesItsTypeFromTheModeAndChecksDaysNotClimping(UserMode mode, int type, bool fullChargeBeforeHome)
        {
            SetCapable();
            Set(UserModeKey, "userMode", (int)mode);
            // The first entry (4) and the last (0) come out unchecked, while the five entries of 1
            // are checked.
            Set(UserModeKey, "weeks", "[4,1,1,1,1,1,0]");

            SmartChargeHelper.TramsformUserModeToSetting();

            var setting = Setting();
            Assert.Equal(type, (int)setting["type"]);
            // Only MoreFullCharge sets fullChargeBeforeHome; LessFullCharge shares its type 2
            // without it.
            Assert.Equal(fullChargeBeforeHome, (bool)setting["fullChargeBeforeHome"]);
            Assert.Equal(new[] { false, true, true, true, true, true, false }, CheckedDays(setting));
        }

        [Fact]
        public void StoredSettingIsRewrittenOnlyWhenInferredAndInAutoMode()
        {
            const string manual = "{\"type\":1,\"fullChargeBeforeHome\":false,\"manual\":true,\"days\":[{\"id\":0,\"name\":\"sun\",\"checked\":false}]}";
            SetCapable();
            Set(UserModeKey, "userMode", (int)UserMode.MoreFullCharge);
            Set(UserModeKey, "weeks", "[2,2,2,2,2,2,4]");
            Set(SettingKey, "setting", manual);

            SmartChargeHelper.TramsformUserModeToSetting();
            // A manual setting is kept exactly as stored, even with a new mode and weeks.
            Assert.True(JToken.DeepEquals(JObject.Parse(manual), Setting()));

            Set(SettingKey, "setting", manual.Replace("\"manual\":true", "\"manual\":false"));
            SetCapable(auto: 2);
            SmartChargeHelper.TramsformUserModeToSetting();
            // With AutoModeSmartCharge 2 the non-manual setting is still not rewritten.
            Assert.Equal(1, (int)Setting()["type"]);

            SetCapable();
            SmartChargeHelper.TramsformUserModeToSetting();
            var setting = Setting();
            Assert.Equal(2, (int)setting["type"]);
            Assert.True((bool)setting["fullChargeBeforeHome"]);
            // In auto mode 1 the setting is rewritten from MoreFullCharge, but the single stored
            // day stays one entry, checked because weeks[0] is 2.
            Assert.Equal(new[] { true }, CheckedDays(setting));
        }

        [Fact]
        public void UserModeDataAnalyzeSpreadsAllFullThenMoreFullOverTheDaysNotClimping()
        {
            // The Sunday of the current week, so entries 0 to 2 are Sunday to Tuesday.
            var sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            Func<UserMode[], int[]> analyze = modes => UserModeHelper.UserModeDataAnalyze(
                modes.Select((m, i) => new TemporaryUserMode { inferDate = sunday.AddDays(i), userMode = m }).ToList());

            // The AllClimping day keeps 4 and every other day, with or without a mode, takes
            // AllFullCharge's value 1.
            Assert.Equal(new[] { 1, 1, 4, 1, 1, 1, 1 }, analyze(new[] { UserMode.LessFullCharge, UserMode.AllFullCharge, UserMode.AllClimping }));
            Assert.Equal(new[] { 2, 2, 4, 2, 2, 2, 2 }, analyze(new[] { UserMode.LessFullCharge, UserMode.MoreFullCharge, UserMode.AllClimping }));
            // With neither AllFullCharge nor MoreFullCharge present, the LessFullCharge day keeps
            // its own value 3 and days without a mode get 0.
            Assert.Equal(new[] { 3, 0, 4, 0, 0, 0, 0 }, analyze(new[] { UserMode.LessFullCharge, UserMode.Unkown, UserMode.AllClimping }));
        }

        [Fact]
        public void UserModeTimerIsNotRestartedForTheModeAlreadyRecommended()
        {
            UserModeHelper.SetUserModeTimer(UserMode.LessFullCharge, 2);
            // The timer JSON holds the dialog type passed in, and the mode goes to recommend
            // rather than userMode.
            Assert.Equal(2, (int)JObject.Parse((string)Value(UserModeKey, Constant.USER_MODE_TIMER))["dialogType"]);
            Assert.Equal((int)UserMode.LessFullCharge, Value(UserModeKey, "recommend"));

            Set(UserModeKey, Constant.USER_MODE_TIMER, string.Empty);
            UserModeHelper.SetUserModeTimer(UserMode.LessFullCharge, 1);
            // The timer was cleared by hand; a second call for the mode already recommended leaves
            // it empty instead of starting it again.
            Assert.Equal(string.Empty, Value(UserModeKey, Constant.USER_MODE_TIMER));

            UserModeHelper.SetUserModeTimer(UserMode.AllClimping, 3);
            Assert.Equal((int)UserMode.AllClimping, Value(UserModeKey, "userMode"));

            UserModeHelper.SetUserModeTimer(UserMode.AllFullCharge, 1);
            // A later call with AllFullCharge and dialog 1 leaves userMode at AllClimping.
            Assert.Equal((int)UserMode.AllClimping, Value(UserModeKey, "userMode"));
        }

        [Fact]
        public void ChoiceUserModeSetsTheDaysNotClimpingClearsTheTimerAndRewritesTheSetting()
        {
            SetCapable();
            Set(UserModeKey, "weeks", "[4,3,3,3,3,3,0]");
            Set(UserModeKey, Constant.USER_MODE_TIMER, "{\"timer\":\"2024-01-01T00:00:00\",\"dialogType\":2}");

            UserModeHelper.ChoiceUserMode(UserMode.MoreFullCharge);

            Assert.Equal((int)UserMode.MoreFullCharge, Value(UserModeKey, "userMode"));
            Assert.Equal((int)UserMode.MoreFullCharge, Value(UserModeKey, "choice"));
            Assert.Equal(string.Empty, Value(UserModeKey, Constant.USER_MODE_TIMER));
            // Every entry but the 4 becomes 2, the value for MoreFullCharge, including the last
            // one that was 0.
            Assert.Equal(new[] { 4, 2, 2, 2, 2, 2, 2 }, JsonConvert.DeserializeObject<int[]>((string)Value(UserModeKey, "weeks")));
            var setting = Setting();
            Assert.True((bool)setting["fullChargeBeforeHome"]);
            // The rewritten setting checks each day except the first, whose weeks entry is 4.
            Assert.Equal(new[] { false, true, true, true, true, true, true }, CheckedDays(setting));
        }

        [Fact]
        public void EcoWorkTypeIsMinusOneWhenAbsentAndZeroWhenNotADword()
        {
            Assert.Equal(-1, RegistryHelperEx.GetEcoWorkType());

            Set(Constant.WORKTYPE_REG_PATH, Constant.WORKTYPE_VAL_NAME, "2");
            // A string value "2" is not a DWORD and yields 0, not 2.
            Assert.Equal(0, RegistryHelperEx.GetEcoWorkType());
        }
    }
}
