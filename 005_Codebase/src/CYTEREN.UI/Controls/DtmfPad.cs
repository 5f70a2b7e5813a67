/*
 * Templated WPF control that turns keystrokes in its editor text box and clicks on twelve keypad
 * buttons into a bubbling DtmfKeyClick routed event carrying one key character. OnApplyTemplate
 * looks up the named template parts and wires their handlers, and any part the template lacks is
 * skipped. Typed text is filtered in PreviewTextInput: input that is not exactly one allowed
 * character is swallowed, while an accepted character raises the event and is then inserted by the
 * text box as usual. A button click reads the button's string Content, appends it to the editor
 * and raises the same event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CYTEREN.UI.Controls;

[TemplatePart(Name = PartEditor, Type = typeof(TextBox))]
[TemplatePart(Name = PartButton0, Type = typeof(Button))]
[TemplatePart(Name = PartButton1, Type = typeof (Button))]
[TemplatePart(Name = PartButton2, Type = typeof (Button))]
[TemplatePart(Name = PartButton3, Type = typeof (Button))]
[TemplatePart(Name = PartButton4, Type = typeof (Button))]
[TemplatePart(Name = PartButton5, Type = typeof (Button))]
[TemplatePart(Name = PartButton6, Type = typeof (Button))]
[TemplatePart(Name = PartButton7, Type = typeof (Button))]
[TemplatePart(Name = PartButton8, Type = typeof (Button))]
[TemplatePart(Name = PartButton9, Type = typeof (Button))]
[TemplatePart(Name = PartButtonAsterisk, Type = typeof (Button))]
[TemplatePart(Name = PartButtonHash, Type = typeof (Button))]
public class DtmfPad : Control
{
    private const string PartEditor = "PART_Editor";
    private const string PartButton0 = "PART_Button0";
    private const string PartButton1 = "PART_Button1";
    private const string PartButton2 = "PART_Button2";
    private const string PartButton3 = "PART_Button3";
    private const string PartButton4 = "PART_Button4";
    private const string PartButton5 = "PART_Button5";
    private const string PartButton6 = "PART_Button6";
    private const string PartButton7 = "PART_Button7";
    private const string PartButton8 = "PART_Button8";
    private const string PartButton9 = "PART_Button9";
    private const string PartButtonAsterisk = "PART_ButtonAsterisk";
    private const string PartButtonHash = "PART_ButtonHash";
    
    /// <summary>
    /// The accepted keys. Matching is exact string equality, so "a", "A" or any multi-character
    /// string is rejected.
    /// </summary>
    private static readonly string[] AllowedDtmfKeys = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "#" };

    public delegate void DtmfKeyClickEventHandler(object sender, DtmfEventArgs e);

    /// <summary>
    /// Registered with bubbling routing so that ancestor elements can also react to key presses
    /// through AddHandler.
    /// </summary>
    public static readonly RoutedEvent DtmfKeyClickEvent =
        EventManager.RegisterRoutedEvent(
            nameof(DtmfKeyClick),
            RoutingStrategy.Bubble,
            typeof(DtmfKeyClickEventHandler),
            typeof(DtmfPad));

    public event DtmfKeyClickEventHandler DtmfKeyClick
    {
        add { AddHandler(DtmfKeyClickEvent, value); }
        remove { RemoveHandler(DtmfKeyClickEvent, value); }
    }

    static DtmfPad()
    {
        // Makes the control look up its default style and template by the DtmfPad type key rather
        // than by the base Control key.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DtmfPad), new FrameworkPropertyMetadata(typeof(DtmfPad)));
    }

    protected virtual void OnDtmfKeyClicked(string dtmfKey)
    {
        // Source is set to the pad itself, so handlers see the pad as the sender whether the key
        // came from a button or from the editor.
        var args = new DtmfEventArgs(dtmfKey)
        {
            Source = this
        };

        RaiseEvent(args);
    }

    private TextBox? Editor { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Kept in a property because OnButtonClicked later appends clicked keys to this text box.
        Editor = Template.FindName(PartEditor, this) as TextBox;

        if (Editor is not null)
        {
            Editor.PreviewTextInput += OnTextBoxPreviewTextInput;
        }

        // Each button part is optional, and the key a button sends comes from its Content, not
        // from its part name.
        var button0 = Template.FindName(PartButton0, this) as Button;

        if (button0 != null)
        {
            button0.Click += OnButtonClicked;
        }

        var button1 = Template.FindName(PartButton1, this) as Button;

        if (button1 != null)
        {
            button1.Click += OnButtonClicked;
        }

        var button2 = Template.FindName(PartButton2, this) as Button;

        if (button2 != null)
        {
            button2.Click += OnButtonClicked;
        }

        var button3 = Template.FindName(PartButton3, this) as Button;

        if (button3 != null)
        {
            button3.Click += OnButtonClicked;
        }

        var button4 = Template.FindName(PartButton4, this) as Button;

        if (button4 != null)
        {
            button4.Click += OnButtonClicked;
        }

        var button5 = Template.FindName(PartButton5, this) as Button;

        if (button5 != null)
        {
            button5.Click += OnButtonClicked;
        }

        var button6 = Template.FindName(PartButton6, this) as Button;

        if (button6 != null)
        {
            button6.Click += OnButtonClicked;
        }

        var button7 = Template.FindName(PartButton7, this) as Button;

        if (button7 != null)
        {
            button7.Click += OnButtonClicked;
        }

        var button8 = Template.FindName(PartButton8, this) as Button;

        if (button8 != null)
        {
            button8.Click += OnButtonClicked;
        }

        var button9 = Template.FindName(PartButton9, this) as Button;

        if (button9 != null)
        {
            button9.Click += OnButtonClicked;
        }

        var buttonAsterisk = Template.FindName(PartButtonAsterisk, this) as Button;

        if (buttonAsterisk != null)
        {
            buttonAsterisk.Click += OnButtonClicked;
        }

        var buttonHash = Template.FindName(PartButtonHash, this) as Button;

        if (buttonHash != null)
        {
            buttonHash.Click += OnButtonClicked;
        }
    }

    /// <summary>
    /// Runs before the text box inserts the typed text, so setting Handled stops the insertion. For
    /// example, typing "5" raises the event and "5" then appears, while typing "a" is dropped with
    /// no event.
    /// </summary>
    private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var text = e.Text;

        string? dtmfKey = GetDtmfKey(text);

        if (!IsValidDtmfKey(dtmfKey))
        {
            e.Handled = true;
            return;
        }

        // Non-null here because IsValidDtmfKey returned true.
        OnDtmfKeyClicked(dtmfKey!);
    }

    private void OnButtonClicked(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Content is a string take part; a button holding an image or other
        // element is ignored.
        if (sender is not Button { Content: string content }) return;
        string? dtmfKey = GetDtmfKey(content);

        if (!IsValidDtmfKey(dtmfKey))
        {
            return;
        }

        // Setting Text in code bypasses PreviewTextInput, so the key is raised here once and not a
        // second time by the editor handler.
        Editor!.Text += dtmfKey;
        OnDtmfKeyClicked(dtmfKey!);
    }

    /// <summary>
    /// Returns the input unchanged when it is exactly one character, else null. For example, "#"
    /// gives "#", while "12" or "" gives null.
    /// </summary>
    private string? GetDtmfKey(string buttonContent)
    {
        if (buttonContent.Length == 1)
        {
            return buttonContent;
        }

        return null;
    }

    private bool IsValidDtmfKey(string? dtmfKey)
    {
        // Null is rejected first, then the twelve allowed keys are searched in order.
        return dtmfKey != null && Array.Exists(AllowedDtmfKeys, x => x == dtmfKey);
    }
}

/// <summary>
/// Sets RoutedEvent in its constructor, so RaiseEvent can route it without the caller naming the
/// event.
/// </summary>
public class DtmfEventArgs : RoutedEventArgs
{
    public string DtmfKey { get; }

    public DtmfEventArgs(string dtmfKey)
    {
        DtmfKey = dtmfKey;
        RoutedEvent = DtmfPad.DtmfKeyClickEvent;
    }
}
