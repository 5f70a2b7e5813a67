/*
 * Keeps Text and the document in sync in both directions; _isUpdatingText stops each direction
 * from triggering the other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A rich text box whose plain text can be bound (<see cref="Text"/>).
/// </summary>
public class RichTextBoxEx : RichTextBox
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(RichTextBoxEx),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((RichTextBoxEx)d).ShowText(e.NewValue as string)));

    /// <summary>
    /// True while one side is written from the other; without it, an edit would push Text back
    /// through ShowText and rebuild the document.
    /// </summary>
    private bool _isUpdatingText;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (_isUpdatingText)
        {
            return;
        }

        _isUpdatingText = true;
        // Text over the whole document ends with a paragraph break, which is trimmed here; for
        // example, a paragraph "ab" yields "ab", not "ab\r\n".
        Text = new TextRange(Document.ContentStart, Document.ContentEnd).Text.TrimEnd('\r', '\n');
        _isUpdatingText = false;
    }

    private void ShowText(string text)
    {
        if (_isUpdatingText)
        {
            return;
        }

        _isUpdatingText = true;
        // Setting Text replaces the whole document with one plain paragraph, so any formatting is
        // lost.
        Document.Blocks.Clear();
        Document.Blocks.Add(new Paragraph(new Run(text ?? string.Empty)));
        _isUpdatingText = false;
    }
}
