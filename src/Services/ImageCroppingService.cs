using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Drawing;

namespace OutfitManager.Services;

/// <summary>
/// Service for cropping images using System.Drawing.
/// </summary>
public class ImageCroppingService
{
    /// <summary>
    /// Crops an image to the specified rectangle using System.Drawing.
    /// </summary>
    /// <param name="imagePath">Path to the source image file.</param>
    /// <param name="cropRect">Rectangle defining the crop area.</param>
    /// <returns>Byte array containing the cropped image data.</returns>
        public async Task<byte[]> CropImageAsync(string imagePath, Rect cropRect)
        {
            // Decoding and encoding run on the thread pool. The caller awaits either the PNG bytes
            // or the exception.
            return await Task.Run(() =>
            {
                // Image.FromFile keeps the file open until it is disposed. The using blocks
                // release it before returning.
                try
                {
                    // Crop using System.Drawing
                    using (var originalImage = Image.FromFile(imagePath))
                    using (var originalBitmap = new Bitmap(originalImage))
                    {
                        // Casting truncates toward zero, so 10.9 becomes 10.
                        var cropRectInt = new Rectangle(
                            (int)cropRect.X,
                            (int)cropRect.Y,
                            (int)cropRect.Width,
                            (int)cropRect.Height);

                        // Ensure crop rectangle is within image bounds
                        cropRectInt = Rectangle.Intersect(
                            cropRectInt,
                            new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height));

                        // Intersect clamps the rectangle to the image: (-10, 5, 50, 50) on a
                        // 100×100 image becomes (0, 5, 40, 50). A rectangle fully outside the
                        // image ends with zero size and throws here.
                        if (cropRectInt.Width <= 0 || cropRectInt.Height <= 0)
                            throw new InvalidOperationException("Invalid crop rectangle");

                        using (var croppedBitmap = originalBitmap.Clone(cropRectInt, originalBitmap.PixelFormat))
                        using (var ms = new MemoryStream())
                        {
                            // Output is always PNG, whatever the source format.
                            croppedBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            return ms.ToArray();
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

    /// <summary>
    /// Gets the suggested crop rectangle for an image.
    /// </summary>
    /// <param name="imageWidth">Original image width.</param>
    /// <param name="imageHeight">Original image height.</param>
    /// <returns>Suggested crop rectangle (center crop).</returns>
    public Rect GetSuggestedCropRect(double imageWidth, double imageHeight)
    {
        // Suggest a centered crop for avatar screenshots
        double targetWidth = imageWidth * 0.4; // 40% of original width
        double targetHeight = imageHeight * 0.8; // 80% of original height

        double x = (imageWidth - targetWidth) / 2; // Center horizontally
        double y = (imageHeight - targetHeight) / 2; // Center vertically

        // For a 1920×1080 image this gives 768×864 at (576, 108).
        return new Rect(x, y, targetWidth, targetHeight);
    }
}
