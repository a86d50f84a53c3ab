// Stands in for the Google Calendar and Microsoft Graph calendar services: a local HTTP server on 127.0.0.1 that
// answers their event queries from a JSON events file, so the calendar clients can run with no network.
// Usage: CalendarServer.exe <port> <events-file>. It serves until killed.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace CalendarServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: CalendarServer.exe <port> <events-file>");
                return 2;
            }
            string prefix = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                // A user without rights to this prefix may need an HTTP URL reservation for it first.
                Console.Error.WriteLine($"cannot listen on {prefix}: {e.Message}");
                return 1;
            }
            Console.WriteLine("listening on " + prefix);
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, args[1]);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    TrySend(context.Response, 500, Error(500, e.Message));
                }
            }
        }

        private static void Handle(HttpListenerContext context, string eventsFile)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            if (!HasBearerToken(request.Headers["Authorization"]))
            {
                Send(response, 401, Error(401, "A bearer token is required."));
                return;
            }
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod != "GET")
            {
                Send(response, 405, Error(405, "Only GET is served."));
                return;
            }
            Dictionary<string, string> query = ParseQuery(request.RawUrl);
            switch (path)
            {
                case "/calendar/v3/calendars/primary/events":
                    Send(response, Calendars.GoogleEvents(CalendarEvent.Load(eventsFile), query));
                    break;
                case "/v1.0/me":
                    Send(response, 200, new { id = "stand-in-user", displayName = "Stand-in User", userPrincipalName = "user@example.invalid" });
                    break;
                case "/v1.0/me/calendarView":
                    Send(response, Calendars.GraphCalendarView(CalendarEvent.Load(eventsFile), query, request.Headers["Prefer"]));
                    break;
                default:
                    Send(response, 404, Error(404, "Not found: " + path));
                    break;
            }
        }

        private static bool HasBearerToken(string header)
        {
            if (string.IsNullOrWhiteSpace(header))
            {
                return false;
            }
            string[] parts = header.Trim().Split(new[] { ' ' }, 2);
            return parts.Length == 2 && parts[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase) && parts[1].Trim().Length > 0;
        }

        // Query names are compared case-insensitively; values stay percent-decoded only (a '+' stays a '+').
        private static Dictionary<string, string> ParseQuery(string rawUrl)
        {
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int mark = rawUrl.IndexOf('?');
            if (mark < 0)
            {
                return query;
            }
            foreach (string pair in rawUrl.Substring(mark + 1).Split('&'))
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                string name = Uri.UnescapeDataString(nameValue[0]);
                if (name.Length > 0 && !query.ContainsKey(name))
                {
                    query[name] = nameValue.Length == 2 ? Uri.UnescapeDataString(nameValue[1]) : "";
                }
            }
            return query;
        }

        internal static object Error(int code, string message)
        {
            return new { error = new { code, message } };
        }

        private static void Send(HttpListenerResponse response, (int Status, object Body) answer)
        {
            Send(response, answer.Status, answer.Body);
        }

        private static void Send(HttpListenerResponse response, int status, object body)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(body, Formatting.Indented));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void TrySend(HttpListenerResponse response, int status, object body)
        {
            try
            {
                Send(response, status, body);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("could not answer: " + e.Message);
            }
        }
    }
}
