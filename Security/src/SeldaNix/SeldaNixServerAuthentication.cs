/*
 * Signs the user in against the SeldaNix REST API and keeps the saved token usable. A first
 * sign-in runs SecurityAuthentication: it reads the latest user name from the data service and
 * fetches that user's security profile. Authorization then follows either the SAML browser flow or
 * a password grant and stores the token, refresh token and user details in the shared
 * Configuration singleton, which the repository saves. Later calls check the stored token and, on
 * a 404, replace it through the refresh grant, falling back to a full sign-in. Failures are
 * reported to the data service and returned as null or an OperationResult; DataPublisher fires
 * when a new token is stored, unless isSync is null.
 */
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Model;
using MessagingService;
using MessagingService.Enum;
using RestSharp;
using Security.SeldaNix.OAuth;
using Security.SeldaNix.SecurePerimeter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Utils;

namespace Security.SeldaNix
{
    public class SeldaNixServerAuthentication
        : IAuthenticationService<OAuthResponse>
    {

        /// <summary>
        /// Result object shared by GetUserName and CheckAccessTokenValidity; each call replaces it,
        /// so it only reflects the latest of those calls.
        /// </summary>
        private IServerResponse serverResp;
        /// <summary>
        /// Supplies user names, credentials and SAML results through GetData and SetData, and
        /// receives progress flags and failure messages.
        /// </summary>
        private IDataService _dataservice;
        private IRepository _repository;
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        private int maxPwdAttempt;
        private const string USERCHANGE = "User changed the account";
        private const string APPARAM = "application/json; charset=utf-8";
        private const string CONFIGERROR = "Could not find config file, add .config in DLL location";
        /// <summary>
        /// ApiUrl substrings that make GetSecurityProfile install its certificate callback.
        /// </summary>
        private const string STAGE_APIDOMAIN = "stage.api.example";
        private const string QA_APIDOMAIN = "qa.api.example";
        private const string TOKENERROR = "Exception in returning access token \n Stack Trace => {0}";
        private const string DELEGATEINFO = "Trying to fetch delegator access token using delegate/useraccess token.";
        private const string DELEGATEERROR = "Error in fetching the delegator's access token from delegate token.";
        private const string REFRESHTOKENINFO = "Trying to fetch access token using refresh token.";
        private const string REFRESHTOKENERROR = "Error in fetching the user's access token from refresh token.";
        private const string CHECKACCESSTOKENVALIDITY = "checking access token validity";
        /// <summary>
        /// Raised with the isSync bool as sender after a token is stored: false after sign-in, or
        /// the caller's isSync after a refresh. OnDataPublisher skips it when isSync is null.
        /// </summary>
        public event EventHandler DataPublisher;

        /// <summary>
        /// Base address for every RestClient here. It is read from Settings on each access, so a
        /// changed setting applies to the next request.
        /// </summary>
        private static string ApiUrl
        {
            get
            {
                return Settings.SeldaNixApiUrl;
            }
        }

        public SeldaNixServerAuthentication(IRepository repo, IDataService dataservice)
        {

            _repository = repo;
            _dataservice = dataservice;
        }

        /// <summary>
        /// Entry point for getting a usable token. With no saved token it runs the whole sign-in
        /// and, on success, reads back the token that Authorization serialized into
        /// Configuration.Instance.Token. With a saved token it defers to CheckValidToken, which may
        /// refresh it. Returns null when sign-in does not succeed or anything throws.
        /// </summary>
        public OAuthResponse GetUserLoginAccess()
        {
            OAuthResponse response = null;
            try
            {
                if (string.IsNullOrEmpty(Configuration.Instance.Token))
                {
                    if (SecurityAuthentication() == OperationResult.Success)
                    {
                        response = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                    }
                }
                else
                {
                    response = CheckValidToken();
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(TOKENERROR, ex.StackTrace));
                return null;
            }
        }

        /// <summary>
        /// Checks the saved token with a server lookup and repairs it when needed. isSync controls
        /// the side effects: null suppresses the connectivity report, the fallback full sign-in and
        /// the DataPublisher event, while true and false differ only in the sender value. Example:
        /// a lookup answering 404 goes to GetRefreshToken. A status of 0, which is what every
        /// answer other than 200 or 404 becomes, is logged and reported through CheckConnectivity,
        /// and the old token is still returned.
        /// </summary>
        public OAuthResponse CheckValidToken( bool? isSync = true )
        {
            OAuthResponse response = null;
            try
            {
                response = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                if (response != null && response.AccessToken != null)
                {
                    IServerResponse info = CheckAccessTokenValidity(response.AccessToken);
                    if (info != null)
                    {
                        // if token is expired - 404 error is thrown.
                        if (info.StatusCode != (int)HttpStatusCode.OK)
                        {
                            if (info.StatusCode == (int)HttpStatusCode.NotFound)
                                response = GetRefreshToken( isSync );

                            else
                            {
                                Logger.Error("Status code while token refresh was this =>" + info.StatusCode + ". Checking connectivity status.");
                                // With isSync null, no failure message goes to the data service.
                                if(isSync.HasValue)
                                    CheckConnectivity(info);
                            }
                        }
                    }
                    // Runs only while UserFullName is empty, so the user-info request happens once
                    // until that value is cleared.
                    if (string.IsNullOrEmpty(Configuration.Instance.UserFullName))
                    {
                    
                        GetUserName(response.AccessToken, response.Scope.User);
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(TOKENERROR, ex.StackTrace));
                return null;
            }

            return response;
        }

        /// <summary>
        /// Fetches the user record for userId, with the token in the query string. On 200 with data
        /// it stores first and last name joined by a space in UserFullName (first "X" and last "Y"
        /// become "X Y") and returns the record's Username. Any other status, missing data or an
        /// exception gives null and leaves UserFullName unchanged.
        /// </summary>
        private string GetUserName(string accessToken, string userId)
        {
            var client = new RestClient(ApiUrl);
            client.Proxy = System.Net.WebRequest.DefaultWebProxy;
            client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            serverResp = new SecurePerimeterResponse();
            var request = new RestRequest(string.Format(Resources.SeldaNixUserInfo, userId, accessToken), Method.GET);
            Logger.Info("Get user info based on userid and token");
            try
            {
                var response = client.Execute<UserInfo>(request);
                if (response != null && response.Data != null && ((response.StatusCode) == HttpStatusCode.OK))
                {
                    Configuration.Instance.UserFullName = response.Data.FirstName + " " + response.Data.LastName;
                    return response.Data.Username;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while executing GetUserFirstName method =>" + ex.StackTrace);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Asks the token-info endpoint about access_token and reduces the answer to three codes:
        /// 404, which CheckValidToken treats as expired; 200, meaning valid; and 0 for everything
        /// else. A missing response, an exception, or any other status such as 401 or 500 becomes
        /// 0, because the new SecurePerimeterResponse starts at 0. Never returns null.
        /// </summary>
        public IServerResponse CheckAccessTokenValidity(string access_token)
        {
            var client = new RestClient(ApiUrl);
            client.Proxy = System.Net.WebRequest.DefaultWebProxy;
            client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            serverResp = new SecurePerimeterResponse();
            var request = new RestRequest(string.Format(Resources.SeldaNixUserAccessTokenInfo, access_token), Method.GET);

            Logger.Info(CHECKACCESSTOKENVALIDITY);
            try
            {
                var response = client.Execute<AccessTokenInfo>(request);

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        serverResp.StatusCode = (int)HttpStatusCode.NotFound;
                    }
                    else if (response.StatusCode == HttpStatusCode.OK)
                    {
                        serverResp.StatusCode = (int)HttpStatusCode.OK;
                    }
                }
                else
                {
                    // A missing response object is treated the same way as a network failure.
                    serverResp.StatusCode = 0;
                }

                Logger.Info("Server Response :" + serverResp.StatusCode);
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcGetUserAccessTokenInfo, ex);
                serverResp.StatusCode = 0;
            }

            return serverResp;
        }

        /// <summary>
        /// Exchanges the caller's access token for the delegator's token by POSTing a
        /// user_delegation grant to the delegator token URL. Returns the deserialized OAuthResponse
        /// only on HTTP 200; anything else, or an exception, is logged and gives null. Nothing is
        /// written to Configuration, so keeping the token is up to the caller.
        /// </summary>
        public IServerResponse GetDelegationToken(int delegator_id, OAuthResponse token)
        {
            try
            {
                var client = new RestClient(ApiUrl);
                client.Proxy = System.Net.WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                Logger.Info(DELEGATEINFO);
                var request = new RestRequest(Resources.SeldaNixDelegatorTokenUrl, Method.POST);
                // The int delegator_id widens to the long field that the request model declares.
                string body = Utility.Serialize<DelegateOAuthRequest>(new DelegateOAuthRequest
                {
                    DelegateToken = token.AccessToken,
                    DelegatorID = Convert.ToInt64(delegator_id)
                });

                // With ParameterType.RequestBody, RestSharp uses the parameter name as the content
                // type and sends body as the raw request body.
                request.AddParameter(APPARAM, body, ParameterType.RequestBody);
                request.RequestFormat = DataFormat.Json;
                var response = client.Execute<OAuthResponse>(request);

                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {

                    return response.Data;
                }
                else
                {
                    Logger.Error(DELEGATEERROR);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while executing GetDelegationToken method =>" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Tries the refresh grant first. Only when that yields nothing and isSync is not null does
        /// it fall back to the full sign-in, then reads back the token that sign-in stored. With
        /// isSync null, a failed refresh simply returns null.
        /// </summary>
        private OAuthResponse GetRefreshToken( bool? isSync )
        {
            OAuthResponse response = null;
            try
            {
                
                response = (OAuthResponse)GetAccessTokenFromRefreshToken_Complete(isSync);
                if (response == null)
                {
                    if(isSync.HasValue)
                        if (SecurityAuthentication() == OperationResult.Success)
                        {
                            response = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                        }   
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in returning access token =>\n Stack Trace =>" + ex.StackTrace);
                return null;
            }
            return response;
        }

        /// <summary>
        /// Turns a server result into a go/no-go decision. It returns Failure, clears Connectivity
        /// and sends a message to the data service in three cases: a null result (unexpected
        /// error), status 0 (domain unreachable when the internet is up, otherwise a network
        /// error), and status 500 (internal error). Any other status, including 401 or 404, returns
        /// InProgress; callers only compare against Failure, so InProgress means carry on.
        /// </summary>
        private OperationResult CheckConnectivity(IServerResponse token)
        {
            if (token == null)
            {
                Configuration.Instance.Connectivity = false;
                _dataservice.AuthenticationFail(Resources.UnExpectedError, false);
                return OperationResult.Failure;
            }

            if (token.StatusCode == 0)
            {
                Configuration.Instance.Connectivity = false;
                _dataservice.AuthenticationFail(InternetConnectivity.IsInternetAvailable() ? Resources.DomainNotReachable : Resources.NetworkError, false);
                return OperationResult.Failure;
            }
            else if (token.StatusCode == (int)HttpStatusCode.InternalServerError)
            {
                Configuration.Instance.Connectivity = false;
                _dataservice.AuthenticationFail(Resources.InternalError, false);
                return OperationResult.Failure;
            }

            return OperationResult.InProgress;
        }

        /// <summary>
        /// Completes sign-in for a fetched security profile. A SAML profile gets its token from the
        /// browser flow and clears the stored password; any other profile asks the data service for
        /// credentials and runs the password grant. On success both paths store the user, token,
        /// refresh token, IDs and LoggedIn in Configuration, record consent, save Configuration and
        /// raise DataPublisher. Any exception, including one rethrown by SAML_Flow, returns Error.
        /// </summary>
        private OperationResult Authorization(UserSecurityProfile user_security_profile, string userName)
        {
            OAuthResponse response = null;
            string Password = string.Empty;
            try
            {
                // The type string is upper-cased before it is compared with the enum name, so
                // "saml" and "Saml" also take this branch.
                if (user_security_profile.AuthenticationTypeString.ToUpper() == SeldaNixDataType.SAML.ToString())
                {
                    response = SAML_Flow(user_security_profile.EnterpriseId, userName);
                    if (response == null)
                    {
                        Logger.Info(Resources.LogUserNameAuthentication);
                        return OperationResult.Failure;
                    }
                    Configuration.Instance.Password = "";
                }
                else
                {
                    var data = _dataservice.GetData(SeldaNixDataType.UserCredentials, userName);
                    if (data == null)
                    {
                        return OperationResult.Failure;
                    }
                    // An empty user name from the data service means the account was changed, so
                    // the whole sign-in restarts from SecurityAuthentication.
                    data.TryGetValue(eKey.UserName, out userName);
                    if (string.IsNullOrEmpty(userName))
                    {
                        Logger.Info(USERCHANGE);
                        return SecurityAuthentication();
                    }

                    data.TryGetValue(eKey.PassWord, out Password);


                    IServerResponse tokenResponse = ReturnAccessToken(userName, Password, Resources.SeldaNixOAuthTokenUrl);

                    OperationResult connectivity = CheckConnectivity(tokenResponse);
                    if (connectivity == OperationResult.Failure) return connectivity;

                    // The cast gives an OAuthResponse here. The only other results
                    // ReturnAccessToken can produce on this path are null and a status-0
                    // SecurePerimeterResponse, and CheckConnectivity has already turned both into
                    // Failure.
                    response = tokenResponse as OAuthResponse;

                    // Only 200 or 401 can arrive here. A nonzero fdsCode marks the account locked;
                    // otherwise the data service is told the credentials were wrong. Either way
                    // Authorization calls itself, which asks the data service for credentials
                    // again, so retries continue until one of the earlier returns is taken or an
                    // exception occurs.
                    if (response.StatusCode != (int)HttpStatusCode.OK || response.AccessToken == null)
                    {
                        if(response.fdsCode != 0)
                        {
                            Configuration.Instance.IsAccountLocked = true;
                            return Authorization(user_security_profile, userName);
                        }
                        _dataservice.AuthenticationFail(Resources.InvalidCredentials, false);
                        Logger.Info("User entering Invalid UserName/Password");

                        return Authorization(user_security_profile, userName);
                        
                    }
                    else
                    {
                        // Only a password that produced a token is kept; the SAML branch clears
                        // the stored password instead.
                        Configuration.Instance.Password = Password;
                    }
                }

                // GetUserName returns the server's Username and also fills UserFullName; when it
                // returns nothing, the sign-in name becomes the display user.
                string fullName = GetUserName(response.AccessToken, response.Scope.User);

                Configuration.Instance.User = string.IsNullOrEmpty(fullName) ? userName : fullName;
                // Saving the whole serialized reply lets GetUserLoginAccess and CheckValidToken
                // deserialize the token later without signing in again.
                Configuration.Instance.Token = Utility.Serialize<OAuthResponse>(response);
                Configuration.Instance.RefreshToken = response.RefreshToken;
                Configuration.Instance.UserId = response.Scope.User;
                Configuration.Instance.EnterpriseId = user_security_profile.EnterpriseId;
                Configuration.Instance.LoggedIn = true;

                // Consent failures are logged inside UpdateUserConsent and its result is not
                // checked, so they do not stop sign-in.
                UpdateUserConsent(response.Scope.User, response.AccessToken);
                Logger.Info(string.Format(Resources.LogSaveUserDetails, Configuration.Instance.User));
                // Configuration is saved before subscribers are notified with false as the sender
                // value.
                _repository.Save<Configuration>(Configuration.Instance);
                OnDataPublisher(false);
                return OperationResult.Success;

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(Resources.LogExcSecurityAuthentication, ex.StackTrace), ex);
                return OperationResult.Error;
            }
        }

        /// <summary>
        /// Fetches the security profile for username and returns it with StatusCode set to the HTTP
        /// status. With no body it returns an empty profile holding that status (0 when no answer
        /// arrived), so CheckConnectivity can still classify it. Returns null when ApiUrl or
        /// username is empty, RestSharp returns no response object, or the request throws. Example:
        /// a 500 with no body gives a profile with StatusCode 500, which CheckConnectivity reports
        /// as an internal error.
        /// </summary>
        private IServerResponse GetSecurityProfile(string username)
        {
            if (!string.IsNullOrEmpty(ApiUrl) && !string.IsNullOrEmpty(username))
            {
                if (ApiUrl.Contains(STAGE_APIDOMAIN) || ApiUrl.Contains(QA_APIDOMAIN))
                {
                    // For URLs containing the stage or QA domain, sets the process-wide
                    // ServicePointManager callback. It accepts a certificate only when there are
                    // no SSL policy errors, and it stays in place for every later HTTPS request in
                    // the process.
                    ServicePointManager.ServerCertificateValidationCallback = delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                }
                Logger.Info(string.Format(Resources.LogGetSecurityProfile, username));

                var client = new RestClient(ApiUrl);
                client.Proxy = System.Net.WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                var request = new RestRequest(string.Format(Resources.CyreTroProfileUrl, username), Method.GET);
                try
                {

                    var response = client.Execute<UserSecurityProfile>(request);

                    // Detailed diagnostics are logged only before sign-in completes; once LoggedIn
                    // is set, a single line is written instead.
                    if (!Configuration.Instance.LoggedIn)
                    {
                        Logger.Info("Security Profile API invoked =>" + string.Format(Resources.CyreTroProfileUrl, username));
                        



                        if (response != null)
                        {
                            Logger.Info("Server Information = " + response.Server);

                            if (response.Data != null)
                                Logger.Info("Security Profile Data = " + response.Data.EnterpriseId + "," + response.Data.AuthenticationTypeString + "," + response.Data.StatusCode);
                        }
                    }
                    else
                    {
                        Logger.Info("Already signed in as =>" + username);
                    }


                    if (response != null )
                    {
                        if (response.Data != null)
                        {
                            // The HTTP status overwrites whatever deserialization put into
                            // StatusCode, so CheckConnectivity sees the transport result.
                            response.Data.StatusCode = (int)response.StatusCode;
                        }
                        else
                        {
                            UserSecurityProfile fakeProfile = new UserSecurityProfile();
                            if (  (int)response.StatusCode == 0 )
                            {
                                fakeProfile.StatusCode = 0;
                            }
                            else
                            {
                                fakeProfile.StatusCode = (int)response.StatusCode;
                                Logger.Info("Security Profile Data was not obtained but network is up. Corresponding details =>");
                                Logger.Info("Status code = " + response.StatusCode);
                                Logger.Info("Status description = " + response.StatusDescription);
                                Logger.Info("Response content = " + response.Content);
                                Logger.Info("Returning null.");
                            }

                            return fakeProfile;
                        }

                        return response.Data;
                        
                        
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Resources.LogExcGetSecurityProfile, ex);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Raises DataPublisher with the boxed isSync value as sender; a null isSync means no
        /// notification. Copying the handler to a local first keeps an unsubscribe between the null
        /// check and the call from invoking null.
        /// </summary>
        public void OnDataPublisher(bool ? isSync)
        {
            EventHandler handler = DataPublisher;
            if(handler != null && isSync.HasValue)
            {
                handler(isSync.Value, new EventArgs());
            }
        }

        /// <summary>
        /// Starts a full sign-in. It marks connectivity as up, asks the data service for the latest
        /// user name (passing ChangedUserName through) and fetches that user's profile while the
        /// progress indicator is on. It stops with Failure if the data service returns nothing or
        /// the profile check fails. Otherwise it clears the account-locked flag and returns
        /// Authorization's result.
        /// </summary>
        private OperationResult SecurityAuthentication(string ChangedUserName=null)
        {
            maxPwdAttempt = 0;
            string username = string.Empty;
            try
            {
                Configuration.Instance.Connectivity = true;
                Dictionary<eKey, string> data = _dataservice.GetData(SeldaNixDataType.LatestUserName, ChangedUserName);
                _dataservice.Progress(true);
                if (data == null)
                {
                    return OperationResult.Failure;
                }

                data.TryGetValue(eKey.UserName, out username);
                // The as-cast is null when GetSecurityProfile returned null, which
                // CheckConnectivity reports as an unexpected error.
                var profile = GetSecurityProfile(username) as UserSecurityProfile;
                _dataservice.Progress(false);
                OperationResult connectivity = CheckConnectivity(profile);

                

                if (connectivity == OperationResult.Failure) return connectivity;

                // The lock flag resets for each new sign-in; Authorization sets it again if the
                // password grant reports fdsCode.
                Configuration.Instance.IsAccountLocked = false;
                return Authorization(profile, username);
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcSecurityAuthentication, ex);
                return OperationResult.Error;
            }
        }

        /// <summary>
        /// POSTs a password-grant body to security_profile_url and chooses the reply model from the
        /// URL: a URL containing "saml" is read as a SAMLResponseModel and returned as is, possibly
        /// null. Otherwise the result is normalized. It is null when ApiUrl or username is empty or
        /// an exception occurs, and a bare status-0 response when there is no body or no HTTP
        /// status. In all other cases it is the OAuthResponse, with StatusCode 200 only if the
        /// status was OK and a token is present, else 401.
        /// </summary>
        private IServerResponse ReturnAccessToken(string username, string password, string security_profile_url)
        {
            try
            {
                if ((!string.IsNullOrEmpty(ApiUrl) && !string.IsNullOrEmpty(username)))
                {
                    var client = new RestClient(ApiUrl);
                    client.Proxy = WebRequest.DefaultWebProxy;
                    client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    Logger.Info(string.Format(Resources.LogReturnAccessToken, username));
                    var request = new RestRequest(security_profile_url, Method.POST);



                    string body = Utility.Serialize<OAuthRequest>(new OAuthRequest
                    {
                        UserName = username,
                        Password = password
                    });

                    request.AddParameter(APPARAM, body, ParameterType.RequestBody);
                    request.RequestFormat = DataFormat.Json;
                    
                    // The SAML path sends the same password-grant body, with the empty password
                    // that SAML_Flow passes.
                    if (security_profile_url.Contains("saml"))
                    {
                        Logger.Info("Using SAMLResponseModel");
                        var response = client.Execute<SAMLResponseModel>(request);

                        return response.Data;
                    }
                    else
                    {
                        Logger.Info("Using OAuthResponse");
                        var response = client.Execute<OAuthResponse>(request);

                        // Status 0 means RestSharp got no HTTP answer. Both cases become a bare
                        // status-0 result, which CheckConnectivity reports as a network or domain
                        // problem.
                        if (response.Data == null || (int)(response.StatusCode) == 0)
                        {
                            SecurePerimeterResponse _response = new SecurePerimeterResponse();
                            _response.StatusCode = 0;

                            return _response;
                            
                        }
                        else
                        {
                            if (response.Data != null)
                            {
                                response.Data.fdsCode = ((response.Content != null ) && response.Content.Contains("fdsCode")) ? 16 : 0;
                                 
                                // Example: HTTP 400 whose body deserializes without an
                                // access_token becomes 401, and HTTP 200 with a token keeps 200,
                                // so callers never see any other status from this endpoint.
                                if (response.Data.AccessToken == null || ( response.StatusCode != HttpStatusCode.OK))
                                {
                                    response.Data.StatusCode = (int)HttpStatusCode.Unauthorized;
                                }
                                
                                else if (response.Data.AccessToken != null)
                                {
                                    response.Data.StatusCode = (int) response.StatusCode;
                                }
                            }

                            return response.Data;
                            
                        }
                    }

                    
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcReturnAcceToken, ex);
                return null;
            }
        }


        /// <summary>
        /// Runs the refresh grant with the stored refresh token. On success the result becomes the
        /// saved token: it is serialized into Configuration.Token, the configuration is saved, and
        /// DataPublisher fires with isSync (skipped when null). Any failure returns null without
        /// storing a new token.
        /// </summary>
        private IServerResponse GetAccessTokenFromRefreshToken_Complete(bool? isSync)
        {
            try
            {
                IServerResponse refTknResponse = GetAccessTokenFromRefreshToken(Configuration.Instance.RefreshToken);
                
                if (refTknResponse == null)
                {
                    return null;
                }
                else
                {
                    OAuthResponse responseData = null;
                    if( refTknResponse is OAuthResponse)
                        responseData = refTknResponse as OAuthResponse;
                    if (responseData == null)
                        return null;
                    
                    //Response may not contain refreh_token
                    responseData.RefreshToken = Configuration.Instance.RefreshToken;
                    Configuration.Instance.Token = Utility.Serialize<OAuthResponse>(responseData);
                    _repository.Save<Configuration>(Configuration.Instance);
                    OnDataPublisher(isSync);
                    return responseData;
                    
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Exception in returning access token from refresh token =>\n Stack Trace =>" + ex.StackTrace);
                return null;
            }
        }

        //Actual SAML flow has 3 steps
        //In Step 1: Get access token for SP
        //In Step 2: If user is successfully authorized, SP returns IDP Login URL for the Service authentication. Open Browser for service authentication.
        //In Step 3: Once user successfully authenticated, User authorization is done by calling annyotaion request api with username.   
        private OAuthResponse SAML_Flow(long enterprise_id, string userName)
        {
            // Requests the SAML start data for the enterprise and hands the IdP login URL to the
            // data service through SetData. It then asks the data service for the SAML result and
            // deserializes its SAMLResponse entry as the token. Returns null when either step
            // yields nothing. Exceptions, including a missing SAMLResponse key, are logged and
            // rethrown to Authorization's catch, which returns Error.
            try
            {
                SAMLResponseModel samlResponse = ReturnAccessToken(userName, "", string.Format(Resources.SeldaNixSAMLAccessTokenUrl, enterprise_id)) as SAMLResponseModel;
                if (samlResponse != null)
                {
                    string idpLoginUrl = samlResponse.idPLoginUrl;
                    Logger.Info(Resources.LogSAMLIdpURL);
                    
                    Dictionary<eKey, string> param = new Dictionary<eKey, string>();
                    param.Add(eKey.Url, idpLoginUrl);

                    // The URL is passed under the LatestUserName data type with key Url.
                    _dataservice.SetData(param, SeldaNixDataType.LatestUserName);

                    Dictionary<eKey, string> seldaNixToken = _dataservice.GetData(SeldaNixDataType.SAML);

                    // A null dictionary ends the flow with null, which Authorization turns into
                    // Failure.
                    if (seldaNixToken == null) { return null; }
                    
                    return Utility.Deserialize<OAuthResponse>(seldaNixToken[eKey.SAMLResponse]);

                }

                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcSAMLFLOW, ex);
                throw ex;
            }
        }

        /// <summary>
        /// POSTs a refresh_token grant to the same token URL the password grant uses; the
        /// grant_type preset in OAuthRequestRefreshToken tells them apart. Returns the reply only
        /// on HTTP 200.
        /// </summary>
        private IServerResponse GetAccessTokenFromRefreshToken(string refresh_token )
        {
            try
            {
                var client = new RestClient(ApiUrl);
                client.Proxy = System.Net.WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                Logger.Info(REFRESHTOKENINFO);
                var request = new RestRequest(Resources.SeldaNixOAuthTokenUrl, Method.POST);
                string body = Utility.Serialize<OAuthRequestRefreshToken>(new OAuthRequestRefreshToken
                {
                    RefreshToken = refresh_token
                });

                request.AddParameter(APPARAM, body, ParameterType.RequestBody);
                request.RequestFormat = DataFormat.Json;
                var response = client.Execute<OAuthResponse>(request);

                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {

                    return response.Data;
                }
                else
                {
                    Logger.Error(REFRESHTOKENERROR);
                    // Only a refusal from the service signs the user out; a request that got no
                    // answer (status 0) keeps the saved sign-in and its refresh token.
                    if (response != null && response.StatusCode != 0)
                    {
                        _repository.Delete();
                        Configuration.Instance.LoggedIn = false;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in returning access token from refresh token =>\n Stack Trace =>" + ex.StackTrace);
                return null;
            }
        }

        private bool HasTokenChanged()
        {
            if (Configuration.Instance.hasTokenChanged)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// PUTs the consent body, whose location is the UserConsent default, to the user's consent
        /// path with the token in the query string. A non-200 answer is only logged and its Data is
        /// still returned; exceptions are logged and give null.
        /// </summary>
        private IServerResponse UpdateUserConsent(string user, string accesstoken)
        {
            try
            {
                UserConsent user_consent = new UserConsent();
                var client = new RestClient(ApiUrl);
                client.Proxy = System.Net.WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                var request = new RestRequest(string.Format("/v1/user/{0}/consent?access_token={1}", user, accesstoken), Method.PUT);
                request.AddParameter(APPARAM, Utility.Serialize<UserConsent>(user_consent), ParameterType.RequestBody);
                request.RequestFormat = DataFormat.Json;
                var response = client.Execute<OAuthResponse>(request);
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    Logger.Error("Error while updating user consent");
                }
                return response.Data;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to update user consent", ex);
                return null;
            }
        }
    }
}
