// Stand-in instrument written for TORRAFEN's tests (no part of the program): serves, on 127.0.0.1,
// the Wi-Fi HTTP endpoints that SelmetraHttpClient (ObriTec) calls, from the data the stand-in holds:
// JSON in the form of the ObriTec models, the screen as PNG, the setup block, and the snapshot wave as
// block pairs ('#' '0', type 128 or 144, length 2 bytes, data, checksum; ',' between blocks; CR at the
// end). Key presses posted to /keynr are printed to stdout; the requests to stderr.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Stubs
{
    public class HttpInstrument
    {
        private static readonly int[] ChannelTraces = { 10, 20, 50, 60 }; // scope traces of A, B, C, D
        private static readonly string[] Channels = { "A", "B", "C", "D" };

        private readonly HttpListener listener = new HttpListener();
        private readonly InstrumentData data;

        public HttpInstrument(string prefix, InstrumentData data)
        {
            this.data = data;
            listener.Prefixes.Add(prefix);
        }

        public void Run()
        {
            listener.Start();
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Answer(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            Console.Error.WriteLine($"< {ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery}");
            string uuid = data.Get("http", "uuid");
            string time = data.Get("http", "timestamp");
            switch (path)
            {
                case "/device":
                    Json(ctx, ("uuid", uuid), ("type", data.Get("http", "type")), ("version", data.Get("http", "version")),
                        ("name", data.Get("http", "name")), ("serial number", data.Get("http", "serial number")));
                    break;
                case "/trigger":
                    Json(ctx, ("uuid", uuid), ("trigger status", true), ("trigger timestamp", Raw(time)));
                    break;
                case "/snapshot/time":
                    Json(ctx, ("uuid", uuid), ("timestamp", Raw(time)));
                    break;
                case "/driveinfo":
                    {
                        var drive = ctx.Request.QueryString["drivetype"];
                        var entries = data.Section("http").Where(e => e.Key.StartsWith(drive + " "))
                            .Select(e => e.Value.Split(','))
                            .Select(f => Object(("slot", Raw(f[0])), ("name", f[1]), ("type", f[2])));
                        Json(ctx, ("uuid", uuid), ("entries", Raw("[" + string.Join(",", entries) + "]")));
                    }
                    break;
                case "/snapshot/readings":
                    {
                        var fields = new List<(string, object)> { ("uuid", uuid) };
                        for (int i = 1; i <= 4; i++)
                        {
                            var r = data.Get("http", "reading " + i)?.Split(',');
                            if (r == null)
                                continue;
                            fields.Add(($"reading {i} value", Raw(r[0])));
                            fields.Add(($"reading {i} channel", r[1]));
                            fields.Add(($"reading {i} characteristic", r[2]));
                            fields.Add(($"reading {i} unit", r[3]));
                        }
                        Json(ctx, fields.ToArray());
                    }
                    break;
                case "/snapshot/active_channels":
                    Json(ctx, new[] { ("uuid", (object)uuid) }
                        .Concat(Channels.Select((c, i) => (c + " Active", (object)data.HasTrace(ChannelTraces[i])))).ToArray());
                    break;
                case "/snapshot/screen":
                case "/live/screen":
                    Bytes(ctx, "image/png", data.InstrumentFile("screen"));
                    break;
                case "/snapshot/setup":
                    Bytes(ctx, "application/octet-stream", data.InstrumentFile("setup"));
                    break;
                case "/snapshot/wave":
                    {
                        var blocks = ChannelTraces.Where(data.HasTrace)
                            .Select(t => Concat(Block(128, data.TraceAdmin(t)), new[] { (byte)',' }, Block(144, data.TraceSamples(t))));
                        var wave = new List<byte>();
                        foreach (var pair in blocks)
                        {
                            if (wave.Count > 0)
                                wave.Add((byte)',');
                            wave.AddRange(pair);
                        }
                        wave.Add(13);
                        Bytes(ctx, "application/octet-stream", wave.ToArray());
                    }
                    break;
                case "/keynr":
                    {
                        var key = new StreamReader(ctx.Request.InputStream).ReadToEnd().Trim();
                        Console.WriteLine("KEY " + key);
                        Console.Out.Flush();
                        Json(ctx, ("uuid", uuid), ("post key number", Raw(key)), ("post key name", "key " + key), ("post key status", true));
                    }
                    break;
                default:
                    ctx.Response.StatusCode = 404;
                    break;
            }
        }

        private static byte[] Block(byte type, byte[] content) =>
            Concat(new[] { (byte)'#', (byte)'0', type, (byte)(content.Length >> 8), (byte)content.Length }, content,
                new[] { content.Aggregate((byte)0, (s, b) => (byte)(s + b)) });

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>A JSON value written as it is (numbers, arrays); other strings are quoted.</summary>
        private class RawJson
        {
            public string Text;
        }

        private static RawJson Raw(string text) => new RawJson { Text = text };

        private static string Object(params (string name, object value)[] fields) =>
            "{" + string.Join(",", fields.Select(f => Quote(f.name) + ":" + Value(f.value))) + "}";

        private static string Value(object v) =>
            v is RawJson raw ? raw.Text : v is bool b ? (b ? "true" : "false") : Quote((string)v);

        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        private static void Json(HttpListenerContext ctx, params (string, object)[] fields) =>
            Bytes(ctx, "application/json", Encoding.UTF8.GetBytes(Object(fields)));

        private static void Bytes(HttpListenerContext ctx, string type, byte[] body)
        {
            Console.Error.WriteLine($"> {type} {body.Length} bytes");
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
