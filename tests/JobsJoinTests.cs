using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Analytics;
using CoreNew.SeldaNix;
using Infrastructure.Enums;
using MessagingService;
using MessagingService.Enum;
using Microsoft.Office.Interop.Outlook;
using MixPanelEventProcessor;
using OutlookClient;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// About and send error report, as the ribbon runs it: the Outlook client with the log
    /// uploader. The upload's fixed https host is never reached: the default proxy points at a
    /// listener on 127.0.0.1 that accepts the tunnel with a self-signed certificate.
    /// </summary>
    public class JobsJoinTests
    {
        /// <summary>
        /// Filled by the connection threads and read by the test, so every access takes the lock.
        /// </summary>
        readonly List<string> uploads = new List<string>();

        [Fact]
        public void SendErrorReportUploadsTheNewestLogDecryptedWithTheComment()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/SeldaNix/SeldaNix Outlook Addin/Outlook_Log/";
            // Holds the openssl output and is removed in finally.
            string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N"))).FullName;
            string id = Guid.NewGuid().ToString("N");
            var logs = new[] { folder + "Log_" + id + "_new.csv", folder + "Log_" + id + "_old.csv" };
            // Port 0 lets the system pick a free port, which is read back for the proxy address.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            var certificate = Certificate(temp);
            var oldProxy = WebRequest.DefaultWebProxy;
            try
            {
                Directory.CreateDirectory(folder);
                // Dated ahead of the logger's own file.
                for (int i = 0; i < logs.Length; i++)
                {
                    File.WriteAllText(logs[i], "2024-01-01,INFO,Tests," + Encryption.Encrypt("message " + i + " of " + id) + "\n");
                    // i = 0 ("_new") is dated two days ahead and i = 1 ("_old") one day ahead, so
                    // "_new" is the newest file.
                    File.SetLastWriteTime(logs[i], DateTime.Now.AddDays(2 - i));
                }
                proxy.Start();
                new Thread(() => Serve(proxy, certificate)) { IsBackground = true }.Start();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
                // Accepts the self-signed tunnel certificate; it is process-wide, so finally
                // resets it to null.
                ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                var indigo = new IndigoAnalytics(null);
                var client = new Outlook(new Application(), "1.0", null, new Dialogs(), indigo, MixPanelEventManager.Instance, new SeldaNixLogUploader("ann@example.com"));

                client.About(null);

                // The success message box cannot be shown here (no display), which ends the
                // handler before the second newest log; the newest one and the comment are sent.
                string[] sent = null;
                // Waits until the POST with the comment arrives: up to 200 polls at 100 ms, about
                // 20 seconds.
                for (int i = 0; i < 200 && (sent == null || !sent.Any(s => s.StartsWith("POST "))); i++)
                {
                    Thread.Sleep(100);
                    lock (uploads)
                        sent = uploads.ToArray();
                }
                Assert.Contains(indigo.Events, e => e.EventName == "EVT_UA_ABOUT_CLICK");
                Assert.All(sent, s => Assert.Contains("/put-handler.php?type=Arrow&filename=", s));
                Assert.All(sent, s => Assert.Contains("&email=me@example.com", s));
                Assert.Contains(sent, s => s.StartsWith("PUT ") && s.Contains("Tests,message 0 of " + id));
                Assert.Contains(sent, s => s.StartsWith("POST ") && s.Contains("filename=comment.txt") && s.EndsWith("\nIt froze"));
            }
            finally
            {
                // The proxy is process-wide and must be restored for the other tests.
                WebRequest.DefaultWebProxy = oldProxy;
                ServicePointManager.ServerCertificateValidationCallback = null;
                proxy.Stop();
                foreach (string log in logs)
                    File.Delete(log);
                Directory.Delete(temp, true);
            }
        }

        /// <summary>Answers CONNECT, then each request in the tunnel, keeping its line and body.</summary>
        void Serve(TcpListener proxy, X509Certificate2 certificate)
        {
            while (true)
            {
                TcpClient connection;
                try { connection = proxy.AcceptTcpClient(); } catch { return; }
                new Thread(() =>
                {
                    try
                    {
                        var stream = connection.GetStream();
                        var reader = new StreamReader(stream);
                        // Skips the CONNECT line and its headers, up to the blank line.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        // 19 is the byte length of the status line plus the blank line that ends
                        // the reply.
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n\r\n"), 0, 19);
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(certificate);
                        var request = new StreamReader(tls);
                        string line, first;
                        while ((first = request.ReadLine()) != null)
                        {
                            int length = 0;
                            while ((line = request.ReadLine()) != "")
                                if (line.StartsWith("Content-Length:"))
                                    length = int.Parse(line.Substring(15));
                            var body = new char[length];
                            // Read can return fewer characters than asked for, so it loops until
                            // the whole body is in.
                            for (int n = 0; n < length; )
                                n += request.Read(body, n, length - n);
                            lock (uploads)
                                uploads.Add(first + "\n" + new string(body));
                            // A complete empty 200 keeps the tunnel open for the next request.
                            tls.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));
                        }
                    }
                    catch { }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>A self-signed certificate for the tunnel.</summary>
        static X509Certificate2 Certificate(string folder)
        {
            foreach (string args in new[] { "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=logupload.example -days 2",
                "pkcs12 -export -in cert.pem -inkey key.pem -out c.pfx -passout pass:x -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                using (var process = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
                {
                    // Standard error is drained before the wait, so a full pipe cannot leave
                    // openssl blocked.
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
            // The password matches the -passout value used in the export step.
            return new X509Certificate2(Path.Combine(folder, "c.pfx"), "x");
        }

        /// <summary>
        /// The WPF data service's double: the About dialog's "Send error logs" raises SendLogs_Event
        /// as SeldaNixData does, and the report dialog answers with the keys SeldaNixData writes.
        /// </summary>
        class Dialogs : IDataService
        {
            public event EventHandler SendLogs_Event;

            public Dictionary<eKey, string> GetData(SeldaNixDataType type, string userName = null)
            {
                // Raised synchronously inside the About call, as pressing "Send error logs" would.
                if (type == SeldaNixDataType.About)
                    SendLogs_Event(this, EventArgs.Empty);
                // One answer serves both dialogs; the email given here is what the upload URLs
                // must carry.
                return new Dictionary<eKey, string> { { eKey.ErrorText, "It froze" }, { eKey.ErrorEmail, "me@example.com" } };
            }

            public bool SetData(Dictionary<eKey, string> data, SeldaNixDataType type) => true;
            public void Progress(bool show) { }
            public void AuthenticationFail(string text, bool isMaxAttempt = false) { }
            public void UpgradeProgress(SeldaNixDataType type) { }
        }
    }
}
