/*
 * Fetches meeting-client authentication from the REST backend; the result may be null.
 */
using IO.Swagger.Model;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestNeonService
{
    Task<NeonAuthentication?> GetNeonAuthenticationAsync();
}
