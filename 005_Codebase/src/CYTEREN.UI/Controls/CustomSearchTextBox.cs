/*
 * Turns typing into suggestion requests and turns the suggestion list into a selection. Each text
 * change that does not come from OverrideText asks the DataContext, when it is an
 * ISuggestionProvider, for suggestions. The drop-down then opens only if the term is unchanged,
 * focus is still inside and ItemsSource has an item. While the drop-down is open, keys other than
 * Tab go first to the SelectionHelper built on the template's list box. The helper's Submit and
 * Cancel events raise the selection events or close the drop-down, and losing focus with an item
 * selected also reports the selection before closing.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A search text box with a drop-down list of suggestions. The suggestions come from the
/// <see cref="ISuggestionProvider"/> that is its DataContext; the list shows <see cref="ItemsSource"/>.
/// Choosing an entry (mouse or Enter) raises <see cref="PreSelectionFinished"/> and <see cref="PostSelectionFinished"/>.
/// </summary>
[TemplatePart(Name = PartListBox, Type = typeof(ListBox))]
public class CustomSearchTextBox : TextBox
{
    /// <summary>
    /// The template's list box must carry this name; without it no SelectionHelper is created and
    /// the open drop-down gets no key handling.
    /// </summary>
    private const string PartListBox = "PART_ListBox";
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(CustomSearchTextBox), new PropertyMetadata(null));

    /// <summary>
    /// Two-way by default, so a bound selection in the view model follows the list.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem), typeof(object), typeof(CustomSearchTextBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// Two-way by default, so the template's popup and a bound view model both see and can change
    /// whether the list is shown.
    /// </summary>
    public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
        nameof(IsDropDownOpen), typeof(bool), typeof(CustomSearchTextBox),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    private SelectionHelper _selectionHelper;
    /// <summary>
    /// Set only during OverrideText, so OnTextChanged skips the search for text that code sets.
    /// </summary>
    private bool _isOverridingText;

    public event EventHandler<PreSelectionFinishedArgs> PreSelectionFinished;
    public event EventHandler<PostSelectionFinishedArgs> PostSelectionFinished;

    static CustomSearchTextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomSearchTextBox), new FrameworkPropertyMetadata(typeof(CustomSearchTextBox)));
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public bool IsDropDownOpen
    {
        get => (bool)GetValue(IsDropDownOpenProperty);
        set => SetValue(IsDropDownOpenProperty, value);
    }

    /// <summary>
    /// Sets the text without searching for it.
    /// </summary>
    public void OverrideText(string text)
    {
        _isOverridingText = true;
        Text = text;
        // Moves the caret to the end of the new text; a null Text gives index 0.
        CaretIndex = Text?.Length ?? 0;
        _isOverridingText = false;
    }

    public void ClosePopup()
    {
        IsDropDownOpen = false;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A reapplied template replaces the helper. The old one is detached and disposed first, so
        // its list box can no longer submit or cancel.
        if (_selectionHelper is not null)
        {
            _selectionHelper.Submit -= OnSubmit;
            _selectionHelper.Cancel -= OnCancel;
            _selectionHelper.Dispose();
            _selectionHelper = null;
        }

        if (GetTemplateChild(PartListBox) is ListBox listBox)
        {
            _selectionHelper = new SelectionHelper(listBox);
            _selectionHelper.Submit += OnSubmit;
            _selectionHelper.Cancel += OnCancel;
        }
    }

    /// <summary>
    /// This is async void because it runs as an event handler, so a failing provider call is caught
    /// and logged here instead of escaping.
    /// </summary>
    protected override async void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (_isOverridingText)
        {
            return;
        }

        // An empty term, or a DataContext that is not an ISuggestionProvider, closes the
        // drop-down, while a term the provider rejects leaves the drop-down as it is.
        var searchTerm = Text ?? string.Empty;
        if (searchTerm.Length == 0 || DataContext is not ISuggestionProvider suggestionProvider)
        {
            ClosePopup();
            return;
        }

        if (!suggestionProvider.IsSearchTermValid(searchTerm))
        {
            return;
        }

        try
        {
            await suggestionProvider.GetSuggestionsAsync(searchTerm);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return;
        }

        // The text can change while the await runs. Example: "ab" is typed, then "abc"; when the
        // "ab" call returns, "ab" differs from Text, so only the later "abc" call opens or closes
        // the list.
        if (searchTerm == Text && IsKeyboardFocusWithin)
        {
            IsDropDownOpen = HasItems();
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Tab is left to the base handling so it still moves focus.
        if (IsDropDownOpen && _selectionHelper is not null && e.Key != Key.Tab)
        {
            _selectionHelper.HandleKeyDown(e);
            if (e.Handled)
            {
                return;
            }
        }

        base.OnPreviewKeyDown(e);
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        // Nothing happens when focus only moved inside the control, for example into the list, or
        // when the drop-down is already closed.
        if (IsKeyboardFocusWithin || !IsDropDownOpen)
        {
            return;
        }

        if (SelectedItem is not null)
        {
            PostSelectionFinished?.Invoke(this, new PostSelectionFinishedArgs(EventCause.LostFocus));
        }

        ClosePopup();
    }

    private void OnSubmit(EventCause eventCause, bool closePopup)
    {
        // Only mouse or Enter submissions with an item selected finish a selection. Pre always
        // carries ListitemSelected, while Post carries the actual cause.
        if (eventCause is not (EventCause.Mouse or EventCause.KeyboardReturn) || SelectedItem is null)
        {
            return;
        }

        PreSelectionFinished?.Invoke(this, new PreSelectionFinishedArgs(EventCause.ListitemSelected));
        PostSelectionFinished?.Invoke(this, new PostSelectionFinishedArgs(eventCause));
        ClosePopup();
    }

    private void OnCancel(EventCause eventCause)
    {
        ClosePopup();
    }

    private bool HasItems()
    {
        // Checks only whether a first item exists, so the source is never enumerated in full.
        return ItemsSource?.GetEnumerator().MoveNext() == true;
    }
}
