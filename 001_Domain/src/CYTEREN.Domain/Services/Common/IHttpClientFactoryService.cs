/*
 * An empty interface; its implementation adds only a static user agent string.
 */
namespace CYTEREN.Domain.Services.Common;

public interface IHttpClientFactoryService
{
}
