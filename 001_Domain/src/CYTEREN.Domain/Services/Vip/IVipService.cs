/*
 * A contract for a stored list of user ids and an observable cache of their details, keyed by id.
 */
using CYTEREN.Domain.Services.Common;
using DynamicData;

namespace CYTEREN.Domain.Services.Vip;

public interface IVipService
{
    IEnumerable<string> Vips { get; }
    IObservable<IChangeSet<UserDetails, string>> Connect();
    void Replace(List<string> userIds);
}
