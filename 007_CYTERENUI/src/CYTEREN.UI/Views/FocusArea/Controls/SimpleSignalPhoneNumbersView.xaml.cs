/*
 * Binds the signal phone number list box to its view model while the view is active. The numbers
 * flow one way into the list, and the selected item is kept in sync both ways.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.FocusArea.Controls;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
/// Interaktionslogik für SimpleSignalPhoneNumbersView.xaml
/// </summary>
public partial class SimpleSignalPhoneNumbersView
{
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="SimpleSignalPhoneNumbersView"/> Klasse.
    /// </summary>
    public SimpleSignalPhoneNumbersView()
    {
        InitializeComponent();
        // Bindings made here are disposed when the view deactivates, so each activation builds a
        // fresh set against the current ViewModel.
        this.WhenActivated(disposable => {
            this.OneWayBind(ViewModel, 
                viewModel => viewModel.SignalPhoneNumbers, 
                view => view.ListBoxSignalPhoneNumbers.ItemsSource)
                .DisposeWith(disposable);
            
            // This is a two-way binding: selecting an item sets SelectedSignalPhoneNumber, and
            // setting that property in code moves the list selection.
            this.Bind(ViewModel, 
                viewModel => viewModel.SelectedSignalPhoneNumber, 
                view => view.ListBoxSignalPhoneNumbers.SelectedItem)
                .DisposeWith(disposable);
        });
    }
}
