/*
 * Read-only server version and web server config, each possibly null.
 */
using CYTEREN.Domain.Services.System.Models;

namespace CYTEREN.Domain.Services.System;

public interface IOneHubSystemService
{
    Version? ServerVersion { get; }
    OneHubWebServerConfig? WebServerConfig { get; }
}
