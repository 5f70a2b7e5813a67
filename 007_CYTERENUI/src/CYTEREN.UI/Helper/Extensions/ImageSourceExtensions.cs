/*
 * Produces a greyscale copy of an image that keeps its transparency. The image is rasterised,
 * converted to a grey pixel format with no alpha, then redrawn through an opacity mask made from
 * the original pixels into a frozen 96-DPI bitmap.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class ImageSourceExtensions
    {
        public static BitmapSource ToGreyScaledBitmapSource(this ImageSource imageSource)
        {
            if (imageSource == null)
                return null;

            var sourceBitmap = imageSource.ToBitmapSource();
            var greyscaleImage = new FormatConvertedBitmap();
            greyscaleImage.BeginInit();
            greyscaleImage.Source = sourceBitmap;
            // Gray32Float stores no alpha channel, so transparency is lost here and restored by
            // the opacity mask below.
            greyscaleImage.DestinationFormat = PixelFormats.Gray32Float;
            greyscaleImage.EndInit();
            greyscaleImage.Freeze();

            var maskedVisual = new DrawingVisual();
            using (var maskedContext = maskedVisual.RenderOpen())
            {
                // The mask takes each pixel's alpha from the original bitmap, so a fully
                // transparent corner of an icon stays transparent while opaque areas show the grey
                // values.
                maskedContext.PushOpacityMask(new ImageBrush(sourceBitmap));
                maskedContext.DrawImage(greyscaleImage, new Rect(0, 0, sourceBitmap.Width, sourceBitmap.Height));
                maskedContext.Pop();
            }
            var maskedBitmap = new RenderTargetBitmap(sourceBitmap.PixelWidth, sourceBitmap.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            maskedBitmap.Render(maskedVisual);
            maskedBitmap.Freeze();

            return maskedBitmap;
        }

        private static BitmapSource ToBitmapSource(this ImageSource imageSource)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawImage(imageSource, new Rect(new Point(0, 0), new Size(imageSource.Width, imageSource.Height)));
            drawingContext.Close();
            // The pixel size is the image's DIP size truncated to whole pixels, so at 96 DPI an
            // image 15.7 wide becomes a bitmap 15 pixels wide.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int) imageSource.Width, (int) imageSource.Height, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }
    }
}
