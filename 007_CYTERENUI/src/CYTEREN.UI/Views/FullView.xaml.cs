/*
 * Code-behind for the main view. On each activation it connects buttons and menu items to
 * view-model commands and one-way binds child control view models, counters, the logo, the
 * workspace list and the selected workspace's frames. It also two-way binds the popup toggle
 * buttons. Everything subscribed there is disposed together on deactivation. A list selection made
 * by the user flows back through CommandSetSelectedWorkspace, while SelectedWorkspace flows into
 * the list. A web view obtained from the custom view locator is moved into or out of a stack panel
 * whenever LoadNeonViewGlobalRequired changes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;
using Splat;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels;
using CYTEREN.UI.ViewModels.Workspaces;
using CYTEREN.UI.Views.Widgets.WebViews;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views
{
    public partial class FullView : Splat.IEnableLogger
    {
        /// <summary>
        /// Height in WPF device-independent units.
        /// </summary>
        public static readonly double TitleBarHeight = 58d;

        /// <summary>
        /// Built once at type initialization from TitleBarHeight, so it is an absolute (pixel-unit)
        /// GridLength of 58.
        /// </summary>
        public static GridLength TitleBarGridLength = new GridLength(TitleBarHeight);

        public FullView()
        {
            // Creates the named XAML elements (buttons, list box, containers) that the bindings
            // and handlers below refer to.
            InitializeComponent();

            # region ViewModel bindings

            // Runs each time the view activates, and its disposable is disposed on deactivation.
            // Every subscription below must end with DisposeWith(disposable), or it would survive
            // deactivation and be added again on the next activation.
            this.WhenActivated(


                disposable =>
                {
                    # region Command bindings

                    // PreviewKeyUp tunnels from the root, so Escape is seen here even when a child
                    // has focus. Unchecking the toggle propagates through the two-way binding
                    // below and sets FocusAreaViewModel.IsPopupOpen to false.
                    this.Events()
                        .PreviewKeyUp
                        .Where(
                            e => e.Key == Key.Escape
                        )
                        .Subscribe(
                            _ => ToggleButtonOwnPresence.IsChecked = false
                        )
                        .DisposeWith(disposable);

                    // A ContextMenu normally opens on right-click, so a left click opens it
                    // explicitly here.
                    ButtonHelp
                        .Events()
                        .Click
                        .Subscribe(
                            e =>
                            {
                                var contextMenu = ButtonHelp.ContextMenu;
                                // With no menu assigned, the click is ignored and left unhandled.
                                if (contextMenu == null) return;
                                contextMenu.IsOpen = true;
                                // Marks the click handled so it does not continue routing up the
                                // tree.
                                e.Handled = true;
                            }
                        )
                        .DisposeWith(disposable);

                    this.BindCommand(
                            ViewModel,
                            vm => vm.CommandOpenSettingsDialog,
                            v => v.ButtonSettings
                        )
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandOpenHelpAreaLink, v => v.MenuItemHelpArea)
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandOpenCreateSupportPackageDialog, v => v.MenuItemCreateSupportPackage)
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandOpenAboutDialog, v => v.MenuItemAbout)
                        .DisposeWith(disposable);

                    // SelectedWorkspace is passed as the command parameter, so edit, delete and
                    // both move commands act on the workspace the view model currently has
                    // selected.
                    this.BindCommand(ViewModel, vm => vm.CommandEditWorkspace, v => v.MenuItemEditWorkspace, vm => vm.SelectedWorkspace)
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandDeleteWorkspace, v => v.MenuItemDeleteWorkspace, vm => vm.SelectedWorkspace)
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandWorkspaceMovePositionUp, v => v.MenuItemWorkspaceMoveUp, vm => vm.SelectedWorkspace)
                        .DisposeWith(disposable);

                    this.BindCommand(ViewModel, vm => vm.CommandWorkspaceMovePositionDown, v => v.MenuItemWorkspaceMoveDown, vm => vm.SelectedWorkspace)
                        .DisposeWith(disposable);

                    #endregion

                    #region ViewModels

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.OwnPresenceViewModel,
                            v => v.ControlOwnPresence.ViewModel
                        )
                        .DisposeWith(disposable);

                    // The counter value is shown as the badge text, converted to a string by the
                    // binding.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.NotificationCounter,
                            v => v.TextBlockNotificationCounter.Text
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.FocusAreaViewModel,
                            v => v.ControlFocusArea.ViewModel
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.QuickSearchViewModel,
                            v => v.ControlQuickSearch.ViewModel
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.TopBarVipsViewModel,
                            v => v.ControlVips.ViewModel
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.QuickCallManagerViewModel,
                            v => v.ControlQuickCallManager.ViewModel
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.CreateWorkspaceViewModel,
                            v => v.ControlCreateWorkspace.ViewModel
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.QuickAudioViewModel,
                            v => v.ControlQuickAudio.ViewModel
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region HoverText

                    // The same counter feeds the tooltip: the localized template receives the
                    // count as format argument 0, so a count of 3 is inserted wherever that
                    // template places {0}.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.NotificationCounter,
                            v => v.BorderNotificationCounter.ToolTip,
                            x => string.Format(LocalizationResource.MainNotificationCounterTooltip, x)
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region BitmapImage´s

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.ImageUriLogo,
                            v => v.SvgImageLogo.Source
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region Lists

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.Workspaces,
                            v => v.ListBoxWorkspaces.ItemsSource
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region Objects

                    // View-model-to-list direction only. The opposite direction, a user click,
                    // goes through the command subscription further down.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.SelectedWorkspace,
                            v => v.ListBoxWorkspaces.SelectedItem
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region Lazy bindings

                    // Chained property path: the grid's frames are re-evaluated when either
                    // SelectedWorkspace or its WorkspaceFrames property changes.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.SelectedWorkspace.WorkspaceFrames,
                            v => v.WorkspaceGrid.WorkspaceFrames
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region Convert bindings

                    // The flag drives two indicators, this one and the one on the About menu item
                    // below, each with its own converter instance.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.IsUpdateAvailable,
                            v => v.EllipseIsUpdateAvailable.Visibility,
                            new BooleanToVisibilityTypeConverter()
                        )
                        .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.IsUpdateAvailable,
                            v => v.EllipseAboutIsUpdateAvailable.Visibility,
                            new BooleanToVisibilityTypeConverter()
                        )
                        .DisposeWith(disposable);

                    # endregion

                    #region Bind reverse - PopUpWindows

                    // Two-way: clicking the toggle opens or closes the audio popup, and when the
                    // view model closes the popup the button unchecks.
                    this.Bind(
                            ViewModel,
                            vm => vm.QuickAudioViewModel.IsPopupOpen,
                            v => v.ToggleButtonAudio.IsChecked
                        )
                        .DisposeWith(disposable);

                    this.Bind(
                            ViewModel,
                            vm => vm.FocusAreaViewModel.IsPopupOpen,
                            v => v.ToggleButtonOwnPresence.IsChecked
                        )
                        .DisposeWith(disposable);

                    // Unlike the other popups, the create-workspace state lives on the main view
                    // model rather than on the child view model.
                    this.Bind(
                            ViewModel,
                            vm => vm.IsCreateWorkspacePopupOpen,
                            v => v.ToggleButtonAddWorkspace.IsChecked
                        )
                        .DisposeWith(disposable);

                    #endregion

                    #region Workspace frames


                    // WhereNotNull skips empty selections, so deselecting never invokes the
                    // command with null. InvokeCommand only executes when the command can execute,
                    // so a selection made while it cannot is not forwarded.
                    this.WhenAnyValue(x => x.ListBoxWorkspaces.SelectedItem)
                        .WhereNotNull()
                        .Cast<WorkspaceViewModel>()
                        .InvokeCommand(ViewModel, vm => vm.CommandSetSelectedWorkspace)
                        .DisposeWith(disposable);

                    #endregion

                    # region Neon view

                    // WhenAnyValue emits the current value on subscription, so the web view is
                    // loaded or unloaded immediately on every activation, not only on later
                    // changes.
                    this.WhenAnyValue(x => x.ViewModel.LoadNeonViewGlobalRequired)
                        .Subscribe(HandleNeonViewGlobal)
                        .DisposeWith(disposable);

                    # endregion

                    // Mirrors ViewModel into DataContext so any {Binding} expressions in the XAML
                    // resolve against the same view model.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(disposable);
                }
            );

            #endregion
        }

        /// <summary>
        /// Called with every value of LoadNeonViewGlobalRequired; true places the web view in this
        /// view's container, false takes it out.
        /// </summary>
        private void HandleNeonViewGlobal(bool loadNeonViewGlobalRequired)
        {
            // The locator is asked on every change. The direct cast requires ViewLocatorEx.Current
            // to be a CustomViewLocator, while the "as" cast yields null for any other view type.
            var webViewNeonView = ((CustomViewLocator)ViewLocatorEx.Current).GetNeonViewWithAssociatedViewModel() as WebViewNeonView;

            // Without a WebViewNeonView there is nothing to move, so the flag change is ignored.
            if (webViewNeonView is null)
                return;

            if (loadNeonViewGlobalRequired)
            {
                LoadNeonView(webViewNeonView);
            }
            else
            {
                UnloadNeonView(webViewNeonView);
            }
        }

        /// <summary>
        /// Adds the element to StackPanelNeonWebViewContainer, detaching it from its previous host
        /// first.
        /// </summary>
        private void LoadNeonView(System.Windows.UIElement uiElement)
        {
            var collection = StackPanelNeonWebViewContainer.Children;

            // Makes loading idempotent: repeated true values do not add the element twice.
            if (collection.Contains(uiElement))
                return;

            try
            {
                // Must precede Add, because a WPF element can have only one parent and adding one
                // that is still attached elsewhere throws InvalidOperationException.
                RemoveNeonViewFromParentIfRequired(uiElement);
                collection.Add(uiElement);
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, leaving the container unchanged and the view
                // running.
                this.Log().Error(exception);
            }
        }

        /// <summary>
        /// Uses the DisconnectFromAncestor extension with ReactiveContentControl as the ancestor
        /// type; its only caller is LoadNeonView, just before the element is re-parented.
        /// </summary>
        private void RemoveNeonViewFromParentIfRequired(System.Windows.UIElement uiElement)
        {
            uiElement.DisconnectFromAncestor<ReactiveContentControl>();
        }

        /// <summary>
        /// Removes the element from the container without giving it a new parent; it stays detached
        /// until LoadNeonView or other code places it again.
        /// </summary>
        private void UnloadNeonView(System.Windows.UIElement uiElement)
        {
            var collection = StackPanelNeonWebViewContainer.Children;

            // Nothing to do when the element is not in this container, e.g. it was never loaded or
            // already removed.
            if (!collection.Contains(uiElement))
                return;

            try
            {
                collection.Remove(uiElement);
            }
            catch (Exception exception)
            {
                // As with loading, exceptions are logged rather than rethrown.
                this.Log().Error(exception);
            }
        }
    }
}
