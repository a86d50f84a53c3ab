/*
 * Tests the network-analysis steps of NetworkHelper and the weekday handling of NetworkOfWeek on
 * hand-built inputs rather than recorded data, so each expected number can be traced by hand. Row
 * turns a fractional hour into one half-hour NetworkData record, and Net builds a classified
 * NetworkResultMax whose identical day records run back from yesterday. Some tests change the
 * config object from ObjectManager, which lives across tests. Dispose resets the week profile
 * minimum and the evening decision count before the base class clears the registry keys.
 */
using CalenderService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using WpfApp2.Helper;
using WpfApp2.NetworkAnalyze;
using Xunit;

namespace WpfApp2.Tests
{
    /// <summary>
    /// xUnit creates one instance per test and calls Dispose after it, so the temporary database
    /// and the registry clean-up come from SmartChargeTestBase around each test.
    /// </summary>
    public class NetworkAnalysisTests : SmartChargeTestBase
    {
        /// <summary>
        /// Computed once when the class is first used, so every test in a run shares the same day.
        /// </summary>
        private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);

        public override void Dispose()
        {
            // Reset because the config instance outlives the test; FindWorkAndMoveDataMax below
            // raises the evening count to 2.
            ObjectManager.GeSmartchargeConfigInstance().c_week_profile_minimum = 3;
            ObjectManager.GeSmartchargeConfigInstance().c_evening_activities_decision_count = 1;
            base.Dispose();
        }

        private static NetworkData Row(int netId, DateTime date, double time, int ac = 1, double weight = 1)
        {
            // A fractional hour becomes hour and half: 5.5 gives hour 5, half 1; 13 gives hour 13,
            // half 0; week comes from the date and the weight goes into attenuationCount.
            return new NetworkData { netId = netId, recordDate = date, hour = (int)time, half = time % 1 > 0 ? 1 : 0, ac = ac,
                week = (int)date.DayOfWeek, attenuationCount = weight };
        }

        /// <summary>
        /// A classified network seen on the given number of days up to yesterday, from slot first to slot last.
        /// </summary>
        private static NetworkResultMax Net(bool dayType, bool baseType, double weight, int first, int last, int days)
        {
            var result = new NetworkResultMax { dayType = dayType, baseType = baseType };
            // Day d is d days before today, so days = 2 gives yesterday and the day before.
            for (int d = 1; d <= days; d++)
            {
                var day = new DayDataMax { recordDate = DateTime.Today.AddDays(-d), attenutionCount = weight, firstTimeIndex = first, lastTimeIndex = last };
                for (int i = first; i <= last; i++)
                {
                    // Each day marks slots first to last with the weight and adds it to the
                    // per-slot totals, so two days at 0.6 leave 1.2 in each covered slot of
                    // staticCountArray.
                    day.times[i] = weight;
                    result.staticCountArray[i] += weight;
                }
                result.dayDatas.Add(day);
            }
            return result;
        }

        [Fact]
        public void FillingMaxFillsGapsOfUpToThreeHoursFromTheRowOfTheEarlierSlot()
        {
            var rows = new List<NetworkData>
            {
                Row(1, Yesterday, 5.5, ac: 0), Row(1, Yesterday, 8.5), // 5:30 to 8:30: five slots between
                Row(1, Yesterday, 13),                                  // 4.5 hours later: none
                Row(2, Yesterday, 0), Row(2, Yesterday, 2),             // after a slot in hour 0: none
                Row(3, Yesterday.AddHours(5.5), 5.5), Row(3, Yesterday.AddHours(8.5), 8.5), // times in recordDate, as Scan records: none
            };

            // The filled rows are appended after the given ones, which is why the check below
            // skips the seven input rows.
            NetworkHelper.FillingMax(rows);

            var added = rows.Skip(7).ToList();
            // hour + 0.5 * half turns each added row back into a fractional hour: the five half
            // hours strictly between 5.5 and 8.5.
            Assert.Equal(new[] { 6, 6.5, 7, 7.5, 8 }, added.Select(v => v.hour + 0.5 * v.half));
            // Added rows copy netId, ac and recordDate from the row before the gap (ac 0 at 5:30),
            // not from the row after it (ac 1).
            Assert.All(added, v => Assert.True(v.netId == 1 && v.ac == 0 && v.recordDate == Yesterday));
        }

