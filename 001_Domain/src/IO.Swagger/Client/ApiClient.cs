using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Sends the requests of the API classes over HTTP (RestSharp) and reads their JSON answers (Newtonsoft.Json).
    /// </summary>
    public class ApiClient
    {
        private readonly Configuration _configuration;

        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiClient" /> class for the base path of the given configuration.
        /// </summary>
        /// <param name="configuration">The configuration whose base path and default headers are used.</param>
        public ApiClient(Configuration configuration)
        {
            _configuration = configuration;
            RestClient = new RestClient(configuration.BasePath);
        }

        /// <summary>
        /// Gets the RestClient.
        /// </summary>
        public RestClient RestClient { get; }

        /// <summary>
        /// Adds a query parameter unless its value is null or empty; a list adds one parameter per element.
        /// </summary>
        public static RestRequest AddQuery(RestRequest request, string name, object value)
        {
            if (value is IEnumerable values && value is not string)
            {
                foreach (var item in values)
                    AddQuery(request, name, item);
            }
            else if (!string.IsNullOrEmpty(ParameterToString(value)))
                request.AddQueryParameter(name, ParameterToString(value));

            return request;
        }

        /// <summary>
        /// Sets the JSON body of a request.
        /// </summary>
        public static RestRequest AddJson(RestRequest request, object body)
        {
            return request.AddStringBody(JsonConvert.SerializeObject(body, SerializerSettings), "application/json");
        }

        /// <summary>
        /// Converts a parameter value to its string form for path and query.
        /// </summary>
        public static string ParameterToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends the request with the default headers, throws what the exception factory makes of a failed response
        /// and deserializes the JSON body.
        /// </summary>
        /// <param name="request">The request with path, query and body set.</param>
        /// <param name="methodName">The name of the API operation (for the error message).</param>
        /// <param name="exceptionFactory">Turns a failed response into an exception.</param>
        public async Task<ApiResponse<T>> CallApiAsync<T>(RestRequest request, string methodName, ExceptionFactory exceptionFactory)
        {
            foreach (var header in _configuration.DefaultHeader)
                request.AddOrUpdateHeader(header.Key, header.Value);

            var response = await RestClient.ExecuteAsync(request);

            var exception = exceptionFactory?.Invoke(methodName, response);
            if (exception != null)
                throw exception;

            var headers = (response.Headers ?? Enumerable.Empty<HeaderParameter>())
                .GroupBy(header => header.Name)
                .ToDictionary(group => group.Key, group => group.Last().Value?.ToString());
            var data = typeof(T) == typeof(object) || string.IsNullOrEmpty(response.Content)
                ? default
                : JsonConvert.DeserializeObject<T>(response.Content, SerializerSettings);

            return new ApiResponse<T>((int)response.StatusCode, headers, data);
        }
    }
}
