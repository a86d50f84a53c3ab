using System.Net.NetworkInformation;
using System.Windows;

namespace WpfApp2.NetworkAnalyze
{
    public enum IdType
    {
        Unkown = 0,
        BaseId = 1,
        OutId = 2
    }
    public enum StepType
    {
        Unkown = 0,
        Day=1,
        Week=2
    }

    public enum DayType
    {
        Unkown = 0,
        dayId = 1,
        nightId = 2,
    }

    /// <summary>
    /// Zero is the unknown default; the named modes start at 1.
    /// </summary>
    public enum UserMode
    {
        Unkown = 0,
        AllFullCharge = 1,
        MoreFullCharge=2,
        LessFullCharge=3,
        AllClimping=4,
    }
}
