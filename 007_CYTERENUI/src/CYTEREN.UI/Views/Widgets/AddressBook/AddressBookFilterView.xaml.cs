/*
 * Once the control is activated, the search toggle's IsChecked value drives the search text box: a
 * checked toggle enables it and plays the show storyboard, and any other state disables it and
 * plays the hide storyboard.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ReactiveUI;
using CYTEREN.UI.Resources;
using CYTEREN.UI.ViewModels.Widgets.AddressBook;

namespace CYTEREN.UI.Views.Widgets.AddressBook;

public partial class AddressBookFilterView : ReactiveUserControl<AddressBookFilterViewModel>
{
    #region Constructors

    public AddressBookFilterView()
    {
        InitializeComponent();

        this.WhenActivated(_ =>
        {
            // A null IsChecked counts as unchecked, since only true enables the box.
            this.WhenAnyValue(x => x.ToggleButtonSearch.IsChecked)
                .Subscribe(isChecked => { this.TextBoxSearchEntries.IsEnabled = isChecked == true; });

            this.WhenAnyValue(x => x.ToggleButtonSearch.IsChecked)
                .Select(isChecked =>
                    this.FindResource(isChecked == true
                        ? ResourceKeys.ShowTextBoxAnimation
                        : ResourceKeys.HideTextBoxAnimation) as Storyboard)
                .Select(storyboard => storyboard.Clone())
                .Subscribe(storyboard =>
                {
                    // Targeting and starting a clone leaves the storyboard stored under the
                    // resource key untouched.
                    Storyboard.SetTarget(storyboard, this.TextBoxSearchEntries);
                    storyboard.Begin();
                });
        });
    }

    #endregion Constructors
}
