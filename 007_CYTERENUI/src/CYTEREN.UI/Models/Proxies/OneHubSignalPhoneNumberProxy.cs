/*
 * Exposes a signal phone number's enabled and visible flags for binding. Both are copied from the
 * model, and Enabled is then kept in step with EnabledChanged until Dispose releases _cleanUp.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Proxies;

public sealed class OneHubSignalPhoneNumberProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private readonly OneHubSignalPhoneNumber _oneHubSignalPhoneNumber;

   private bool _enabled;
   public bool Enabled
   {
      get => _enabled;
      set => SetAndRaise(ref _enabled, value);
   }

   private bool _visible;
   public bool Visible
   {
      get => _visible;
      set => SetAndRaise(ref _visible, value);
   }

   /// <summary>
   /// Reads through two levels of the wrapped model on each access.
   /// </summary>
   public string Id => _oneHubSignalPhoneNumber.PhoneNumber.Id;

   private readonly CompositeDisposable _cleanUp = [];

   public OneHubSignalPhoneNumberProxy(OneHubSignalPhoneNumber oneHubSignalPhoneNumber)
   {
      _oneHubSignalPhoneNumber = oneHubSignalPhoneNumber;
      Enabled = oneHubSignalPhoneNumber.Enabled;
      // Visible is copied once here; only Enabled is tracked below.
      Visible = oneHubSignalPhoneNumber.Visible;

      oneHubSignalPhoneNumber.EnabledChanged.Track(enabled => Enabled = enabled, _cleanUp);
   }

   public void Dispose()
   {
      _cleanUp?.Dispose();
   }
}
