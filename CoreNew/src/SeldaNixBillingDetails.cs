/*
 * Asks the SeldaNix billing API over REST for the user's maximum participant hard limit. A 200
 * response returns the limit from its data, and other responses return the
 * DefaultMaxHardParticipantValue resource. An exception returns 100, and serverResp records the
 * status seen.
 */
using RestSharp;
using System;
using System.Net;

namespace CoreNew
{
    public class SeldaNixBillingDetails
    {
        private static string ApiUrl
        {
            get
            {
                return Infrastructure.Model.Settings.SeldaNixApiUrl;
            }
        }

        Infrastructure.IServerResponse serverResp;
        private static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Fetches the maximum participant hard limit from the billing info API
        /// </summary>
        public int FetchBillingInfo(string userId, string accessToken)
        {
            var client = new RestClient(ApiUrl);
            // Uses the process-wide default proxy and sets its credentials to the current user's
            // network credentials, which changes that shared proxy object for other requests too.
            client.Proxy = WebRequest.DefaultWebProxy;
            client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            serverResp = new Security.SeldaNix.SecurePerimeter.SecurePerimeterResponse();
            var request = new RestRequest(string.Format(Resources.SeldaNixBillingInfoUrl, userId,accessToken), Method.GET);
            try
            {
                var response = client.Execute<SeldaNix.Models.BillingInfo>(request);
                if (response != null)
                {
                    // serverResp is new on each call, so only a 500 or a 200 sets its code; a 404,
                    // for example, falls through to the resource default.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        serverResp.StatusCode = (int)HttpStatusCode.InternalServerError;
                    }
                    else if (response.StatusCode == HttpStatusCode.OK)
                    {
                        serverResp.StatusCode = (int)HttpStatusCode.OK;
                    }
                    if (serverResp.StatusCode == (int)HttpStatusCode.OK)
                    {
                        // Return the details fetched form the BillingInfo API
                        return response.Data != null ? response.Data.maxParticipantsHardLimit
                                                        : Int32.Parse(Resources.DefaultMaxHardParticipantValue);
                    }
                }
                else
                {
                    serverResp.StatusCode = 0;
                }
                return Int32.Parse(Resources.DefaultMaxHardParticipantValue);
            }
            catch (Exception e)
            {
                Logger.Error("Error in fetching Billing Information =>", e);
                serverResp.StatusCode = 0;
                // Int32.Parse failures on the resource value also land here, so a non-numeric
                // resource value yields 100 as well.
                return 100;
            }

        }

    }

}
