/*
 * Restricts a favorite entry's phone-number box to an optional leading "+" followed by digits, and
 * wires the name and phone boxes to the view model. Typed text goes through FilterPhoneNumberInput
 * and pasted text through FilterPhoneNumberPaste. On activation, ReactiveUI binds name and phone
 * number both ways, mirrors the phone number into a read-only text block, and routes the button
 * and right-click to one command. Double-click selects all and Enter is swallowed in both boxes,
 * with every subscription disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

public partial class FavoriteEditorEntityView
{
    public FavoriteEditorEntityView()
    {
        InitializeComponent();

        // Numerisch filtern
        TextBoxPhoneNumber.PreviewTextInput += FilterPhoneNumberInput;
        // Both handlers are attached once here, outside WhenActivated, so filtering stays in place
        // for the view's whole lifetime, not per activation.
        DataObject.AddPastingHandler(TextBoxPhoneNumber, FilterPhoneNumberPaste);

        // Declare ReactiveUI-Binding
        this.WhenActivated((disposable) =>
        {
            this.BindCommand(ViewModel, 
                    viewModel => viewModel.CommandOpenContextMenu, 
                    view => view.ButtonOpenContextMenu)
                .DisposeWith(disposable);

            // Binding; read only
            this.OneWayBind(ViewModel, viewModel => viewModel.PhoneNumber, view => view.TextBlockPhoneNumber.Text)
                .DisposeWith(disposable);

            // Bind; write and read
            this.Bind(ViewModel, viewModel => viewModel.Name, view => view.TextBoxName.Text)
                .DisposeWith(disposable);

            // The same PhoneNumber property feeds TextBlockPhoneNumber above, so edits here reach
            // that block through the view model.
            this.Bind(ViewModel, viewModel => viewModel.PhoneNumber, view => view.TextBoxPhoneNumber.Text)
                .DisposeWith(disposable);

            // Event: opens via right-click
            this.Events()
                .ContextMenuOpening
                .Cast<object>()
                .InvokeCommand(ViewModel, x => x.CommandOpenContextMenu)
                .DisposeWith(disposable);

            // Overwriting events; select text on double-click
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => TextBoxName.PreviewMouseDoubleClick += h,
                h => TextBoxName.PreviewMouseDoubleClick -= h)
                .Subscribe(e =>
                {
                    TextBoxName.SelectAll();
                    // Marking the event handled stops the TextBox's own double-click handling from
                    // replacing the full selection with a single word.
                    e.EventArgs.Handled = true;
                })
                .DisposeWith(disposable);
                
            // Only Enter is filtered out; every other key reaches the TextBox unchanged.
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                    h => TextBoxName.PreviewKeyDown += h,
                    h => TextBoxName.PreviewKeyDown -= h)
                .Where(e => e.EventArgs.Key == Key.Enter)
                .Subscribe(e => { e.EventArgs.Handled = true; })
                .DisposeWith(disposable);

            // Overwriting events; select text on double-click
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => TextBoxPhoneNumber.PreviewMouseDoubleClick += h,
                h => TextBoxPhoneNumber.PreviewMouseDoubleClick -= h)
                .Subscribe(e =>
                {
                    TextBoxPhoneNumber.SelectAll();
                    e.EventArgs.Handled = true;
                })
                .DisposeWith(disposable);
            
            // Swallow the Enter key
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                    h => TextBoxPhoneNumber.PreviewKeyDown += h,
                    h => TextBoxPhoneNumber.PreviewKeyDown -= h)
                .Where(e => e.EventArgs.Key == Key.Enter)
                .Subscribe(e => { e.EventArgs.Handled = true; })
                .DisposeWith(disposable);
        });
    }
    
    private static void FilterPhoneNumberInput(object sender, TextCompositionEventArgs e)
    {
        // Validate full text, not just the typed character: at validation time the typed
        // character has not yet been inserted into Text.
        TextBox textBox = (TextBox)sender;
        // Example: Text "+12" with the caret at 3 and input "a" gives "+12a".
        string fullText = textBox.Text
            .Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, e.Text);

        // "+12a" fails, and so does a second plus such as "++12", so the input is rejected.
        if (!Regex.IsMatch(fullText, @"^\+?\d*$"))
        {
            e.Handled = true;
        }
    }
    
    private static void FilterPhoneNumberPaste(object sender, DataObjectPastingEventArgs e)
    {
        // Clipboard content without a text format cancels the paste entirely.
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        TextBox textBox = (TextBox)sender;
        string clipboard = (string)e.DataObject.GetData(DataFormats.Text);

        // Text before the selection determines where the "+" may sit
        string textBefore = textBox.Text.Substring(0, textBox.SelectionStart);

        // Keep digits only, preserve a "+" only at the very start of the input
        string digits = Regex.Replace(clipboard, @"[^\d]", "");
        // Example: pasting "+49 (0) 30-12" at position 0 yields "+4903012"; after existing text it
        // yields "4903012".
        bool preservePlus = string.IsNullOrEmpty(textBefore) && clipboard.StartsWith("+");
        string filtered = preservePlus ? "+" + digits : digits;

        // Content without digits, such as "abc", leaves nothing to insert, so the paste is
        // cancelled.
        if (filtered.Length == 0)
        {
            e.CancelCommand();
            return;
        }

        // Paste the pre-filtered content
        e.DataObject = new DataObject(DataFormats.Text, filtered);
    }
}
