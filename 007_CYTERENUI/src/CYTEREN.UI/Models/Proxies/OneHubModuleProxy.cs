/*
 * Bindable view of a module's name, active flag and visibility. The values are copied at
 * construction and then updated from the module's change streams, whose handlers are tied to
 * _cleanUp. Dispose releases them once, guarded by _disposed, and afterwards the proxy keeps its
 * last values.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Module.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Proxies;

public sealed class OneHubModuleProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private bool _disposed;

   internal OneHubModule Module { get; }

   private string _name;
   public string Name
   {
      get => _name;
      set => SetAndRaise(ref _name, value);
   }

   private bool _isActive;
   public bool IsActive
   {
      get => _isActive;
      set => SetAndRaise(ref _isActive, value);
   }

   private bool _visible;
   public bool Visible
   {
      get => _visible;
      set => SetAndRaise(ref _visible, value);
   }

   public string Id => Module.Id;

   private readonly CompositeDisposable _cleanUp = [];

   public OneHubModuleProxy(OneHubModule module)
   {
      Module = module;
      Name = module.Name;
      IsActive = module.IsActive;
      Visible = module.Visible;

      // Seeding comes before tracking, so the properties hold the current values even if no change
      // is ever pushed.
      module.NameChanged.Track(value => Name = value, _cleanUp);
      module.IsActiveChanged.Track(value => IsActive = value, _cleanUp);
      module.VisibleChanged.Track(value => Visible = value, _cleanUp);
   }

   public void Dispose()
   {
      if (_disposed)
         return;

      _cleanUp?.Dispose();
      _disposed = true;
   }
}
