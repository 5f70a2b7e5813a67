using CYTEREN.Domain.Services.System.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.System;

/// <summary>
/// What the server tells about itself at the UCI login: its version and the port of its web server.
/// </summary>
public class OneHubSystemService : IOneHubSystemService
{
    private IUciConnectionService? _uciConnectionService;

    public OneHubSystemService(IUciConnectionService? uciConnectionService = null)
    {
        _uciConnectionService = uciConnectionService;
    }

    private IUciConnectionService UciConnectionService => _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);

    public Version? ServerVersion => UciConnectionService.ServerVersion;

    public OneHubWebServerConfig? WebServerConfig =>
        UciConnectionService.WebPort > 0 ? new OneHubWebServerConfig { Port = UciConnectionService.WebPort } : null;
}
