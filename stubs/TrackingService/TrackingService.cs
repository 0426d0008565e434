// Stand-in for the usage-tracking upload service that Uploader posts to (its TrackUrl). It is no part
// of the program: it listens on 127.0.0.1 and takes an upload as Uploader sends it: a POST to "track"
// below its prefix, a form (application/x-www-form-urlencoded) whose field "data" is a JSON array of
// events, each with "event" and "properties". It records the body of each upload it takes (printed to
// stdout, and appended to a file when one is named) and answers as the service does on success, status
// 200 with the body "1"; anything else it refuses (405 another method, 404 another path, 400 another
// body) and records nothing. The registry setting TrackingUrl points the program at it.
// Run: mono TrackingService.exe [prefix] [file]      (prefix default http://127.0.0.1:8765/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Stubs
{
    public class TrackingService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string path;

        /// <summary>
        /// Bodies of the uploads taken so far, as sent (form-encoded).
        /// </summary>
        public readonly List<string> Received = new List<string>();

        public event Action<string> BodyReceived;

        /// <param name="prefix">e.g. http://127.0.0.1:8765/ (uploads go to http://127.0.0.1:8765/track)</param>
        public TrackingService(string prefix)
        {
            path = new Uri(prefix).AbsolutePath + "track";
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.EndGetContext(ar);
            }
            catch (Exception)
            {
                return; // closed
            }
            listener.BeginGetContext(OnContext, null);

            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = ctx.Request.HttpMethod != "POST" ? 405
                : ctx.Request.Url.AbsolutePath != path ? 404
                : ctx.Request.ContentType?.Split(';')[0] != "application/x-www-form-urlencoded" || !HasEvents(body) ? 400
                : 200;
            if (status == 200)
            {
                lock (Received) Received.Add(body);
                BodyReceived?.Invoke(body);
            }

            ctx.Response.StatusCode = status;
            if (status == 200)
                ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("1"), 0, 1);
            ctx.Response.Close();
        }

        /// <summary>
        /// True if the form's field "data" is a JSON array of one or more events, each an object with
        /// the event's name and its properties.
        /// </summary>
        private static bool HasEvents(string form)
        {
            string data = form.Split('&').Select(e => e.Split('='))
                .Where(e => e.Length == 2 && e[0] == "data").Select(e => WebUtility.UrlDecode(e[1])).FirstOrDefault();
            try
            {
                using (var json = JsonDocument.Parse(data ?? ""))
                {
                    var events = json.RootElement;
                    return events.ValueKind == JsonValueKind.Array && events.GetArrayLength() > 0 &&
                        events.EnumerateArray().All(e => e.ValueKind == JsonValueKind.Object &&
                            e.TryGetProperty("event", out var name) && name.ValueKind == JsonValueKind.String &&
                            e.TryGetProperty("properties", out var properties) && properties.ValueKind == JsonValueKind.Object);
                }
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            string file = args.Length > 1 ? args[1] : null;
            using (var service = new TrackingService(prefix))
            {
                service.BodyReceived += body =>
                {
                    Console.WriteLine(body);
                    if (file != null) File.AppendAllText(file, body + Environment.NewLine);
                };
                Console.WriteLine($"tracking stand-in listening on {prefix} (Ctrl+C stops)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
