/*
 * Renders one address-book contact as a card. On activation it does four things: handles the view
 * model's edit-mode interaction, binds the action buttons and status texts, mirrors the view model
 * into DataContext, and rebuilds the details panel whenever Contact changes. Each contact block
 * becomes a separator, a padded header and one grid row per non-empty attribute, and blocks
 * without any filled value are dropped. Telephone and email values become buttons tied to the view
 * model's call and email commands, and they share one context menu whose item copies the clicked
 * button's text to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;
using ReactiveUI;
using ReactiveUI.Validation.Helpers;
using Splat;
using System.Windows;
using CYTEREN.UI.Controls;
using NLog;
using CYTEREN.UI.Views.Widgets.AddressBook.Dialogs;
using CYTEREN.Domain.Services.Contact.Models;
using System.Windows.Controls.Primitives;
using CYTEREN.Localization;
using System.Reactive;
using System.Net.Mail;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Utils;

namespace CYTEREN.UI.Views.Widgets.AddressBook.Dialogs
{
    /// <summary>
    /// Interaktionslogik für AddressBookCardView.xaml
    /// </summary>
    public partial class AddressBookCardView : ReactiveUserControl<AddressBookCardViewModel>
    {
        /// <summary>
        /// One menu instance is attached to every telephone and email button built in
        /// CreateAttributeContent; WPF sets its PlacementTarget to the button that opened it, which
        /// is how CopyToClipboard finds the text to copy.
        /// </summary>
        private ContextMenu _copyToClipboardContextMenu;
        private MenuItem _copyToClipboardMenuItem;

        public AddressBookCardView()
        {
            InitializeComponent();

            // The activation block subscribes to _copyToClipboardMenuItem, so the menu has to
            // exist before the view is first activated.
            CreateCopyToClipboardContextMenu();

            this.WhenActivated(
                (CompositeDisposable disposable) => {

                // Only a view model present at activation gets this handler registered.
                if (ViewModel is not null) {

                    ViewModel.OpenEditMode.RegisterHandler(
                            context => {
                                // The interaction input is a function that takes the hosting
                                // window and returns the dialog result; the view supplies its own
                                // Window and hands the nullable result back as the interaction
                                // output.
                                bool? result = context.Input(Window.GetWindow(this));
                                context.SetOutput(result);
                            })
                        .DisposeWith(disposable);
                }

                // There is one menu item for all buttons, so the handler must work out the source
                // button from the event arguments.
                _copyToClipboardMenuItem.Events().Click
                    .Subscribe(CopyToClipboard)
                    .DisposeWith(disposable);

                this.BindCommand(
                            ViewModel,
                            viewModel => viewModel.OpenEditModeCommand,
                            view => view.ButtonOpenEditMode)
                        .DisposeWith(disposable);

                this.BindCommand(
                            ViewModel,
                            viewModel => viewModel.PlaceCallCommand,
                            view => view.ButtonCall)
                        .DisposeWith(disposable);

                this.BindCommand(
                            ViewModel,
                            viewModel => viewModel.ShowRelatedChatCommand,
                            view => view.ButtonChat)
                        .DisposeWith(disposable);

                this.BindCommand(
                            ViewModel,
                            viewModel => viewModel.SendEmailCommand,
                            view => view.ButtonEmail)
                        .DisposeWith(disposable);

                this.OneWayBind(
                            ViewModel,
                            viewModel => viewModel.EntityStatus,
                            view => view.ContentControlUserStatus.ViewModel)
                        .DisposeWith(disposable);

                this.OneWayBind(
                            ViewModel,
                            viewModel => viewModel.Contact.FirstName,
                            view => view.TextBlockName.Text)
                        .DisposeWith(disposable);

                // A nested path; the bound text follows changes at any link of EntityStatus,
                // PresenceStateProxy or ChatStateMessage.
                this.OneWayBind(
                            ViewModel,
                            viewModel => viewModel.EntityStatus.PresenceStateProxy.ChatStateMessage,
                            view => view.TextBlockChatPresenceMessage.Text)
                        .DisposeWith(disposable);

                // Each new Contact value rebuilds the details panel; a null contact is ignored by
                // CreateDetails, so the previous details stay visible.
                this.WhenAnyValue(x => x.ViewModel.Contact)
                    .Subscribe(CreateDetails)
                    .DisposeWith(disposable);

                // Keeps DataContext equal to ViewModel so DataContext-based bindings resolve
                // against the same view model.
                this
                    .WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }

        private void CreateDetails(OneHubContact? contact)
        {
            if (contact is null) {
                return;
            }

            // Clearing first keeps blocks from piling up when the contact changes.
            StackPanelAddressBookEntryDetails.Children.Clear();
            // Blocks are added in ContactBlocks order; CreateBlock returns null for blocks without
            // filled attributes, and those are filtered out here.
            foreach (var block in
                     from x in
                         (from contactBlock in contact.ContactBlocks select CreateBlock(contactBlock))
                     where x != null
                     select x) {
                StackPanelAddressBookEntryDetails.Children.Add(block);
            }
        }

        /// <summary>
        /// Builds the whole block tree first and only afterwards decides from hasFilledAttributes
        /// whether to return it or discard it by returning null.
        /// </summary>
        private StackPanel? CreateBlock(OneHubContactBlock contactBlock)
        {
            var blockContainer = new StackPanel();
            
            var seperator = CreateSeparator();
            blockContainer.Children.Add(seperator);
            
            // The left padding of 9 indents the header and attribute rows relative to the
            // separator above them.
            Border blockContainerBorder = new Border {
                Padding = new Thickness(9, 0, 0, 0)
            };
            
            StackPanel blockContainerContent = new StackPanel();
            blockContainerBorder.Child = blockContainerContent;
            blockContainer.Children.Add(blockContainerBorder);

            var blockHeader = CreateBlockHeader(contactBlock.ResourceKey, contactBlock.Name);
            blockContainerContent.Children.Add(blockHeader);

            var blockAttributes = CreateBlockContainer(contactBlock.ContactAttributes, out var hasFilledAttributes);

            blockAttributes.ForEach(blockAttribute => {
                blockContainerContent.Children.Add(blockAttribute);
            });

            // Example: a block whose attributes hold only null or empty values leaves
            // hasFilledAttributes false, so the block returns null and neither its separator nor
            // its header is shown.
            if (!hasFilledAttributes) {
                return null;
            }

            return blockContainer;
        }

        
        private UIElement CreateSeparator()
        {
            
            var separator = new Separator();
            separator.Style = FindResource("SeparatorStyle") as Style;
            
            return separator;
        }
        
        private UIElement CreateBlockHeader(string blockIdentifier,  string blockName)
        {
            var label = new Label();

            // The resource key is the identifier with dots turned into underscores, so "a.b" is
            // looked up as "a_b"; ResourceManager.GetString yields null for an unknown key,
            // leaving the label empty.
            label.Content = LocalizationResource.ResourceManager.GetString(
                blockIdentifier.Replace('.', '_'),
                LocalizationResource.Culture);
            // Tag carries the raw block name so the header style can use it.
            label.Tag = blockName;
            label.Style = FindResource("BlockHeaderLabelStyle") as Style;

            return label;
        }

        private List<UIElement> CreateBlockContainer(IEnumerable<OneHubContactAttribute> contactAttributes, out bool hasFilledAttributes)
        {
            var blockAttributes = new List<UIElement>();
            hasFilledAttributes = false;
            
            // Null and empty values are skipped, but whitespace-only values still count as filled.
            var attributesWithValue = contactAttributes.Where(addressBookAttribute => !string.IsNullOrEmpty(addressBookAttribute.Value));
            
            foreach (var contactAttribute in attributesWithValue) {
                
                // One filled attribute is enough to mark the whole block as visible.
                hasFilledAttributes = true;
                
                var header = CreateAttributeHeader(contactAttribute.I18NDisplayName);
                var content = CreateAttributeContent(contactAttribute);
                
                var container = CreateAttributeContainer(header, content);
                blockAttributes.Add(container);

            }

            return blockAttributes;
        }

        private UIElement CreateAttributeContainer(UIElement attributeHeader, UIElement attributeContent)
        {
            var grid = new Grid();
            // The auto-sized header column joins the "Description" shared size group, so headers
            // line up across rows when an ancestor sets Grid.IsSharedSizeScope; the star column
            // gives the value the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Description" });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Grid.SetColumn(attributeHeader, 0);
            Grid.SetColumn(attributeContent, 1);

            grid.Children.Add(attributeHeader);
            grid.Children.Add(attributeContent);

            return grid;
        }

        private UIElement CreateAttributeHeader(string? attributeIdentifier)
        {
            var label = new Label();
            // Same dot-to-underscore key mapping as the block header.
            label.Content = LocalizationResource.ResourceManager.GetString(
                attributeIdentifier.Replace('.', '_'),
                LocalizationResource.Culture);

            label.Style = FindResource("AttributeHeaderLabelStyle") as Style;
            return label;
        }

        private UIElement CreateAttributeContent(OneHubContactAttribute? contactAttribute)
        {
            UIElement ret;
            // All four telephone variants share one branch. The value is both the button content
            // and the command parameter: the command receives the raw number or address, and
            // CopyToClipboard later reads the same Content string.
            switch (contactAttribute.ContactDisplayType) {
                case OneHubContactDisplayType.TELEPHONE:
                case OneHubContactDisplayType.TELEPHONE_PRIVATE:
                case OneHubContactDisplayType.TELEPHONE_MOBILE:
                case OneHubContactDisplayType.TELEPHONE_WORK:
                    var telephoneButton = new Button();
                    telephoneButton.Content = contactAttribute.Value;
                    // If no view model is set yet, the button is created without a command.
                    telephoneButton.Command = ViewModel?.PlaceCallCommand;
                    telephoneButton.CommandParameter = contactAttribute.Value;
                    telephoneButton.ContextMenu = _copyToClipboardContextMenu;
                    telephoneButton.Style = FindResource("AttributeContentButtonStyle") as Style;
                    ret = telephoneButton;
                    break;
                case OneHubContactDisplayType.EMAIL:
                    var eMailButton = new Button();
                    eMailButton.Content = contactAttribute.Value;
                    eMailButton.Command = ViewModel?.SendEmailCommand;
                    eMailButton.CommandParameter = contactAttribute.Value;
                    eMailButton.ContextMenu = _copyToClipboardContextMenu;
                    eMailButton.Style = FindResource("AttributeContentButtonStyle") as Style;
                    ret = eMailButton;
                    break;
                // All other display types render as a plain label with no command and no copy
                // menu.
                default:
                    var label = new Label();
                    label.Content = contactAttribute.Value;
                    label.Style = FindResource("AttributeContentLabelStyle") as Style;
                    ret = label;
                    break;
            }

            return ret;
        }

        private void CreateCopyToClipboardContextMenu()
        {
            _copyToClipboardContextMenu = new ContextMenu();
            _copyToClipboardMenuItem = new MenuItem() {
                Header = LocalizationResource.CommonCopy
            };

            _copyToClipboardContextMenu.Items.Add(_copyToClipboardMenuItem);
        }

        private void CopyToClipboard(RoutedEventArgs e)
        {
            // The menu item's parent is the shared context menu, and its PlacementTarget is the
            // button that opened it; only a button with string content is copied, and any other
            // source is ignored.
            if (e.Source is MenuItem { Parent: ContextMenu { PlacementTarget: Button { Content: string content } }
            }) {
                ClipboardUtils.PutClipboardText(content);
            }
        }
    }
}
