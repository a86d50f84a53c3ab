// Stands in for the Google Calendar and Microsoft Graph calendar services: the events file and the two answers
// (Google events list, Graph calendar view) built from it.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalendarServer
{
    public class CalendarEvent
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("subject")] public string Subject { get; set; }
        [JsonProperty("start")] public string Start { get; set; }
        [JsonProperty("end")] public string End { get; set; }
        [JsonProperty("cancelled")] public bool Cancelled { get; set; }

        [JsonIgnore] public DateTimeOffset StartTime => DateTimeOffset.Parse(Start, CultureInfo.InvariantCulture);
        [JsonIgnore] public DateTimeOffset EndTime => DateTimeOffset.Parse(End, CultureInfo.InvariantCulture);

        // Read again on every request so the file can change while the server runs.
        public static List<CalendarEvent> Load(string path)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            return JsonConvert.DeserializeObject<List<CalendarEvent>>(File.ReadAllText(path), settings) ?? new List<CalendarEvent>();
        }
    }

    public static class Calendars
    {
        private const string GraphDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

        // GET /calendar/v3/calendars/primary/events: cancelled events only when showDeleted is true.
        public static (int, object) GoogleEvents(List<CalendarEvent> events, Dictionary<string, string> query)
        {
            if (!TryWindow(query, "timeMin", "timeMax", false, out DateTimeOffset? min, out DateTimeOffset? max))
            {
                return (400, Program.Error(400, "Bad timeMin or timeMax."));
            }
            bool showDeleted = query.TryGetValue("showDeleted", out string text) && bool.TryParse(text, out bool flag) && flag;
            var items = InWindow(events, min, max)
                .Where(e => showDeleted || !e.Cancelled)
                .Select(e => new
                {
                    kind = "calendar#event",
                    id = e.Id,
                    status = e.Cancelled ? "cancelled" : "confirmed",
                    summary = e.Subject,
                    iCalUID = e.Id,
                    start = new { dateTime = e.StartTime.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture) },
                    end = new { dateTime = e.EndTime.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture) },
                });
            return (200, new { kind = "calendar#events", items });
        }

        // GET /v1.0/me/calendarView: cancelled events included and marked; times are wall-clock in the Prefer zone.
        public static (int, object) GraphCalendarView(List<CalendarEvent> events, Dictionary<string, string> query, string prefer)
        {
            if (!TryWindow(query, "startDateTime", "endDateTime", true, out DateTimeOffset? min, out DateTimeOffset? max))
            {
                return (400, Program.Error(400, "startDateTime and endDateTime are required date and time values."));
            }
            string zoneName = "UTC";
            TimeZoneInfo zone = TimeZoneInfo.Utc;
            Match match = Regex.Match(prefer ?? "", "outlook\\.timezone\\s*=\\s*\"?([^\",;]+)\"?", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                try
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById(match.Groups[1].Value.Trim());
                    zoneName = match.Groups[1].Value.Trim();
                }
                catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
                {
                }
            }
            var value = InWindow(events, min, max).Select(e => new
            {
                id = e.Id,
                iCalUId = e.Id,
                subject = e.Subject,
                isCancelled = e.Cancelled,
                start = new { dateTime = TimeZoneInfo.ConvertTime(e.StartTime, zone).ToString(GraphDateTimeFormat, CultureInfo.InvariantCulture), timeZone = zoneName },
                end = new { dateTime = TimeZoneInfo.ConvertTime(e.EndTime, zone).ToString(GraphDateTimeFormat, CultureInfo.InvariantCulture), timeZone = zoneName },
            });
            return (200, new { value });
        }

        // An event is inside when it ends after the start of the window and starts before its end; a missing bound is open.
        private static IEnumerable<CalendarEvent> InWindow(List<CalendarEvent> events, DateTimeOffset? min, DateTimeOffset? max)
        {
            return events
                .Where(e => (min == null || e.EndTime > min.Value) && (max == null || e.StartTime < max.Value))
                .OrderBy(e => e.StartTime.UtcDateTime);
        }

        private static bool TryWindow(Dictionary<string, string> query, string minName, string maxName, bool required,
            out DateTimeOffset? min, out DateTimeOffset? max)
        {
            min = max = null;
            return TryTime(query, minName, required, ref min) && TryTime(query, maxName, required, ref max);
        }

        // Takes RFC 3339 / ISO 8601 and RFC 1123 values; a '+' that stood for a space in a form-encoded value is tried too.
        private static bool TryTime(Dictionary<string, string> query, string name, bool required, ref DateTimeOffset? time)
        {
            if (!query.TryGetValue(name, out string text) || text.Trim().Length == 0)
            {
                return !required;
            }
            foreach (string candidate in new[] { text, text.Replace('+', ' ') })
            {
                if (DateTimeOffset.TryParse(candidate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset value))
                {
                    time = value;
                    return true;
                }
            }
            return false;
        }
    }
}
