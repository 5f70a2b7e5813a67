/*
 * Restricts a favorite's direct-call tab to a name and a phone number of an optional leading plus
 * and digits, filled by typing, pasting or picking a contact from the search box. Both fields and
 * the search term use two-way bindings to the view model, and search results flow one way into the
 * search box.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using System.Text.RegularExpressions;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

public partial class FavoriteEditorDirectCallTabView : ReactiveUserControl<FavoriteEditorDirectCallTabViewModel>
{
    /// <summary>
    /// Initializes a new instance of the FavoriteEditorDirectCallTabView
    /// </summary>
    public FavoriteEditorDirectCallTabView()
    {
        InitializeComponent();

        // Enter is marked handled at the preview stage, so neither text box ever receives it.
        TextBoxName.PreviewKeyDown += SuppressEnterKey;
        TextBoxPhoneNumber.PreviewKeyDown += SuppressEnterKey;

        // Typing and pasting are filtered separately, because a paste does not raise
        // PreviewTextInput.
        TextBoxPhoneNumber.PreviewTextInput += FilterPhoneNumberInput;
        DataObject.AddPastingHandler(TextBoxPhoneNumber, FilterPhoneNumberPaste);
        
        this.WhenActivated(disposable =>
        {
            // Only a selection finished by keyboard or mouse fills the fields, and the two-way
            // bindings below then copy the name and primary number into the view model.
            Observable.FromEventPattern(TextBoxSearchContacts, "PostSelectionFinished")
                .Where(x => x.EventArgs is PostSelectionFinishedArgs { EventCause: EventCause.ByKeyboard or EventCause.ByMouse })
                .Select(_ => TextBoxSearchContacts.SelectedItem as EntityStatusViewModel)
                .Where(contact => contact is not null)
                .Subscribe(contact =>
                {
                    TextBoxName.Text = contact!.Name;
                    TextBoxPhoneNumber.Text = contact.PrimaryPhoneNumber;
                    TextBoxSearchContacts.ClosePopup();
                })
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.SearchResult, view => view.TextBoxSearchContacts.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearchContacts.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Name, view => view.TextBoxName.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.PhoneNumber, view => view.TextBoxPhoneNumber.Text)
                .DisposeWith(disposable);
            
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    private static void SuppressEnterKey(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) e.Handled = true;
    }

    private static void FilterPhoneNumberInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = (TextBox)sender;
        // The check runs on the text as it would be after the keystroke: with "+12" and the caret
        // at the end, "3" gives "+123" and is allowed, while "+" gives "+12+" and is rejected.
        var fullText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
        if (!Regex.IsMatch(fullText, @"^\+?\d*$")) e.Handled = true;
    }

    private static void FilterPhoneNumberPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        var textBox   = (TextBox)sender;
        var clipboard = (string)e.DataObject.GetData(DataFormats.Text);
        // A plus is kept only when nothing precedes the selection and the clipboard starts with
        // one, so "+1 (555) 0100" pasted into an empty box becomes "+15550100".
        var before    = textBox.Text[..textBox.SelectionStart];
        var digits    = Regex.Replace(clipboard, @"[^\d]", "");
        var filtered  = string.IsNullOrEmpty(before) && clipboard.StartsWith("+") ? "+" + digits : digits;

        // A paste with no digits left is cancelled rather than inserting nothing.
        if (filtered.Length == 0)
        {
            e.CancelCommand();
            return;
        }

        // The original paste data is swapped for the filtered text, so the paste goes ahead with
        // that text instead.
        e.DataObject = new DataObject(DataFormats.Text, filtered);
    }
}
