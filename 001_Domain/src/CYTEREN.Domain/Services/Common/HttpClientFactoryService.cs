using System.Reflection;

namespace CYTEREN.Domain.Services.Common;

public class HttpClientFactoryService : IHttpClientFactoryService
{
    /// <summary>
    /// The user agent the client's own HTTP requests name.
    /// </summary>
    public static string UserAgent { get; } = $"CYTEREN/{Assembly.GetExecutingAssembly().GetName().Version}";
}
