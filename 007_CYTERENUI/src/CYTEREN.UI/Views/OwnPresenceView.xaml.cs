/*
 * Shows the user's own presence in a ReactiveUI control. While the view is active, it binds
 * view-model state to an avatar ring, the avatar image, a chat status image, do-not-disturb and
 * redirect indicators, and a redirect list. Every binding is created in the activation callback
 * and disposed with its disposable, so subscriptions end when the view deactivates. Offline or
 * unavailable states grey out the images and switch the ring to a neutral brush.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.UI.Resources;
using CYTEREN.UI.ViewModels.OwnPresence;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views;

public partial class OwnPresenceView : ReactiveUserControl<OwnPresenceViewModel>
{
    public OwnPresenceView() {
        InitializeComponent();
        // Bindings are set up on activation rather than directly in the constructor, so each
        // activation gets fresh subscriptions tied to that activation's lifetime.
        this.WhenActivated(OnActivated);
    }

    private void OnActivated(CompositeDisposable disposable) {
        this.OneWayBind(ViewModel, viewModel => viewModel.TelephonyStateText, view => view.EllipseAvatar.ToolTip)
            .DisposeWith(disposable);

        // The ring colour is recomputed whenever either the telephony state or IsOffline changes.
        // Offline overrides any state colour.
        this.WhenAnyValue(x => x.ViewModel!.PresenceStateProxy.TelephonyState, x => x.ViewModel!.IsOffline, GetTelephonyStateBrush)
            .BindTo(this, x => x.EllipseAvatar.Stroke)
            .DisposeWith(disposable);

        this.WhenAnyValue(x => x.ViewModel!.PresenceStateProxy.TelephonyState)
            .Select(telephonyState => telephonyState.ToString())
            .BindTo(this, x => x.EllipseAvatar.Tag)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.PresenceStateProxy.DoNotDisturb, view => view.GridImageDnd.Visibility,
                doNotDisturb => doNotDisturb ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.PresenceStateProxy.RedirectEnabled, view => view.ImageRedirect.Visibility,
                isRedirect => isRedirect ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.Redirects, view => view.ItemsControlRedirections.ItemsSource)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.ChatPresenceText, view => view.ImageChatStatus.ToolTip)
            .DisposeWith(disposable);

        this.WhenAnyValue(x => x.ViewModel!.ChatPresenceImage, x => x.ViewModel!.IsOffline,
                (ImageSource chatPresenceImageSource, bool isUnavailable) => {
                    // The chat image is greyed only when the user is offline. Unlike the avatar,
                    // it ignores IsTelephonyUnavailable.
                    if (!isUnavailable) {
                        return chatPresenceImageSource;
                    }

                    return chatPresenceImageSource.ToGreyScaledBitmapSource();
                })
            .BindTo(this, x => x.ImageChatStatus.Source)
            .DisposeWith(disposable);

        this.WhenAnyValue(x => x.ViewModel!.AvatarImage, x => x.ViewModel!.IsTelephonyUnavailable, x => x.ViewModel!.IsOffline,
                (ImageSource avatarImageSource, bool isUnavailable, bool isOffline) => {
                    // The avatar is greyed if either flag is set. For example, a user who is
                    // online but has unavailable telephony still gets a grey avatar.
                    if (!(isUnavailable || isOffline)) {
                        return avatarImageSource;
                    }

                    return avatarImageSource.ToGreyScaledBitmapSource();
                })
            .BindTo(this, x => x.ImageAvatar.ImageSource)
            .DisposeWith(disposable);

        // Mirrors ViewModel into DataContext so plain XAML bindings in this control resolve
        // against the same view model.
        this.WhenAnyValue(x => x.ViewModel)
            .BindTo(this, x => x.DataContext)
            .DisposeWith(disposable);
    }

    /// <summary>
    /// Base500 serves both the unavailable case and any state not listed. The "as Brush" cast
    /// yields null if a resource exists but is not a Brush.
    /// </summary>
    private Brush? GetTelephonyStateBrush(OneHubTelephonyState telephonyState, bool isUnavailable) {
        if (isUnavailable) {
            return FindResource(ResourceKeys.Base500) as Brush;
        }

        return telephonyState switch {
            OneHubTelephonyState.Ready => FindResource(ResourceKeys.Confirmation400) as Brush,
            OneHubTelephonyState.Talking => FindResource(ResourceKeys.Signal500) as Brush,
            OneHubTelephonyState.Dialing => FindResource(ResourceKeys.Warning300) as Brush,
            OneHubTelephonyState.WaitingForExternal => FindResource(ResourceKeys.Queue500) as Brush,
            _ => FindResource(ResourceKeys.Base500) as Brush
        };
    }
}
