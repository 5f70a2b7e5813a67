using System;
using RestSharp;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Makes the exception to throw for the response of an API operation, or null when the response is a success
    /// </summary>
    public delegate Exception ExceptionFactory(string methodName, RestResponse response);
}
