/*
 * Holds one meeting's start and end, and only those two are serialized. The derived second counts
 * are recomputed against DateTime.Now on every read, so they change over time.
 */
using Newtonsoft.Json;
using System;

namespace Canlender
{
    public class MeetingData
    {

        public DateTime meetingStart;
        public DateTime meetingEnd;
        [JsonIgnore]
        public string iCalUID;

        [JsonIgnore]
        public int total_time { get => (int)(meetingEnd - meetingStart).TotalSeconds; set { } }
        [JsonIgnore]
        public int distance_start { get => (int)(meetingStart - DateTime.Now).TotalSeconds; set { } }
        [JsonIgnore]
        public int distance_end { get => (int)(meetingEnd - DateTime.Now).TotalSeconds; set { } }

        [JsonIgnore]
        public bool isInMeeting
        {
            get
            {
                // In progress means started strictly before now and not yet ended, so a meeting
                // that ends exactly now still counts.
                if (distance_start < 0 && distance_end >= 0)
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool isOverMinutes
        {
            get
            {
                return Math.Abs(distance_start) >= Constant.CHECK_INTERVAL;
            }
        }

    }
}
