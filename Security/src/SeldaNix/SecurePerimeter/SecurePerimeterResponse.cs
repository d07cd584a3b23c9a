/*
 * Base type for the request and reply models, supplying the StatusCode that code fills in from the
 * HTTP result, either through the constructor or by assignment.
 */
using Infrastructure;
using System.Runtime.Serialization;

namespace Security.SeldaNix.SecurePerimeter
{
    [DataContract]
    public class SecurePerimeterResponse : IServerResponse
    {
        public int StatusCode { get; set; }

        public SecurePerimeterResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public SecurePerimeterResponse() { }

    }
}
