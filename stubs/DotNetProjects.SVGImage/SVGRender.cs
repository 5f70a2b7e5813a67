// Stands in for DotNetProjects.SVGImage's SVGRender: turns an SVG stream into a WPF Drawing. The served package Svg
// parses and draws the SVG; the picture is taken into WPF as a bitmap of at least 128 pixels on its longer side, at the
// SVG's own size. OverrideColor paints every filled or stroked shape in that one colour (monochrome icons).
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Svg;
using DrawingColor = System.Drawing.Color;
using DrawingImageLockMode = System.Drawing.Imaging.ImageLockMode;
using DrawingPixelFormat = System.Drawing.Imaging.PixelFormat;
using DrawingRectangle = System.Drawing.Rectangle;

namespace SVGImage.SVG;

public class SVGRender
{
    private const double MinimumRasterSize = 128;

    public Color? OverrideColor { get; set; }

    public Drawing LoadDrawing(Stream stream)
    {
        var document = SvgDocument.Open<SvgDocument>(stream);
        if (OverrideColor is { } color)
        {
            var paint = new SvgColourServer(DrawingColor.FromArgb(color.A, color.R, color.G, color.B));
            document.Fill = paint;
            foreach (var element in document.Descendants())
            {
                if (element.Fill is not null && element.Fill != SvgPaintServer.None)
                {
                    element.Fill = paint;
                }

                if (element.Stroke is not null && element.Stroke != SvgPaintServer.None)
                {
                    element.Stroke = paint;
                }
            }
        }

        var size = document.GetDimensions();
        var width = size.Width > 0 ? size.Width : 16d;
        var height = size.Height > 0 ? size.Height : 16d;
        var scale = Math.Max(2d, MinimumRasterSize / Math.Max(width, height));
        using var bitmap = document.Draw((int)Math.Ceiling(width * scale), (int)Math.Ceiling(height * scale));

        var data = bitmap.LockBits(new DrawingRectangle(0, 0, bitmap.Width, bitmap.Height), DrawingImageLockMode.ReadOnly,
            DrawingPixelFormat.Format32bppArgb);
        BitmapSource image;
        try
        {
            image = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgra32, null, data.Scan0,
                data.Stride * bitmap.Height, data.Stride);
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        image.Freeze();
        var drawing = new ImageDrawing(image, new Rect(0, 0, width, height));
        drawing.Freeze();
        return drawing;
    }
}
