// Stands in for the Microsoft Graph v4 client library (its Microsoft.Graph.Core 2.x is not served): the signed-in
// user and the calendar view, fetched by GET over HttpClient with the provider's Authorization header and read
// through Newtonsoft. The setting GRAPH_BASE_URL (an environment variable) replaces the base URL the caller gives.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// Each builder only extends a URL: Me gives the base plus /me and CalendarView appends
    /// /calendarView. Each request then passes its URL and options to GraphServiceClient.GetAsync,
    /// which adds the query options and headers, applies the provider's authorization and reads the
    /// JSON reply into the requested type.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            this.authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate(request);
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }
    }

    public abstract class Option
    {
        protected Option(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class QueryOption : Option
    {
        public QueryOption(string name, string value) : base(name, value)
        {
        }
    }

    public class HeaderOption : Option
    {
        public HeaderOption(string name, string value) : base(name, value)
        {
        }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly string baseUrl;
        private readonly IAuthenticationProvider authenticationProvider;

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            this.baseUrl = (Environment.GetEnvironmentVariable("GRAPH_BASE_URL") ?? baseUrl).TrimEnd('/');
            this.authenticationProvider = authenticationProvider;
        }

        public UserRequestBuilder Me => new UserRequestBuilder(this, baseUrl + "/me");

        /// <summary>
        /// Unlike the Graph library, whose default pipeline retries throttled or unavailable
        /// responses, this sends a single GET and turns any non-success status straight into a
        /// ServiceException.
        /// </summary>
        internal async Task<T> GetAsync<T>(string url, IEnumerable<Option> options)
        {
            var query = options.OfType<QueryOption>().Select(o => Uri.EscapeDataString(o.Name) + "=" + Uri.EscapeDataString(o.Value));
            using (var request = new HttpRequestMessage(HttpMethod.Get, query.Any() ? url + "?" + string.Join("&", query) : url))
            {
                foreach (var header in options.OfType<HeaderOption>())
                {
                    request.Headers.TryAddWithoutValidation(header.Name, header.Value);
                }
                await authenticationProvider.AuthenticateRequestAsync(request);
                using (var response = await httpClient.SendAsync(request))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ServiceException($"Code: {(int)response.StatusCode} Message: {body}");
                    }
                    return JsonConvert.DeserializeObject<T>(body);
                }
            }
        }
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        public UserRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public UserCalendarViewCollectionRequestBuilder CalendarView => new UserCalendarViewCollectionRequestBuilder(client, url + "/calendarView");

        public UserRequest Request()
        {
            return new UserRequest(client, url);
        }
    }

    public class UserRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        public UserRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public Task<User> GetAsync()
        {
            return client.GetAsync<User>(url, new Option[0]);
        }
    }

    public class UserCalendarViewCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        public UserCalendarViewCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public UserCalendarViewCollectionRequest Request(IEnumerable<Option> options)
        {
            return new UserCalendarViewCollectionRequest(client, url, options);
        }
    }

    public class UserCalendarViewCollectionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly List<Option> options;

        public UserCalendarViewCollectionRequest(GraphServiceClient client, string url, IEnumerable<Option> options)
        {
            this.client = client;
            this.url = url;
            this.options = options.ToList();
        }

        public UserCalendarViewCollectionRequest OrderBy(string value)
        {
            options.Add(new QueryOption("$orderby", value));
            return this;
        }

        public async Task<IUserCalendarViewCollectionPage> GetAsync()
        {
            return await client.GetAsync<UserCalendarViewCollectionPage>(url, options);
        }
    }

    public interface IUserCalendarViewCollectionPage : IEnumerable<Event>
    {
    }

    [JsonObject]
    public class UserCalendarViewCollectionPage : IUserCalendarViewCollectionPage
    {
        [JsonProperty("value")]
        public List<Event> Value { get; set; } = new List<Event>();

        public IEnumerator<Event> GetEnumerator()
        {
            return Value.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("iCalUId")]
        public string ICalUId { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("isCancelled")]
        public bool? IsCancelled { get; set; }

        [JsonProperty("start")]
        public DateTimeTimeZone Start { get; set; }

        [JsonProperty("end")]
        public DateTimeTimeZone End { get; set; }
    }

    public class DateTimeTimeZone
    {
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }
    }
}
