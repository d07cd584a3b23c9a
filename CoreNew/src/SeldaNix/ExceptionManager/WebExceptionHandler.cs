/*
 * Maps a WebException that carries an HTTP response to an OperationResult by status code: 403
 * gives AUTHFAILED, 400 gives WEBSERVICE_INVALIDREQUEST, and any other code gives
 * WEBSERVICEFAILED.
 */
using System;
using Infrastructure.Enums;


namespace CoreNew.SeldaNix.ExceptionManager
{
    public class WebExceptionHandler : ExceptionHandler
    {
        public override OperationResult InspectionException(Exception ex)
        {
            // The as-cast yields null for any other exception type, which falls to the
            // WEBSERVICEFAILED branch, as does a WebException with no response.
            System.Net.WebException webException = (ex as System.Net.WebException);
            if (webException != null && webException.Response != null)
            {
                // The using block disposes the response once its status has been read.
                using (System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)webException.Response)
                {
                    try
                    {
                        // The status enum is compared as an integer; for example, Forbidden casts
                        // to 403.
                        switch ((int)res.StatusCode)
                        {
                            case 403:
                                return OperationResult.AUTHFAILED;
                            case 400:
                                return OperationResult.WEBSERVICE_INVALIDREQUEST;
                            default:
                                return OperationResult.WEBSERVICEFAILED;
                        }
                    }
                    catch (Exception)
                    {
                        return OperationResult.WEBSERVICEFAILED;
                    }
                }
            }
            else
            {
                return OperationResult.WEBSERVICEFAILED;
            }
        }
    }
}
