using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IO.Swagger.Client
{
    /// <summary>
    /// The base path, the HTTP client and the headers that the API classes of one REST session share
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Turns a response with an HTTP error status, or none at all, into an <see cref="ApiException"/>
        /// </summary>
        public static readonly ExceptionFactory DefaultExceptionFactory = (methodName, response) =>
        {
            var status = (int)response.StatusCode;
            if (status >= 400)
                return new ApiException(status, $"{methodName} failed with HTTP status {status}: {response.Content}", response.Content);
            if (status == 0)
                return new ApiException(status, $"{methodName} got no answer: {response.ErrorMessage}", response.ErrorMessage);
            return null;
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration" /> class for the given base path
        /// </summary>
        /// <param name="basePath">The base path of the REST API (e.g. https://host:port/rest)</param>
        public Configuration(string basePath)
        {
            BasePath = basePath;
            ApiClient = new ApiClient(this);
        }

        /// <summary>
        /// Gets the base path
        /// </summary>
        public string BasePath { get; }

        /// <summary>
        /// Gets the API client that sends the requests of this configuration
        /// </summary>
        public ApiClient ApiClient { get; }

        /// <summary>
        /// Gets the headers sent with every request
        /// </summary>
        public IDictionary<string, string> DefaultHeader { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Adds a default header, replacing one of the same name
        /// </summary>
        /// <param name="key">Header field name.</param>
        /// <param name="value">Header field value.</param>
        public void AddDefaultHeader(string key, string value)
        {
            DefaultHeader[key] = value;
        }
    }
}
