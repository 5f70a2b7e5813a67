using System.Security;

namespace CYTEREN.Domain.Services.Authentication.Models;

public class ConnectionSettings
{
    public SecureString Password { get; set; }
}
