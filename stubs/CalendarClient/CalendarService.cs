// Stands in for the Google Calendar v3 client library (not served here): the service, Events.List and the event
// data, built on the served Google.Apis base classes so that Execute() sends the real HTTP request. The setting
// GOOGLE_CALENDAR_BASE_URI (an environment variable) points it at another server, such as the stand-in calendar server.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using System;
using System.Collections.Generic;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource(this);
        }

        public EventsResource Events { get; }

        public override string Name => "calendar";

        public override string BaseUri => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI") ?? "https://www.googleapis.com/calendar/v3/";

        public override string BasePath => "calendar/v3/";

        public override IList<string> Features => new string[0];

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public class EventsResource
    {
        private readonly IClientService service;

        public EventsResource(IClientService service)
        {
            this.service = service;
        }

        public ListRequest List(string calendarId)
        {
            return new ListRequest(service, calendarId);
        }

        public class ListRequest : ClientServiceRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            public enum OrderByEnum
            {
                [StringValue("startTime")]
                StartTime,
                [StringValue("updated")]
                Updated,
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            public DateTimeOffset? TimeMinDateTimeOffset { get; set; }

            public DateTimeOffset? TimeMaxDateTimeOffset { get; set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMinRaw => Utilities.GetStringFromDateTimeOffset(TimeMinDateTimeOffset);

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMaxRaw => Utilities.GetStringFromDateTimeOffset(TimeMaxDateTimeOffset);

            [RequestParameter("showDeleted", RequestParameterType.Query)]
            public bool? ShowDeleted { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("orderBy", RequestParameterType.Query)]
            public OrderByEnum? OrderBy { get; set; }

            public override string MethodName => "list";

            public override string HttpMethod => "GET";

            public override string RestPath => "calendars/{calendarId}/events";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                foreach (string name in new[] { "timeMin", "timeMax", "showDeleted", "singleEvents", "orderBy" })
                {
                    RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
                }
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Events : IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("items")]
        public IList<Event> Items { get; set; }

        public string ETag { get; set; }
    }

    public class Event
    {
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("summary")]
        public string Summary { get; set; }

        [Newtonsoft.Json.JsonProperty("iCalUID")]
        public string ICalUID { get; set; }

        [Newtonsoft.Json.JsonProperty("start")]
        public EventDateTime Start { get; set; }

        [Newtonsoft.Json.JsonProperty("end")]
        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        [Newtonsoft.Json.JsonProperty("dateTime")]
        public DateTimeOffset? DateTimeDateTimeOffset { get; set; }

        [Newtonsoft.Json.JsonProperty("date")]
        public string Date { get; set; }
    }
}
