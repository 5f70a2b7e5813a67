/*
 * Holds the port of the server's web server.
 */
namespace CYTEREN.Domain.Services.System.Models;

public class OneHubWebServerConfig
{
    public int Port { get; set; }
}
