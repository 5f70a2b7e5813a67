// Stands in for DotNetProjects.SVGImage's SVGImage control: shows the SVG named by Source (a URI string, e.g. a pack
// URI) or UriSource through SVGRender, scaled uniformly into its size and centred; OverrideColor as in SVGRender.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace SVGImage.SVG;

/// <summary>
/// Reloads the drawing whenever Source, UriSource or OverrideColor changes (UriSource wins) from a
/// file or an application resource, then measures and draws it scaled uniformly to fit and centred.
/// </summary>
public class SVGImage : FrameworkElement
{
    public enum eSizeType
    {
        ViewBoxToSizeNoStretch,
    }

    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(string), typeof(SVGImage), new PropertyMetadata(null, Reload));

    public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register(
        nameof(UriSource), typeof(Uri), typeof(SVGImage), new PropertyMetadata(null, Reload));

    public static readonly DependencyProperty OverrideColorProperty = DependencyProperty.Register(
        nameof(OverrideColor), typeof(Color?), typeof(SVGImage), new PropertyMetadata(null, Reload));

    private Drawing _drawing;

    public string Source
    {
        get => (string)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public Uri UriSource
    {
        get => (Uri)GetValue(UriSourceProperty);
        set => SetValue(UriSourceProperty, value);
    }

    public Color? OverrideColor
    {
        get => (Color?)GetValue(OverrideColorProperty);
        set => SetValue(OverrideColorProperty, value);
    }

    /// <summary>
    /// Nothing in this stub reads SizeType, so every value lays out the same way; in the library it
    /// selects how the drawing is sized.
    /// </summary>
    public eSizeType SizeType { get; set; }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (_drawing is null)
        {
            return new Size();
        }

        var natural = _drawing.Bounds.Size;
        var scale = Math.Min(availableSize.Width / natural.Width, availableSize.Height / natural.Height);
        return double.IsInfinity(scale) ? natural : new Size(natural.Width * scale, natural.Height * scale);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_drawing is null)
        {
            return;
        }

        var bounds = _drawing.Bounds;
        var scale = Math.Min(RenderSize.Width / bounds.Width, RenderSize.Height / bounds.Height);
        drawingContext.PushTransform(new TranslateTransform(
            (RenderSize.Width - bounds.Width * scale) / 2 - bounds.X * scale,
            (RenderSize.Height - bounds.Height * scale) / 2 - bounds.Y * scale));
        drawingContext.PushTransform(new ScaleTransform(scale, scale));
        drawingContext.DrawDrawing(_drawing);
        drawingContext.Pop();
        drawingContext.Pop();
    }

    private static void Reload(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var image = (SVGImage)d;
        var uri = image.UriSource ?? (string.IsNullOrEmpty(image.Source) ? null : new Uri(image.Source, UriKind.RelativeOrAbsolute));
        image._drawing = uri is null ? null : Load(uri, image.OverrideColor);
        image.InvalidateMeasure();
        image.InvalidateVisual();
    }

    private static Drawing Load(Uri uri, Color? overrideColor)
    {
        using var stream = uri.IsAbsoluteUri && uri.IsFile ? File.OpenRead(uri.LocalPath) : Application.GetResourceStream(uri)?.Stream;
        return stream is null ? null : new SVGRender { OverrideColor = overrideColor }.LoadDrawing(stream);
    }
}
