using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Tests
{
    /// <summary>
    /// What several test classes share: the meeting service's listener, the meeting app's launcher
    /// and the launch data's decoding.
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

        /// <summary>
        /// Registers as the meeting app (the bjnb: handler) a script in folder that writes the
        /// address it is started with to a file, and gives that file's path.
        /// </summary>
        public static string RegisterLauncher(string folder)
        {
            string log = Path.Combine(folder, "launched"), script = Path.Combine(folder, "launcher");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s' \"$1\" > \"" + log + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            using (var key = Registry.ClassesRoot.CreateSubKey(@"bjnb\shell\open\command"))
                key.SetValue(null, "\"" + script + "\" \"%1\"");
            return log;
        }

        /// <summary>
        /// The text of a file that another process writes, once it is there (up to ten seconds).
        /// </summary>
        public static string WaitFor(string file)
        {
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(file);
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
