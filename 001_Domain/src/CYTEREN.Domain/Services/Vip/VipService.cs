/*
 * Keeps a list of user ids that is read from an XML settings file at construction and written back
 * on each Replace. Details are fetched lazily: the first Connect waits for the connection service
 * to report connected, then loads details for every id into a cache keyed by user id. Replace
 * removes details for ids that were dropped and fetches only the new ones. _vips is shared with
 * the asynchronous loader, which checks it again after each fetch.
 */
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using DynamicData;
using NLog;

namespace CYTEREN.Domain.Services.Vip;

/// <summary>
/// The user's VIPs (user ids), kept in a settings file; their details are put together once they are first shown and the
/// services are connected.
/// </summary>
public class VipService : IVipService
{
    private const string XmlRoot = "Vips";

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly string _filePath;
    private readonly ISourceCache<UserDetails, string> _vipDetails = new SourceCache<UserDetails, string>(userDetails => userDetails.Id);
    private IEntityDetailsFactory? _entityDetailsFactory;
    private readonly IOneHubConnectionService? _oneHubConnectionService;
    private List<string> _vips;
    private bool _detailsLoaded;

    public VipService(IEntityDetailsFactory? entityDetailsFactory = null, string? filePath = null,
        IOneHubConnectionService? oneHubConnectionService = null)
    {
        _entityDetailsFactory = entityDetailsFactory;
        _oneHubConnectionService = oneHubConnectionService;
        _filePath = filePath ?? CommonUtils.GetCombinedSettingsPath("vips.xml");
        // A null result from loading gives an empty list, so Vips is never null.
        _vips = XmlUtils.LoadXmlFile<List<string>>(_filePath, null, XmlRoot) ?? new List<string>();
    }

    public IEnumerable<string> Vips => _vips;

    public IObservable<IChangeSet<UserDetails, string>> Connect()
    {
        if (!_detailsLoaded)
        {
            // The flag is set before subscribing, so a second Connect starts no second load. It
            // also tells Replace that loading has begun.
            _detailsLoaded = true;
            // FirstAsync takes only the first connected status, so the full list loads once. The
            // returned task is not awaited.
            _oneHubConnectionService.EnsureService().ServicesConnectionStatusChanged.FirstAsync(status => status.Connected)
                .Subscribe(status => _ = LoadDetailsAsync(_vips));
        }

        return _vipDetails.Connect();
    }

    public void Replace(List<string> userIds)
    {
        // Duplicates are dropped before saving; for example, [a, b, a] is stored as [a, b].
        _vips = userIds.Distinct().ToList();
        XmlUtils.SaveXmlFile(_filePath, _vips, XmlRoot);

        // ToList takes the keys to remove before any removal runs, because Except is lazy over the
        // cache's own Keys.
        _vipDetails.RemoveKeys(_vipDetails.Keys.Except(_vips).ToList());
        if (_detailsLoaded)
        {
            // Only ids with no cached details are fetched. Before the first Connect nothing is
            // fetched here, because Connect will load the whole list later.
            _ = LoadDetailsAsync(_vips.Except(_vipDetails.Keys).ToList());
        }
    }

    private async Task LoadDetailsAsync(List<string> userIds)
    {
        _entityDetailsFactory = _entityDetailsFactory.EnsureService();
        foreach (var userId in userIds)
        {
            try
            {
                var userDetails = await _entityDetailsFactory.CreateUserDetailsByUserIdAsync(userId);
                // Replace may have removed this id while the await ran; the check keeps it from
                // being added back.
                if (_vips.Contains(userId))
                {
                    _vipDetails.AddOrUpdate(userDetails);
                }
            }
            catch (Exception exception)
            {
                // A failed id is logged and skipped, and the rest of the ids are still loaded.
                Logger.Warn(exception, $"No details for VIP {userId}");
            }
        }
    }
}