        [Fact]
        public void TramsformMaxMovesSlotsBeforeNightEndPastMidnightAndWeighsADayByItsFirstRow()
        {
            var results = new List<NetworkResultMax>();

            NetworkHelper.TramsformMax(new List<NetworkData> { Row(1, Yesterday, 2.5, weight: 0.5), Row(1, Yesterday, 7),
                Row(1, Yesterday.AddDays(-1), 7, ac: 0, weight: 0.25) }, results);

            var result = results.Single();
            // The 2:30 row is slot 2 * 2 + 1 = 5 and lands at 53, moved 48 slots past midnight;
            // its value is 0.5, the weight of yesterday's first row.
            Assert.Equal(0.5, result.dayDatas[0].times[53]);
            // The 7:00 row carries weight 1 itself but counts as 0.5, the weight of its day's
            // first row.
            Assert.Equal(0.5, result.dayDatas[0].times[14]);
            // 0.5 from yesterday plus 0.25 from the day before, whose only row is at 7:00.
            Assert.Equal(0.75, result.staticCountArray[14]);
            // Sum of the slot totals: 0.5 at slot 53 plus 0.75 at slot 14.
            Assert.Equal(1.25, result.staticCount);
            // Slot 53 counts as hour 26.5 and slot 14 as hour 7: (13.25 + 5.25) / 1.25 = 14.8.
            Assert.Equal((0.5 * 26.5 + 0.75 * 7) / 1.25, result.meanTime, 9);
            // Counts rows on ac, not weights: the two rows of yesterday.
            Assert.Equal(2, result.acCount);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void DivideDayAndNightMaxReversesWhenTheWeightedMeanFallsInTheNight(bool canReverse, bool reversed)
        {
            // The weighted mean over both networks is (3 * 26 + 1 * 19) / 4 = 24.25, past
            // midnight.
            var results = new List<NetworkResultMax>
            {
                new NetworkResultMax { staticCount = 3, meanTime = 26 },
                new NetworkResultMax { staticCount = 1, meanTime = 19 },
            };

            NetworkHelper.DivideDayAndNightMax(results, canReverse);

            Assert.All(results, v => Assert.Equal(reversed, v.reverse));
            // The network at 26 stays a night network either way; the one at 19 becomes a day
            // network only when reversing is allowed.
            Assert.False(results[0].dayType);
            Assert.Equal(reversed, results[1].dayType);
        }

        [Fact]
        public void DivideBaseAndOutdoorMaxNeedsEnoughDaysAndMoreThanHalfOnAc()
        {
            Func<int, int, int, NetworkResultMax> net = (days, ac, records) => new NetworkResultMax { acCount = ac, recordCount = records,
                dayDatas = Enumerable.Range(0, days).Select(_ => new DayDataMax()).ToList() };
            // Only the first qualifies: 6 of 10 records on ac; 5 of 10 is just half; 2 days fall
            // short even with every record on ac; 0 of 0 is not more than half.
            var results = new List<NetworkResultMax> { net(3, 6, 10), net(3, 5, 10), net(2, 10, 10), net(3, 0, 0) };

            NetworkHelper.DivideBaseAndOutdoorMax(results);

            Assert.Equal(new[] { true, false, false, false }, results.Select(v => v.baseType));
        }

        [Fact]
        public void FindWorkAndMoveDataMaxTakesTheWorkStartAndTheSlotLeftBeforeAnOutdoorEvening()
        {
            var office = Net(true, true, 0.6, 18, 35, 2);

            // Office slots 18 to 35 run from 9:00 to 17:30, and the outdoor evening network covers
            // slots 38 to 40. The result is the work start 18 / 2 = 9.0 and slot 35 = 17.5. Each
            // slot totals 2 * 0.6 = 1.2, above the evening count of 1 that Dispose restores.
            Assert.Equal((9.0, 17.5, true), NetworkHelper.FindWorkAndMoveDataMax(new List<NetworkResultMax> { office, Net(false, false, 0.6, 38, 40, 2) }));
            // With the evening network a base, the user is not moving and every value comes back
            // as not found.
            Assert.Equal((-1.0, -1.0, false), NetworkHelper.FindWorkAndMoveDataMax(new List<NetworkResultMax> { office, Net(false, true, 0.6, 38, 40, 2) }));
            // A work start at slot 48 is midnight.
            Assert.Equal((0.0, 3.5, true), NetworkHelper.FindWorkAndMoveDataMax(new List<NetworkResultMax> { Net(true, true, 0.6, 48, 55, 2), Net(false, false, 0.6, 57, 59, 2) }));
            // Moving, but no slot reaches the evening count: no home time, the work time still comes.
            ObjectManager.GeSmartchargeConfigInstance().c_evening_activities_decision_count = 2;
            // Each slot totals 1.2, below the count of 2, so the home time is -1 while the work
            // start 9.0 and the moving flag stay.
            Assert.Equal((9.0, -1.0, true), NetworkHelper.FindWorkAndMoveDataMax(new List<NetworkResultMax> { office, Net(false, false, 0.6, 38, 40, 2) }));
        }

        [Theory]
        [InlineData(false, true, 4, UserMode.AllFullCharge)]
        [InlineData(true, true, 4, UserMode.MoreFullCharge)]
        [InlineData(true, false, 4, UserMode.LessFullCharge)]
        [InlineData(true, false, 3, UserMode.AllClimping)]
        public void InferTemporaryModeMaxChecksTheOutdoorShareThenMovingThenTheNightWeight(bool dayBase, bool isMove, int nights, UserMode expected)
        {
            // One day of office slots 18 to 35 and a home network at slots 44 to 47 (22:00 to
            // 23:30) seen on the last nights days. The cases show the order of checks: an outdoor
            // daytime network gives AllFullCharge, moving then gives MoreFullCharge, and otherwise
            // four nights give LessFullCharge where three give AllClimping.
            var results = new List<NetworkResultMax> { Net(true, dayBase, 1, 18, 35, 1), Net(false, true, 1, 44, 47, nights) };

            Assert.Equal(expected, NetworkHelper.InferTemporaryModeMax(results, isMove));
        }

        [Fact]
        public void EnoughWeeksCountsTheWeeksWithModesUpToTheFirstWithoutAndEnoughDaysCountsDates()
        {
            Func<int[], List<TemporaryUserMode>> modes = daysAgo => daysAgo.Select(d => new TemporaryUserMode
                { inferDate = DateTime.Today.AddDays(-d), recodeDate = DateTime.Today.AddDays(-d) }).ToList();

            Assert.False(NetworkHelper.IsTemporaryModeEnoughWeeks(modes(new int[0])));
            Assert.False(NetworkHelper.IsTemporaryModeEnoughWeeks(modes(new[] { 1 })));
            Assert.False(NetworkHelper.IsTemporaryModeEnoughWeeks(modes(new[] { 15, 1 })));
            // Days 15, 8 and 1 ago are seven days apart, one in each of three successive weeks;
            // without 8, counting stops at the empty week and 15 is not reached.
            Assert.True(NetworkHelper.IsTemporaryModeEnoughWeeks(modes(new[] { 15, 8, 1 })));

            Assert.True(NetworkHelper.IsTemporaryModeEnoughDays(modes(new[] { 7, 6, 5, 4, 3, 2, 1 })));
            // Seven rows but only six distinct dates, because day 1 repeats.
            Assert.False(NetworkHelper.IsTemporaryModeEnoughDays(modes(new[] { 6, 5, 4, 3, 2, 1, 1 })));
        }

        [Fact]
        public void HandleUserModeWeekMaxClimpsLightDaysAndRaisesTheOthersToTheFullestMode()
        {
            // The Sunday of last week: on a Wednesday (3) this is today minus 10, so the seven
            // days handled are all in the past.
            var sunday = DateTime.Today.AddDays(-7 - (int)DateTime.Today.DayOfWeek);
            var weights = new List<double> { 1, 1, 0.5, 1, 1, 1, 1 };
            // Entry i is the i-th day from that Sunday; Unkown entries are dropped before the
            // call, so they stand for days without an inferred mode.
            Func<UserMode[], List<UserMode>> handle = modes => NetworkHelper.HandleUserModeWeekMax(modes
                .Select((m, i) => new TemporaryUserModeOfWeek { inferDate = sunday.AddDays(i), userMode = m })
                .Where(v => v.userMode != UserMode.Unkown).ToList(), weights);

            // Tuesday, the 0.5-weight day, comes out as 4 though its mode was LessFullCharge;
            // Monday and Wednesday are raised to the AllFullCharge seen on Wednesday; days without
            // a mode stay 0.
            Assert.Equal(new[] { 0, 1, 4, 1, 0, 0, 0 }, handle(new[] { UserMode.Unkown, UserMode.LessFullCharge, UserMode.LessFullCharge,
                UserMode.AllFullCharge }).Select(m => (int)m));
            // Here Tuesday has no mode, so it stays 0 despite its light weight, and Monday is
            // raised to MoreFullCharge.
            Assert.Equal(new[] { 0, 2, 0, 2, 0, 0, 0 }, handle(new[] { UserMode.Unkown, UserMode.LessFullCharge, UserMode.Unkown,
                UserMode.MoreFullCharge }).Select(m => (int)m));
            // With no modes at all, every day becomes AllFullCharge, and the same mode is found in
            // the registry userMode afterwards.
            Assert.Equal(Enumerable.Repeat(UserMode.AllFullCharge, 7), handle(new UserMode[0]));
            Assert.Equal((int)UserMode.AllFullCharge, Value(UserModeKey, "userMode"));
        }

        [Fact]
        public void WeekTypesAreWrittenForCurrentWeekAndReadForYesterday()
        {
            var row = new NetworkOfWeek();
            var type = new WeekType { idType = IdType.BaseId, dayType = DayType.nightId };

            // Writing with currentWeek set to today puts the type under today's lower-case weekday
            // name, while the getter reads yesterday's entry and still finds Unkown.
            NetWorkSqlLite.currentWeek = (int)DateTime.Today.DayOfWeek;
            row._weekTypes = type;
            Assert.Contains("\"idType\":1", (string)JObject.FromObject(row)[DateTime.Today.DayOfWeek.ToString().ToLower()]);
            Assert.Equal(IdType.Unkown, row._weekTypes.idType);

            // With currentWeek set to yesterday's weekday, the write and the read hit the same
            // entry, so both values come back.
            NetWorkSqlLite.currentWeek = (int)Yesterday.DayOfWeek;
            row._weekTypes = type;
            Assert.Equal((IdType.BaseId, DayType.nightId), (row._weekTypes.idType, row._weekTypes.dayType));
        }
    }
}
