/*
 * Exceptions that carry an HTTP status along with the message. The status defaults to 400 Bad
 * Request and the extra numeric code defaults to 0. The passport-type variant reports an
 * unsupported type with 501 Not Implemented.
 */
using System;
using System.Net;

namespace ElbeZa.Entities
{
    public class HttpResponseException : Exception
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public int StatusCode { get; set; }

        public HttpResponseException(string msg, HttpStatusCode httpStatusCode = HttpStatusCode.BadRequest, int statusCode = 0)
            : base(msg)
        {
            HttpStatusCode = httpStatusCode;
            StatusCode = statusCode;
        }
    }

    public class HttpResponseExceptionPassportType : HttpResponseException
    {
        public HttpResponseExceptionPassportType(string passportType)
            :base($"Nieobsługiwany typ paszportu: {passportType}", HttpStatusCode.NotImplemented)
        {
        }
    }
}
