/*
 * Connects a WPF status tile for one entity to its view model with ReactiveUI. On activation it
 * turns hover, double-click and context-menu events into view-model calls, and binds avatar,
 * presence, redirect and call-detail properties onto named elements. Every subscription and
 * binding is added to the activation disposable, so all of them are torn down when the view
 * deactivates and rebuilt on the next activation. The telephony tooltip depends on
 * TelephonyDetail, which a throttled hover asks the view model to fill. The tooltip is kept from
 * opening while that value is null and is forced shut when it becomes null again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.Localization;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views.Controls;

public partial class EntityStatusView : ReactiveUserControl<EntityStatusViewModel>
{
    public EntityStatusView()
    {
        // Creates the named elements that the activation block below subscribes to and binds
        // against.
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // In WPF, marking ToolTipOpening as handled cancels the tooltip, so it only appears
            // once a telephony detail exists to show.
            this.ImageTelephonyStatus.Events().ToolTipOpening
                .Subscribe(e => e.Handled = ViewModel?.TelephonyDetail == null)
                .DisposeWith(disposable);

            // Throttle emits only after 250 ms with no further MouseEnter. Three entries 100 ms
            // apart therefore produce one command call, 250 ms after the last entry, whether or
            // not the pointer is still over the image.
            this.ImageTelephonyStatus.Events().MouseEnter
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandSetTelephonyDetail)
                .DisposeWith(disposable);

            // Uses the same 250 ms throttle pattern to load redirect data on hover, feeding the
            // Redirections list bound further down.
            this.ImageRedirect.Events().MouseEnter
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandSetRedirects)
                .DisposeWith(disposable);
            
            // Select starts the helper once per opening event, passing the current entries, which
            // are null when there is no view model. The empty Subscribe is what activates the
            // pipeline.
            this.GridAvatar.Events().ContextMenuOpening
                .Select(e => ContextMenuHelper.ShowContextMenuAsync(e, this.GridAvatar, ViewModel?.ContextMenuEntries))
                .Subscribe()
                .DisposeWith(disposable);

            // Only the event whose ClickCount is exactly 2 places the call. The first click of a
            // double-click is ignored, and a third rapid click (ClickCount 3) does not place a
            // second call.
            this.GridAvatar.Events().MouseLeftButtonDown
                .Where(e => e.ClickCount == 2)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel,x => x.PlacePrimaryCallCommand)
                .DisposeWith(disposable);

            this.BindCommand(
                ViewModel,
                viewModel => viewModel.GrabCallCommand,
                view => view.ButtonGrabCall)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.DefaultAvatar,
                    view => view.ImageAlien.Source)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.NameInitials,
                    view => view.TextBlockInitials.Text)
                .DisposeWith(disposable);

            // Hides the default avatar image for the None and ExternalContact groups and shows it
            // for every other group.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Group,
                    view => view.ImageAlien.Visibility,
                    group => group == EntityStatusGroup.None || group == EntityStatusGroup.ExternalContact ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyStateImage,
                    view => view.ImageTelephonyStatus.Source)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.ChatPresenceImage,
                    view => view.ImageChatPresence.Source)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.ChatPresenceText,
                    view => view.ImageChatPresence.ToolTip)
                .DisposeWith(disposable);

            // Null is the conversion hint argument; the boolean-to-visibility converter is
            // supplied explicitly as the last argument.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.PresenceStateProxy.DoNotDisturb,
                    view => view.GridImageDnd.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.PresenceStateProxy.RedirectEnabled,
                    view => view.ImageRedirect.Visibility,
                    null,
                    new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // Chooses the header wording from the call state: Inbound gives the "called by" text,
            // and any other state gives the "in call with" text.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.CallState,
                    view => view.ToolTipTelephonyStatus.Header,
                    state => state == OneHubCallState.Inbound ? LocalizationResource.UserStatusCallInfoCalledBy : LocalizationResource.UserStatusCallInfoInCallWith)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Name,
                    view => view.TextBlockCallDescription.Text)
                .DisposeWith(disposable);

            // Collapses the name line when the name is null or empty, so only the number is shown.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Name,
                    view => view.TextBlockCallDescription.Visibility,
                    description => string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);

            // A null or empty number is shown as the localized "unknown" text instead of a blank
            // line.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Number,
                    view => view.TextBlockCallNumber.Text,
                    number => string.IsNullOrEmpty(number) ? LocalizationResource.CommonUnknown : number)
                .DisposeWith(disposable);

            // The Grab elements repeat the same name and number rules for the area shown alongside
            // the grab-call button.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Name,
                    view => view.TextBlockCallDescriptionGrab.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Name,
                    view => view.TextBlockCallDescriptionGrab.Visibility,
                    description => string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.TelephonyDetail.Number,
                    view => view.TextBlockCallNumberGrab.Text,
                    number => string.IsNullOrEmpty(number) ? LocalizationResource.CommonUnknown : number)
                .DisposeWith(disposable);

            // Formatting of the duration is left to the TimeSpan converter.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.CallDuration,
                    view => view.TextBlockCallDuration.Text,
                    null,
                    new TimeSpanTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Redirections,
                    view => view.ItemsControlRedirections.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Name,
                    view => view.GridAvatar.ToolTip)
                .DisposeWith(disposable);

            // Recomputes whenever Avatar or IsUnavailable changes. An unavailable entity gets a
            // greyscale copy of its avatar, and an available one gets the avatar unchanged.
            this.WhenAnyValue(x => x.ViewModel.Avatar, x => x.ViewModel.IsUnavailable,
                              (avatarImageSource, isUnavailable) => isUnavailable ? avatarImageSource.ToGreyScaledBitmapSource() : avatarImageSource)
                .BindTo(this, x => x.ImageAvatar.ImageSource)
                .DisposeWith(disposable);

            // Initials appear only as a fallback: a null avatar together with non-empty initials
            // shows them. An avatar present, or empty initials, collapses them.
            this.WhenAnyValue(x => x.ViewModel.Avatar, x => x.ViewModel.NameInitials,
                              (avatar, nameInitials) => avatar == null && !string.IsNullOrEmpty(nameInitials))
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                .BindTo(this, x => x.GridInitials.Visibility)
                .DisposeWith(disposable);

            // The grab button is visible only while the pointer is over the avatar and the entity
            // is ringing. Leaving the avatar, or the ringing stopping, hides it again.
            this.WhenAnyValue(x => x.GridAvatar.IsMouseOver, x => x.ViewModel.IsRinging,
                              (isMouseOver, isRinging) => isMouseOver && isRinging)
                .Select(shouldShow => shouldShow ? Visibility.Visible : Visibility.Collapsed)
                .BindTo(this, x => x.ButtonGrabCall.Visibility)
                .DisposeWith(disposable);

            // The ToolTipOpening check above only blocks a tooltip from opening. This subscription
            // closes a tooltip that is already open when the detail is cleared, so it does not go
            // on showing stale call data.
            this.WhenAnyValue(x => x.ViewModel!.TelephonyDetail)
                .Where(callInfo => callInfo is null)
                .Subscribe(_ => ToolTipTelephonyStatus.IsOpen = false)
                .DisposeWith(disposable);
        });
    }
}
