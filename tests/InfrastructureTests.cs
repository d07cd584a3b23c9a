using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Infrastructure;
using Infrastructure.Model;
using Utils;
using Xunit;

// The tests share process-wide state: Settings, Configuration.Instance, the registry and the
// files under the user's folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Encrypted logging, the settings repository, the REST client against a listener on
    /// 127.0.0.1, and meeting links.
    /// </summary>
    public class InfrastructureTests
    {
        [Fact]
        public void LoggedMessageIsWrittenEncryptedAndDecryptCsvGivesItBack()
        {
            // The log folder sits under the local application data path, while the settings test
            // below uses the roaming one.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SeldaNix\\SeldaNix Outlook Addin\\Outlook_Log";
            // The Guid makes the line unique, so a log left by an earlier run cannot satisfy the
            // check.
            string message = "Meeting 123, scheduled " + Guid.NewGuid();
            NLogLogger.CreateLoggerInstance().Info(message);

            string decrypted = null;
            // The logger writes in the background, so this polls up to 100 times at 200 ms, about
            // 20 seconds, until a decrypted file holds the message.
            for (int i = 0; i < 100 && decrypted == null; i++)
            {
                Thread.Sleep(200);
                if (!Directory.Exists(folder))
                    continue;
                foreach (var log in new DirectoryInfo(folder).GetFiles("Log_*.csv"))
                {
                    string raw;
                    // FileShare.ReadWrite lets the file be read while the logger still holds it
                    // open for writing.
                    using (var reader = new StreamReader(new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        raw = reader.ReadToEnd();
                    // The message must never appear in plain text in any raw log file.
                    Assert.DoesNotContain(message, raw);
                    DecryptCSV.DecryptLog(folder, log.Name, "\\Debug_test.csv");
                    string text = File.ReadAllText(folder + "\\Debug_test.csv");
                    // The decrypted copy is removed on each pass, so the next file or iteration
                    // starts from nothing.
                    File.Delete(folder + "\\Debug_test.csv");
                    if (text.Contains(message))
                        decrypted = text;
                }
            }
            Assert.NotNull(decrypted);
            // Expected row: level, the logger's name (this class), then the message in quotes.
            Assert.Contains(",INFO,Tests.InfrastructureTests,\"" + message + "\"", decrypted);
        }

        [Fact]
        public void RepositoryReadsBackTheSavedConfigurationAndDropsATamperedFile()
        {
            var repo = new SeldaNixRepository();
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SeldaNix\\Outlook Addin\\config\\settings";
            try
            {
                Configuration.Instance.User = "ann@example.com";
                Configuration.Instance.Token = "token-1";
                Configuration.Instance.LoggedIn = true;
                Configuration.Instance.IsChanged = true;
                Assert.True(repo.Save(Configuration.Instance));
                // The token must not be stored on disk in readable form.
                Assert.DoesNotContain("token-1", File.ReadAllText(path));

                var saved = repo.Get<Configuration>();
                Assert.Equal("ann@example.com", saved.User);
                Assert.Equal("token-1", saved.Token);

                // Valid Base64 that is not a saved configuration: Get must reject it, clear the
                // login state and delete the file.
                File.WriteAllText(path, Convert.ToBase64String(Encoding.UTF8.GetBytes("tampered")));
                Assert.Null(repo.Get<Configuration>());
                Assert.False(Configuration.Instance.LoggedIn);
                Assert.Null(Configuration.Instance.Token);
                Assert.False(File.Exists(path));
            }
            finally
            {
                // Runs in finally so a settings file never leaks into the other tests that use the
                // same folder.
                repo.Delete();
            }
        }

        [Fact]
        public void RestApiVerbsReachTheServiceAndSetTheStatus()
        {
            using (new Service())
            {
                var api = new SecurePerimeterRestApi();
                // 201 is not an error status, so Get returns the parsed body along with the status
                // code.
                var answer = api.Get<Answer>("/status/201");
                Assert.Equal(201, answer.StatusCode);
                Assert.Equal("GET /status/201", answer.Value);
                Assert.Equal("{\"value\":\"GET /stream\"}", api.GetStream("/stream"));

                var request = new AppAccessTokenRequest { ClientId = "id" };
                Assert.Equal("POST /meetings " + Utility.Serialize(request), api.Post("/meetings", request));
                Assert.Equal("PUT /meetings/1 " + Utility.Serialize(request), api.PUT("/meetings/1", request));
                // Delete sends no body, so the echo ends with the space after the path.
                Assert.Equal("DELETE /meetings/1 ", api.Delete("/meetings/1"));
            }
        }

        [Fact]
        public void RestApiRaisesWebExceptionOnAnErrorStatus()
        {
            using (new Service())
            {
                var api = new SecurePerimeterRestApi();
                // The WebException carries the response, so the server's status can still be
                // checked.
                var error = Assert.Throws<WebException>(() => api.Get<Answer>("/status/404"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                Assert.Throws<WebException>(() => api.Post("/status/500", new AppAccessTokenRequest()));
            }
        }

        [Fact]
        public void LinkInfoSplitsMeetingIdAndCode()
        {
            var link = new LinkInfo("Join: https://a.seldanix.com/123456/7890 on time");
            Assert.Equal("https://a.seldanix.com/123456/7890", link.Url);
            Assert.Equal("123456", link.MeetingId);
            Assert.Equal("7890", link.Code);

            var idOnly = new LinkInfo("https://seldanix.com/555");
            Assert.Equal("555", idOnly.MeetingId);
            Assert.Null(idOnly.Code);
        }

        [DataContract]
        public class Answer : IServerResponse
        {
            [DataMember(Name = "value")]
            public string Value { get; set; }
            public int StatusCode { get; set; }
        }

        /// <summary>
        /// The meeting service on 127.0.0.1: a GET gets {"value":"GET path"}, any other verb
        /// "VERB path body"; a path /status/N answers with status N.
        /// </summary>
        sealed class Service : IDisposable
        {
            readonly HttpListener listener = new HttpListener();

            public Service()
            {
                // The returned address becomes the process-wide API base URL, so every API call in
                // the test reaches this listener.
                Settings.SeldaNixApiUrl = TestHelpers.Listen(listener, Serve);
            }

            void Serve()
            {
                try
                {
                    // Dispose closes the listener, which makes GetContext throw; the empty catch
                    // ends the loop quietly.
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        string text = context.Request.HttpMethod == "GET"
                            ? "{\"value\":\"GET " + path + "\"}"
                            : context.Request.HttpMethod + " " + path + " " + body;
                        // The last path segment is the status, e.g. "/status/404" answers 404;
                        // every other path gets 200.
                        context.Response.StatusCode = path.StartsWith("/status/") ? int.Parse(path.Split('/').Last()) : 200;
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() => listener.Close();
        }
    }
}
