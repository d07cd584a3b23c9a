using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// What several test classes share: the meeting service's listener and the launch data's decoding.
    /// </summary>
    static class TestHelpers
    {
        /// <summary>
        /// Starts the listener on a free port of 127.0.0.1, with serve answering on a background
        /// thread, and gives its address (no trailing '/').
        /// </summary>
        public static string Listen(HttpListener listener, ThreadStart serve)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
            return url;
        }

        /// <summary>
        /// Starts the listener as above, answering each request, given with its body, with the
        /// status and JSON that answer gives.
        /// </summary>
        public static string Listen(HttpListener listener, Func<HttpListenerRequest, string, (int, string)> answer)
        {
            return Listen(listener, () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var (status, json) = answer(context.Request, body);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public static string FromBase32(string text)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (char c in text.TrimEnd('='))
            {
                buffer = (buffer << 5) | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
                bits += 5;
                if (bits >= 8)
                    bytes.Add((byte)(buffer >> (bits -= 8)));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
