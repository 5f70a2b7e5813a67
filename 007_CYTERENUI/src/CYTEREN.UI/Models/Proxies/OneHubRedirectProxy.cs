/*
 * Bindable view of one redirect. Target, timeout and the enabled and visible flags are copied from
 * the model and updated from its four change streams. Type, phone number and group flag are read
 * straight from the wrapped model on each access. Dispose releases the tracked handlers through
 * _cleanUp.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Proxies;

public class OneHubRedirectProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private readonly OneHubRedirect _redirect;

   private OneHubRedirectTarget _redirectTarget;
   public OneHubRedirectTarget RedirectTarget
   {
      get => _redirectTarget;
      set => SetAndRaise(ref _redirectTarget, value);
   }

   private TimeSpan _timeout;
   public TimeSpan Timeout
   {
      get => _timeout;
      set => SetAndRaise(ref _timeout, value);
   }

   /// <summary>
   /// Named IsEnabled here, but fed from the model's Enabled value and its EnabledChanged stream.
   /// </summary>
   private bool _isEnabled;
   public bool IsEnabled
   {
      get => _isEnabled;
      set => SetAndRaise(ref _isEnabled, value);
   }
   private bool _visible;
   public bool Visible
   {
      get => _visible;
      set => SetAndRaise(ref _visible, value);
   }

   /// <summary>
   /// These read through _redirect each time and raise no change notifications of their own.
   /// </summary>
   public OneHubRedirectType RedirectType => _redirect.RedirectType;

   public string PhoneNumber => _redirect.PhoneNumber;

   public bool IsGroupRedirect => _redirect.IsGroupRedirect;

   private readonly CompositeDisposable _cleanUp = [];

   public OneHubRedirectProxy(OneHubRedirect redirect)
   {
      _redirect = redirect;
      RedirectTarget = redirect.RedirectTarget;
      Timeout = redirect.Timeout;
      IsEnabled = redirect.Enabled;
      Visible = redirect.Visible;

      redirect.RedirectTargetChanged.Track(redirectTarget => RedirectTarget = redirectTarget, _cleanUp);
      redirect.EnabledChanged.Track(enabled => IsEnabled = enabled, _cleanUp);
      redirect.VisibleChanged.Track(visible => Visible = visible, _cleanUp);
      redirect.TimeoutChanged.Track(timeout => Timeout = timeout, _cleanUp);
   }

   public void Dispose()
   {
      _cleanUp?.Dispose();
   }
}
