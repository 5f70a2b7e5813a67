/*
 * Builds the WPF edit form for one address-book contact and wires it to its view model. When the
 * view activates, it binds the anchor list, tag lists and Save/Cancel commands, and rebuilds the
 * form whenever the view model's contact changes. The form is generated in code: each contact
 * block becomes a headed panel, and each attribute in it becomes a labelled text box bound to that
 * attribute's value. Clicking an anchor scrolls the content, and the anchor selection is cleared
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;

namespace CYTEREN.UI.Views.Widgets.AddressBook.Dialogs
{
    public partial class AddressBookEditCardView : ReactiveUserControl<AddressBookEditCardViewModel>
    {
        public AddressBookEditCardView()
        {
            InitializeComponent();

            // Every subscription and binding is tied to the activation scope, so all of them are
            // released when the view deactivates.
            this.WhenActivated(disposables =>
            {
                // Outer scrollviewer
                WindowAddressBookEditCard
                    .Events()
                    .MouseWheel
                    .Subscribe(e => e.TryScrollWithParent())
                    .DisposeWith(disposables);

                // Clearing the selection as soon as it is set makes the anchor list act like a set
                // of buttons, so clicking the same anchor again still raises a new selection.
                // Clearing it raises another SelectionChanged with no added items, which the Count
                // check in the next pipeline filters out.
                ListBoxAnchors
                    .WhenAnyValue(lb => lb.SelectedItem)
                    .WhereNotNull()
                    .Subscribe(_ => ListBoxAnchors.SelectedItem = null)
                    .DisposeWith(disposables);

                ListBoxAnchors
                    .Events()
                    .SelectionChanged
                    .Where(e => e.AddedItems.Count > 0)
                    .Select(e => e.AddedItems[0] as AnchorViewModel)
                    .WhereNotNull()
                    .Select(x => x.Title)
                    .Subscribe(title =>
                    {
                        // Only the General anchor scrolls the content back to the top. Any other
                        // anchor title brings the name text block into view.
                        if (title == LocalizationResource.GENERAL)
                            ScrollViewerContent
                                .ScrollToTop();
                        else
                            TextBlockName
                                .BringIntoView();
                    })
                    .DisposeWith(disposables);

                // The whole generated form depends on the contact, so it is built here, outside
                // the XAML bindings.
                this.WhenAnyValue(x => x.ViewModel.Contact)
                    .Subscribe(CreateDetails)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, viewModel => viewModel.Anchors, view => view.ListBoxAnchors.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, viewModel => viewModel.AddressBookTagGroups, view => view.ListBoxTagGroups.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, viewModel => viewModel.SelectedContactFolderGroup, view => view.ListBoxTagGroups.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, viewModel => viewModel.ContactFolders, view => view.ListBoxTags.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, viewModel => viewModel.SelectedContactFolder, view => view.ListBoxTags.SelectedItem)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonSave)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A null contact leaves the content untouched. Blocks for which CreateBlock returns null
        /// are dropped, so empty sections never reach the items control.
        /// </summary>
        private void CreateDetails(OneHubContact? contact)
        {
            if (contact is null) return;
            foreach (var addressBookCard in contact
                .ContactBlocks.Select(x => CreateBlock(x))
                .Where(x => x is not null)
            )
                ItemsControlContent.Items.Add(addressBookCard);
        }

        /// <summary>
        /// Builds a section with a localized H3 heading and a bordered panel that holds the
        /// attribute editors. The block's resource key is looked up with dots replaced by
        /// underscores, so a key such as a.b is read as a_b. Returns null when the block has no
        /// attributes.
        /// </summary>
        private StackPanel? CreateBlock(OneHubContactBlock contactBlock)
        {
            var contentStackPanel = new StackPanel();
            var addressBookCard = new StackPanel()
            {
                Children = {
                    new TextBlock
                    {
                        Text = LocalizationResource.ResourceManager.GetString(contactBlock.ResourceKey.Replace('.', '_'), LocalizationResource.Culture),
                        Style = FindResource("TextBlockH3") as Style,
                        Margin = new Thickness(0, 0, 0, 20)
                    },
                    new Border
                    {
                        Style = FindResource("ContainerSettingsCategory") as Style,
                        Child = contentStackPanel
                    }
                }
            };
            var categories = CreateBlockContainer(contactBlock.ContactAttributes, out var hasAttributes);
            categories.ForEach(blockAttribute => contentStackPanel.Children.Add(blockAttribute));
            // The editors are added before this check, but the panel is thrown away when there
            // were none.
            if (!hasAttributes) return null;
            return addressBookCard;
        }

        /// <summary>
        /// The out flag becomes true as soon as one attribute is enumerated, whatever its value
        /// holds. An empty sequence returns an empty list with the flag still false.
        /// </summary>
        private List<UIElement> CreateBlockContainer(IEnumerable<OneHubContactAttribute> contactAttributes, out bool hasFilledAttributes)
        {
            List<UIElement> categoryDisplay = [];
            hasFilledAttributes = false;
            foreach (var contactAttribute in contactAttributes)
            {
                hasFilledAttributes = true;
                var attributeHeader = CreateAttributeHeader(contactAttribute.I18NDisplayName);
                var attributeContent = CreateAttributeContent(contactAttribute);
                var attributeContainer = CreateAttributeContainer(attributeHeader, attributeContent);
                categoryDisplay.Add(attributeContainer);
            }
            return categoryDisplay;
        }

        /// <summary>
        /// The padding is 7 on the left, top and right and 0 at the bottom, so stacked attributes
        /// are spaced only by their top padding.
        /// </summary>
        private UIElement CreateAttributeContainer(UIElement attributeHeader, UIElement attributeContent) =>
            new Border
            {
                Padding = new Thickness(7, 7, 7, 0),
                Child = new StackPanel
                {
                    Children = {
                        attributeHeader,
                        attributeContent,
                    }
                }
            };

        private UIElement CreateAttributeHeader(string attributeIdentifier) =>
            new Label { Content = LocalizationResource.ResourceManager.GetString(attributeIdentifier.Replace('.', '_'), LocalizationResource.Culture) };

        /// <summary>
        /// The binding targets the attribute object itself. TextBox.Text binds two-way by default,
        /// and the PropertyChanged trigger writes Value back on every keystroke rather than on lost
        /// focus. ValidatesOnNotifyDataErrors shows the source's INotifyDataErrorInfo errors on the
        /// box.
        /// </summary>
        private UIElement CreateAttributeContent(OneHubContactAttribute contactAttribute)
        {
            var bindingKey = TextBox.TextProperty;
            var binding = new Binding()
            {
                Source = contactAttribute,
                Path = new PropertyPath(nameof(OneHubContactAttribute.Value)),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnNotifyDataErrors = true
            };
            // The watermark uses the same localized display name as the label above the box.
            var watermarkProvider = LocalizationResource.ResourceManager.GetString(contactAttribute.I18NDisplayName.Replace('.', '_'), LocalizationResource.Culture);
            var attributeContent = new WatermarkTextBox { Watermark = watermarkProvider };

            _ = BindingOperations.SetBinding(attributeContent, bindingKey, binding);
            return attributeContent;
        }

        /// <summary>
        /// Returns a predicate that matches a section panel by its heading. It is true only for a
        /// StackPanel with a direct TextBlock child whose text exactly equals the given text, as
        /// with the heading that CreateBlock puts first.
        /// </summary>
        private static Func<object, bool> CreateAddressBookCategoryFilter(string text) =>
            new((item) => (item is StackPanel panel) && panel.Children
                .OfType<TextBlock>()
                .FirstOrDefault(tb => tb.Text.Equals(text)) is not null);
    }
}
