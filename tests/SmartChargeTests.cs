using WpfApp2.Helper;
using Xunit;

namespace WpfApp2.Tests
{
    public class SmartChargeTests : SmartChargeTestBase
    {
        [Theory]
        [InlineData(1, "day")]
        [InlineData(2, "week")]
        [InlineData(0, "")]
        public void SetActiveTimeStoresTheScheduleOfTheStepTypeWhereGetActiveTimeReadsIt(int stepType, string expected)
        {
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
            Assert.True(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2,\"manual\":false}");
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2}");
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());

            Set(SettingKey, "setting", "{\"type\":2,\"manual\":true}");
            SetCapable(auto: 0);
            Assert.False(SmartChargeHelper.IsSmartChargeManualSelect());
        }
    }
}
