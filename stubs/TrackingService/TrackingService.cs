// Stand-in for the usage-tracking upload service that Uploader posts to (its TrackUrl). It is no part
// of the program: it listens on 127.0.0.1, records the body of every POST it receives (printed to
// stdout, and appended to a file when one is named) and answers as the service does on success,
// status 200 with the body "1". The registry setting TrackingUrl points the program at it.
// Run: mono TrackingService.exe [prefix] [file]      (prefix default http://127.0.0.1:8765/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class TrackingService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Bodies of the POSTs received so far, as sent (form-encoded).
        /// </summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// Status answered; 200 with "1" is what the uploader takes for success.
        /// </summary>
        public int Status = 200;

        public event Action<string> BodyReceived;

        /// <param name="prefix">e.g. http://127.0.0.1:8765/ (any path below it is answered)</param>
        public TrackingService(string prefix)
        {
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
            if (ctx.Request.HttpMethod == "POST")
            {
                lock (Received) Received.Add(body);
                BodyReceived?.Invoke(body);
            }

            byte[] answer = Encoding.UTF8.GetBytes("1");
            ctx.Response.StatusCode = Status;
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
            ctx.Response.Close();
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
