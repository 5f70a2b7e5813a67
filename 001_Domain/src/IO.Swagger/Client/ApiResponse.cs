using System.Collections.Generic;

namespace IO.Swagger.Client
{
    /// <summary>
    /// The answer of an API call: status, headers and the deserialized body
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// Gets the status code (HTTP status code)
        /// </summary>
        public int StatusCode { get; }

        /// <summary>
        /// Gets the HTTP headers
        /// </summary>
        public IDictionary<string, string> Headers { get; }

        /// <summary>
        /// Gets the data (parsed HTTP body)
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResponse{T}" /> class.
        /// </summary>
        /// <param name="statusCode">HTTP status code.</param>
        /// <param name="headers">HTTP headers.</param>
        /// <param name="data">Data (parsed HTTP body)</param>
        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
        }
    }
}
