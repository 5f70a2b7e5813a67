/*
 * Mirrors a UCI module instance and exposes its name and active flag both as properties and as
 * change streams. The constructor and Update both go through setters that emit only on real
 * changes.
 */
namespace CYTEREN.Domain.Models.Uci.Module;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using de.cyteren.integration.uci.java.v30.types;

public class UciModule
{
    /// <summary>
    /// The buffer is unbounded, so a late subscriber receives every name set so far, in order.
    /// </summary>
    private readonly ISubject<string>
        _nameChanged =
            new ReplaySubject<string>(); // ReplaySubject ensures the first subscriber gets the Name immediately

    /// <summary>
    /// A plain subject, so only changes made after subscribing arrive, and a module created
    /// inactive emits nothing because IsActive already starts false.
    /// </summary>
    private readonly ISubject<bool> _isActiveChanged = new Subject<bool>();

    internal UciModule(ModuleInstance module)
    {
        Id = module.getInstanceUUID();
        // Name starts out null, so any non-null initial name counts as a change and is emitted
        // here.
        Update(module);
    }

    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<bool> IsActiveChanged => _isActiveChanged.AsObservable();

    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }

    internal void Update(ModuleInstance module)
    {
        SetName(module.getInstanceName());
        SetIsActive(module.getActive().booleanValue());
    }

    private void SetName(string name)
    {
        if (Name == name)
        {
            return;
        }

        Name = name;
        _nameChanged.OnNext(name);
    }

    private void SetIsActive(bool isActive)
    {
        if (IsActive == isActive)
        {
            return;
        }

        IsActive = isActive;
        _isActiveChanged.OnNext(isActive);
    }
}
