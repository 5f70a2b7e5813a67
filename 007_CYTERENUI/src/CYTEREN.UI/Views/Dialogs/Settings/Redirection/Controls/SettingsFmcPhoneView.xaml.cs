/*
 * Binds a mobile phone redirection entry's view model to its controls, and filters typing and
 * pasting into time text boxes so their text stays a partial 24-hour time such as "1", "12", "1:3"
 * or "12:30". The bindings are created on each activation and disposed on deactivation. Each input
 * handler works out the text that would result from replacing the current selection and checks it
 * with IsValidPartialTime. It then lets WPF apply the edit, rewrites the text itself through
 * SetTextAndCaret, or blocks the edit.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls;

/// <summary>
/// View zur Konfiguration eines einzelnen Mobilfunktelefons innerhalb einer Umleitungskonfiguration.
/// </summary>
public partial class SettingsFmcPhoneView : ReactiveUserControl<SettingsFmcPhoneViewModel>
{
    /// <summary>
    /// Initialisiert die View mit allen relevanten ViewModel-Bindings.
    /// </summary>
    public SettingsFmcPhoneView()
    {
        InitializeComponent();

        // All bindings go into the activation disposable, so they are removed when the view
        // deactivates and created again on the next activation.
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.CommandDeleteFmcPhone, view => view.ButtonDeleteFmcPhone)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandCreateFmcPhoneSchedule, view => view.ButtonCreateFmcPhoneSchedule)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FmcPhoneScheduleViewModels, view => view.DataGridSchedules.ItemsSource)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.Number, view => view.TextBoxNumber.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.IsEnabled, view => view.CheckBoxEnabled.IsChecked)
                .DisposeWith(disposable);

            // The combo box items are compared as strings, so Delay is shown as its string form. A
            // null or unparseable selection is stored as 0, while "15" is stored as 15.
            this.Bind(ViewModel, viewModel => viewModel.Delay, view => view.ComboBoxDelay.SelectedItem,
                    timeout => timeout.ToString(),
                    timeoutObj => int.TryParse((string)timeoutObj, out int value) ? value : 0)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.ConfirmByDtmf, view => view.CheckBoxConfirmByDtmf.IsChecked)
                .DisposeWith(disposable);
        });
    }

    private void TimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // A digit typed at the start of a box holding only ":00" becomes the hour: typing 1 gives
        // "1:00" with the caret after the 1.
        if (TryHandleSingleDigitHourPrefill(textBox, e.Text))
        {
            e.Handled = true;
            return;
        }

        // A box holding only ":" is replaced by the typed digit, wherever the caret is.
        if (e.Text.Length == 1 && char.IsDigit(e.Text[0]) && textBox.Text == ":")
        {
            SetTextAndCaret(textBox, e.Text, 1);
            e.Handled = true;
            return;
        }

        string normalizedInput = GetNormalizedInput(textBox, e.Text);
        string proposedText = GetProposedText(textBox, normalizedInput);

        if (!IsValidPartialTime(proposedText))
        {
            e.Handled = true;
            return;
        }

        // The handler writes the text itself only when normalization added a colon; otherwise WPF
        // applies the unchanged input.
        if (!string.Equals(normalizedInput, e.Text, StringComparison.Ordinal))
        {
            SetTextAndCaret(textBox, proposedText, proposedText.Length);
            e.Handled = true;
        }
    }

    private void TimeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space)
        {
            return;
        }

        // Every Space key press is swallowed, and all other keys pass through.
        e.Handled = true;
    }

    private void TimeTextBox_OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            // Clipboard content without a text format is rejected outright.
            e.CancelCommand();
            return;
        }

        string pastedText = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;

        if (TryHandleSingleDigitHourPrefill(textBox, pastedText))
        {
            e.CancelCommand();
            return;
        }

        // Single-character pastes get the same special cases as typing.
        if (pastedText.Length == 1 && char.IsDigit(pastedText[0]) && textBox.Text == ":")
        {
            SetTextAndCaret(textBox, pastedText, 1);
            e.CancelCommand();
            return;
        }

        // Pasted text is not normalized: "09:30" pasted into an empty box is accepted, but "0930"
        // is rejected as three or more digits without a colon.
        string proposedText = GetProposedText(textBox, pastedText);
        if (!IsValidPartialTime(proposedText))
        {
            e.CancelCommand();
        }
    }

    private static string GetNormalizedInput(TextBox textBox, string input)
    {
        if (input.Length != 1 || !char.IsDigit(input[0]))
        {
            return input;
        }

        string currentText = textBox.Text ?? string.Empty;
        bool textSelected = textBox.SelectionLength > 0;

        // Appends a colon when a digit is typed right after a lone hour digit. For example, "0"
        // with the caret at its end plus 7 becomes "07:".
        if (textBox.SelectionStart == 1
            && !textSelected
            && currentText.Length == 1
            && !currentText.Contains(':'))
        {
            return input + ":";
        }

        return input;
    }

    private static bool TryHandleSingleDigitHourPrefill(TextBox textBox, string input)
    {
        if (input.Length != 1 || !char.IsDigit(input[0]))
        {
            return false;
        }

        string currentText = textBox.Text ?? string.Empty;

        if (!string.Equals(currentText, ":00", StringComparison.Ordinal)
            || textBox.SelectionStart != 0
            || textBox.SelectionLength != 0)
        {
            return false;
        }

        SetTextAndCaret(textBox, input + ":00", 1);
        return true;
    }

    private static void SetTextAndCaret(TextBox textBox, string text, int caretIndex)
    {
        textBox.Text = text;
        // The caret move is queued on the dispatcher at Input priority, so it runs after the
        // current input event has been handled.
        textBox.Dispatcher.BeginInvoke(new Action(() => textBox.CaretIndex = caretIndex), DispatcherPriority.Input);
    }

    private static string GetProposedText(TextBox textBox, string input)
    {
        string currentText = textBox.Text ?? string.Empty;
        // Simulates the edit by removing the selection and inserting the input at its start:
        // "12:30" with "30" selected and input "45" gives "12:45".
        return currentText.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, input);
    }

    private static bool IsValidPartialTime(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        // Five characters is the length of "HH:MM".
        if (text.Length > 5)
        {
            return false;
        }

        int ix = text.IndexOf(':');
        if (ix >= 0)
        {
            // A second colon makes the text invalid.
            if (text.LastIndexOf(':') != ix)
            {
                return false;
            }

            string hours = text[..ix];
            string minutes = text[(ix + 1)..];

            if (hours.Length > 2 || minutes.Length > 2)
            {
                return false;
            }

            if (hours.Length > 0 && !hours.All(char.IsDigit))
            {
                return false;
            }

            if (minutes.Length > 0 && !minutes.All(char.IsDigit))
            {
                return false;
            }

            // A one-digit hour before a colon must be 0 to 2, so "3:15" fails while "03:15"
            // passes.
            if (hours.Length == 1 && hours[0] > '2')
            {
                return false;
            }

            // A two-digit hour is limited to 23 and the first minute digit to 5, so "24:" and
            // "12:6" fail while "23:5" passes.
            if (hours.Length == 2 && hours[0] == '2' && hours[1] > '3')
            {
                return false;
            }

            if (minutes.Length >= 1 && minutes[0] > '5')
            {
                return false;
            }

            return true;
        }

        // Without a colon, only up to two digits forming an hour from 0 to 23 are accepted. An
        // empty string is also valid, so clearing the box is always allowed.
        if (!text.All(char.IsDigit))
        {
            return false;
        }

        if (text.Length == 1)
        {
            return text[0] <= '2';
        }

        if (text.Length == 2)
        {
            return text[0] != '2' || text[1] <= '3';
        }

        return false;
    }
}
