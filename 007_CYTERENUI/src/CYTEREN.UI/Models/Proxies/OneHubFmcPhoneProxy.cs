/*
 * Exposes one FMC phone's number and enabled flag as bindable properties, seeded from the model
 * and refreshed from its NumberChanged and EnabledChanged streams until Dispose.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.FmcPhone.Models;

namespace CYTEREN.UI.Models.Proxies;

public class OneHubFmcPhoneProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private readonly IDisposable _cleanUp;
   internal OneHubFmcPhone OneHubFmcPhone { get; }

   private string _number;
   public string Number
   {
      get => _number;
      set => SetAndRaise(ref _number, value);
   }
   private bool _enabled;
   public bool Enabled
   {
      get => _enabled;
      set => SetAndRaise(ref _enabled, value);
   }

   public string Id => OneHubFmcPhone.Id;

   public OneHubFmcPhoneProxy(OneHubFmcPhone oneHubFmcPhone)
   {
      OneHubFmcPhone = oneHubFmcPhone;
      Number = oneHubFmcPhone.Number;
      Enabled = oneHubFmcPhone.Enabled;
      // Initial values are copied before subscribing; each later push replaces them, and
      // SetAndRaise skips the notification when the value is unchanged.
      var numberRefresher = oneHubFmcPhone.NumberChanged.Subscribe(number => Number = number);
      var enabledRefresher = oneHubFmcPhone.EnabledChanged.Subscribe(enabled => Enabled = enabled);
      // Both subscriptions are bundled into one disposable so that Dispose ends them together.
      _cleanUp = Disposable.Create(() =>
      {
         numberRefresher.Dispose();
         enabledRefresher.Dispose();
      });
   }

   public void Dispose()
   {
      _cleanUp?.Dispose();
   }
}
