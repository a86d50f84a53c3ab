namespace WpfApp2.NetworkConfig
{
    /// <summary>
    /// Settings of the network recording and of the analysis that infers the charging mode. Intervals are in
    /// seconds, hours are hours of the day.
    /// </summary>
    public class SmartchargeConfig
    {
        public int network_scan_intevel = 600;
        public int wifi_scan_intevel = 60;
        public int data_analyze_intevel = 3600;

        /// <summary>
        /// Days of records the analyses read; rows older than 10 days beyond are deleted.
        /// </summary>
        public int c_expired_db_delete = 90;

        /// <summary>
        /// The weight of a day is 1/(1+e^(a·(age−d))), with d moved earlier as the active rate rises.
        /// </summary>
        public double c_attenuation_d = 60;
        public double c_attenuation_a = 0.1;

        public int c_nighttable_start = 20;
        public int c_nighttable_end = 6;
        public int c_daytable_start = 8;
        public int c_daytable_end = 18;

        /// <summary>
        /// The longest gap inside one network's day that is filled, 3 hours.
        /// </summary>
        public int c_fill_free_space = 10800;

        /// <summary>
        /// Days a network must be seen on to be used, and days all used networks must cover before the day and
        /// night split may be reversed.
        /// </summary>
        public int c_id_statistic_count = 3;
        public int c_all_id_statistic_count = 60;

        /// <summary>
        /// A network seen on this many days, and on AC power in more than this share of its records, is a base.
        /// </summary>
        public int c_id_recgnition_count = 3;
        public double c_id_ac_threshold_rate = 0.5;

        public double c_night_statistic_count_threshold = 3;
        public double c_profile_outing_rate = 0.5;

        public int c_week_profile_minimum = 3;
        public int c_days_profile_minimum = 7;
        public double mode_threshold = 1;

        public double c_active_rate_factor = 1;
        public double c_morining_profile_active_rate_min = 0.5;
        public double c_morining_profile_modern_rate_min = 0.5;

        public double c_move_threshold = 1;
        public double c_morning_activities_decision_count = 1;
        public double c_evening_activities_decision_count = 1;

        /// <summary>
        /// Meeting slots needed before the share of them on battery is used as "dcRate".
        /// </summary>
        public int meeting_limit = 10;
    }
}
