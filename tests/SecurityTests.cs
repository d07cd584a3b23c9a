using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Model;
using MessagingService;
using MessagingService.Enum;
using Security.SeldaNix;
using Security.SeldaNix.OAuth;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sign-in job: SeldaNixServerAuthentication against the meeting service served from
    /// 127.0.0.1, with the real settings repository and a stand-in for the WPF dialogs.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Deepest first, so Dispose reaches each parent after its child may already be gone.
        /// </summary>
        static readonly string[] Folders = { "\\SeldaNix\\Outlook Addin\\config\\", "\\SeldaNix\\Outlook Addin", "\\SeldaNix" };
        /// <summary>
        /// Read before the test runs; when the folder already existed, Dispose removes none of
        /// them.
        /// </summary>
        readonly bool hadFolder = Directory.Exists(AppData + Folders[2]);
        readonly HttpListener listener = new HttpListener();
        readonly SeldaNixRepository repo = new SeldaNixRepository();
        readonly Dialogs dialogs = new Dialogs();
        readonly SeldaNixServerAuthentication auth;
        /// <summary>
        /// Switches for the service: a refresh is refused when refreshWorks is false, and
        /// downAfterTokenCheck drops the service right after the token check.
        /// </summary>
        bool refreshWorks = true, downAfterTokenCheck;

        public SecurityTests()
        {
            Settings.SeldaNixApiUrl = TestHelpers.Listen(listener, Answer);
            // Starts signed out with nothing saved, before auth is built.
            repo.Delete();
            Configuration.Instance.LoggedIn = false;
            Configuration.Instance.UserFullName = null;
            auth = new SeldaNixServerAuthentication(repo, dialogs);
        }

        public void Dispose()
        {
            listener.Close();
            repo.Delete();
            foreach (var folder in Folders)
                if (!hadFolder && Directory.Exists(AppData + folder) && Directory.GetFileSystemEntries(AppData + folder).Length == 0)
                    Directory.Delete(AppData + folder);
        }

        static string Token(string access) =>
            "{\"access_token\":\"" + access + "\",\"refresh_token\":\"ref\",\"expires_in\":3600,\"scope\":{\"user\":\"7\"}}";

        (int, string) Answer(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/v1/user/ann/security-profile")
                return (200, "{\"authenticationType\":\"PASSWORD\",\"enterpriseId\":5}");
            if (path == "/v1/user/sam/security-profile")
                return (200, "{\"authenticationType\":\"SAML\",\"enterpriseId\":6}");
            if (path == "/v1/enterprise/6/saml-request")
                return (200, "{\"idPLoginUrl\":\"https://idp.example/login\"}");
            // The check itself is still answered (404 for "old"), but the next call, the refresh,
            // goes to port 1, where nothing listens.
            if (path == "/oauth2/tokenInfo" && downAfterTokenCheck)
                Settings.SeldaNixApiUrl = "http://127.0.0.1:1";
            if (path == "/oauth2/tokenInfo")
                return request.QueryString["access_token"] == "tok" ? (200, "{\"user\":\"7\"}") : (404, "{\"error\":\"not_found\"}");
            if (path == "/v1/user/7" && request.QueryString["access_token"] == "tok")
                return (200, "{\"username\":\"ann@example.com\",\"firstName\":\"Ann\",\"lastName\":\"Lee\"}");
            if (path == "/v1/user/7/consent")
                return (200, "{}");
            // The rest is the token endpoint. The grant is told apart by its body: password,
            // refresh token, or delegation for delegator 42; anything else is refused with 401.
            if (path != "/oauth2/token")
                return (404, "{}");
            if (body.Contains("\"password\":\"secret\"") && body.Contains("\"username\":\"ann\""))
                return (200, Token("tok"));
            if (body.Contains("\"refresh_token\":\"ref\"") && refreshWorks)
                return (200, Token("tok"));
            if (body.Contains("\"delegate_token\":\"tok\"") && body.Contains("\"delegator_id\":42"))
                return (200, Token("delegator"));
            return (401, "{\"error\":\"invalid_grant\"}");
        }

        [Fact]
        public void PasswordSignInSavesTokenAndUser()
        {
            // One password only; the dialog asked after it is cancelled.
            dialogs.Passwords.Enqueue("secret");

            OAuthResponse token = auth.GetUserLoginAccess();

            Assert.Equal("tok", token.AccessToken);
            Assert.Equal("ann@example.com", Configuration.Instance.User);
            Assert.Equal("Ann Lee", Configuration.Instance.UserFullName);
            Assert.True(Configuration.Instance.LoggedIn);
            var saved = repo.Get<Configuration>();
            Assert.Equal("ann@example.com", saved.User);
            Assert.Equal("7", saved.UserId);
            Assert.Equal("tok", Utility.Deserialize<OAuthResponse>(saved.Token).AccessToken);
        }

        [Fact]
        public void SamlSignInOpensIdentityProviderAndSavesItsToken()
        {
            // "sam" has a SAML profile in enterprise 6, so no credentials dialog is counted and
            // the token comes from the page's content.
            dialogs.User = "sam";

            Assert.Equal("tok", auth.GetUserLoginAccess().AccessToken);

            Assert.Equal("https://idp.example/login", dialogs.IdpUrl);
            Assert.Equal(0, dialogs.CredentialRequests);
            Assert.True(repo.Get<Configuration>().LoggedIn);
        }

        [Fact]
        public void WrongPasswordIsReportedAndAskedAgain()
        {
            dialogs.Passwords.Enqueue("wrong");

            // "wrong" gets 401: the failure is shown once and the dialog is asked again, and that
            // second ask is cancelled, so no token comes back.
            Assert.Null(auth.GetUserLoginAccess());

            Assert.Single(dialogs.Failures);
            Assert.Equal(2, dialogs.CredentialRequests);
            Assert.False(Configuration.Instance.LoggedIn);
        }

        [Fact]
        public void ExpiredTokenIsRefreshed()
        {
            // "old" fails the check, so "ref" is traded for "tok", which is saved as well.
            Configuration.Instance.Token = Token("old");
            Configuration.Instance.RefreshToken = "ref";

            Assert.Equal("tok", auth.CheckValidToken().AccessToken);

            Assert.Equal("tok", Utility.Deserialize<OAuthResponse>(repo.Get<Configuration>().Token).AccessToken);
        }

        [Fact]
        public void FailedRefreshSignsOut()
        {
            Configuration.Instance.Token = Token("old");
            Configuration.Instance.RefreshToken = "ref";
            Configuration.Instance.LoggedIn = true;
            // A refused refresh signs out and clears the token.
            refreshWorks = false;

            Assert.Null(auth.GetUserLoginAccess());

            Assert.False(Configuration.Instance.LoggedIn);
            Assert.Null(Configuration.Instance.Token);
        }

        [Fact]
        public void RefreshWithoutAnswerKeepsSignIn()
        {
            Configuration.Instance.Token = Token("old");
            Configuration.Instance.RefreshToken = "ref";
            Configuration.Instance.LoggedIn = true;
            // No answer is not a refusal: the failure is shown, but the sign-in and refresh token
            // stay.
            downAfterTokenCheck = true;

            Assert.Null(auth.GetUserLoginAccess());

            Assert.Single(dialogs.Failures);
            Assert.True(Configuration.Instance.LoggedIn);
            Assert.Equal("ref", Configuration.Instance.RefreshToken);
        }

        [Fact]
        public void DelegationTokenIsFetchedForDelegator()
        {
            // Delegation for 42 with "tok" gets the delegator's own token.
            var token = auth.GetDelegationToken(42, new OAuthResponse { AccessToken = "tok" }) as OAuthResponse;

            Assert.Equal("delegator", token.AccessToken);
        }

        /// <summary>
        /// Answers for the sign-in dialogs: the user name, then each queued password or the SAML
        /// page's token; a dialog with nothing left to answer is cancelled.
        /// </summary>
        class Dialogs : IDataService
        {
            public readonly Queue<string> Passwords = new Queue<string>();
            public readonly List<string> Failures = new List<string>();
            public int CredentialRequests;
            public string User = "ann", IdpUrl;
            public event EventHandler SendLogs_Event;

            public Dictionary<eKey, string> GetData(SeldaNixDataType type, string userName = null)
            {
                // The user-name dialog and the SAML page are answered without counting; every
                // other type counts as a credentials request.
                if (type == SeldaNixDataType.Security)
                    return new Dictionary<eKey, string> { { eKey.Username, User } };
                if (type == SeldaNixDataType.SAML)
                    return new Dictionary<eKey, string> { { eKey.SAMLDocContent, Token("tok") } };
                CredentialRequests++;
                // Only the password dialog is answered, and only while passwords remain; otherwise
                // null cancels it.
                if (type != SeldaNixDataType.Authentication || Passwords.Count == 0)
                    return null;
                return new Dictionary<eKey, string> { { eKey.Username, "ann" }, { eKey.Password, Passwords.Dequeue() } };
            }

            public bool SetData(Dictionary<eKey, string> data, SeldaNixDataType type)
            {
                // Only the SAML page is shown here, so this key is expected; a SetData call
                // without it would throw.
                IdpUrl = data[eKey.SSOMeetingUrl];
                return true;
            }
            public void Progress(bool show) { }
            public void AuthenticationFail(string text, bool isMaxAttempt = false) => Failures.Add(text);
            public void UpgradeProgress(SeldaNixDataType type) { }
        }
    }
}
