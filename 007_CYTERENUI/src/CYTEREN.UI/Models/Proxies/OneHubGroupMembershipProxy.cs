/*
 * Mirrors a group membership's name, logged-on state and visibility for the UI. The constructor
 * copies the current values and subscribes to the three matching change streams. It bundles those
 * subscriptions into a single disposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Group.Models;

namespace CYTEREN.UI.Models.Proxies;

public class OneHubGroupMembershipProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private readonly IDisposable _cleanUp;

   internal OneHubGroupMembership OneHubGroupMembership { get; }

   private string _name;
   public string Name
   {
      get => _name;
      set => SetAndRaise(ref _name, value);
   }

   private bool _isLoggedOn;
   public bool IsLoggedOn
   {
      get => _isLoggedOn;
      set => SetAndRaise(ref _isLoggedOn, value);
   }

   private bool _visible;
   public bool Visible
   {
      get => _visible;
      set => SetAndRaise(ref _visible, value);
   }

   /// <summary>
   /// Read through from the model on each access, so it raises no change notification.
   /// </summary>
   public string GroupId => OneHubGroupMembership.Id;

   public OneHubGroupMembershipProxy(OneHubGroupMembership oneHubGroupMembership)
   {
      OneHubGroupMembership = oneHubGroupMembership;
      Name = oneHubGroupMembership.Name;
      IsLoggedOn = oneHubGroupMembership.IsLoggedOn;
      Visible = oneHubGroupMembership.Visible;
      var nameRefresher = oneHubGroupMembership.NameChanged.Subscribe(name => Name = name);
      var isLoggedOnRefresher = oneHubGroupMembership.IsLoggedOnChanged.Subscribe(isLoggedOn => IsLoggedOn = isLoggedOn);
      var visibleRefresher = oneHubGroupMembership.VisibleChanged.Subscribe(visible => Visible = visible);
      // Rx's Disposable.Create runs its action only once, so repeated Dispose calls do not dispose
      // the subscriptions twice.
      _cleanUp = Disposable.Create(() =>
      {
         nameRefresher.Dispose();
         isLoggedOnRefresher.Dispose();
         visibleRefresher.Dispose();
      });
   }

   public void Dispose()
   {
      _cleanUp?.Dispose();
   }
}
