/*
 * Shows an image fitted into a fixed 500×400 canvas and lets the user move and resize a crop
 * rectangle over it. Loading a file sets the image source and schedules InitializeCropRect, which
 * computes the fitted display size and places a default crop box. Drags on the canvas move the box
 * and drags on tagged handle elements resize it, and both are clamped to the displayed image. Each
 * accepted change goes through UpdateCropVisual, which repositions the box and its dimming
 * overlays and raises CropChanged. GetImageSpaceCropRect maps the canvas-space rectangle back to
 * bitmap pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace OutfitManager.Controls
{
    public partial class ImageCropControl : UserControl
    {
        /// <summary>
        /// Raised from UpdateCropVisual with the canvas-space rectangle on every update, including
        /// each mouse-move step of a drag or resize.
        /// </summary>
        public event EventHandler<Rect>? CropChanged;

        /// <summary>
        /// Pointer position at the last applied move step. Moves compute their deltas from it, so
        /// it is advanced after each accepted step.
        /// </summary>
        private Point _dragStart;
        private bool _isDragging = false;
        /// <summary>
        /// Dragging and resizing are separate modes, and Canvas_MouseDown refuses to start a drag
        /// while a resize is in progress.
        /// </summary>
        private bool _isResizing = false;
        /// <summary>
        /// Tag of the handle being dragged, matched against the corner and edge names in
        /// Handle_MouseMove.
        /// </summary>
        private string? _resizeHandle = null;
        /// <summary>
        /// Crop rectangle in canvas coordinates, not image pixels.
        /// </summary>
        private Rect _cropRect;
        /// <summary>
        /// Fitted display size of the image in canvas units. It stays 0 until InitializeCropRect
        /// runs, and UpdateCropVisual does nothing while either value is 0.
        /// </summary>
        private double _imageActualWidth = 0;
        private double _imageActualHeight = 0;

        public ImageCropControl()
        {
            InitializeComponent();
            // Any size change of the image rebuilds the default crop box, discarding whatever
            // position and size the user had set.
            MainImage.SizeChanged += (s, e) => InitializeCropRect();
        }

        public void LoadImage(string imagePath)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // Uri(string) needs an absolute path or URI; a relative path throws UriFormatException
            // here.
            bitmap.UriSource = new Uri(imagePath);
            // OnLoad reads the whole file during EndInit, so the bitmap does not keep the file
            // open afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            
            MainImage.Source = bitmap;
            
            // Force layout update
            MainImage.UpdateLayout();
            
            // Wait for the image to be rendered to get actual dimensions
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs at Loaded priority after layout. The type check skips the work if the
                // source was replaced by something other than a BitmapImage in the meantime.
                if (MainImage.Source is BitmapImage)
                {
                    // Measure and arrange the image to get its desired size
                    MainImage.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // The crop rectangle is computed one dispatcher step later, at Render
                    // priority, after this arrange pass.
                    MainImage.Arrange(new Rect(0, 0, MainImage.DesiredSize.Width, MainImage.DesiredSize.Height));
                    
                    // Now initialize crop rectangle
                    Dispatcher.BeginInvoke(new Action(() => InitializeCropRect()), System.Windows.Threading.DispatcherPriority.Render);
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Only sets the source and schedules no crop rectangle. The crop box is reset only if the
        /// image's size then changes and fires SizeChanged.
        /// </summary>
        public void LoadImage(BitmapImage bitmap)
        {
            MainImage.Source = bitmap;
        }

        private void InitializeCropRect()
        {
            if (MainImage.Source == null) return;
            
            // Only BitmapImage sources are handled, because the pixel dimensions are read from
            // one.
            var bitmapImage = MainImage.Source as BitmapImage;
            if (bitmapImage == null) return;
            
            // Hardcoded canvas dimensions
            const double canvasWidth = 500;
            const double canvasHeight = 400;
            
            // Calculate the actual displayed size of the image
            double imageAspectRatio = (double)bitmapImage.PixelWidth / bitmapImage.PixelHeight;
            double canvasAspectRatio = canvasWidth / canvasHeight;
            
            // Fits the bitmap inside the canvas while keeping its aspect ratio: an image wider
            // than 1.25 fills the width, otherwise it fills the height. Example: a 1000×500 px
            // image has ratio 2 > 1.25, so it is shown at 500×250.
            if (imageAspectRatio > canvasAspectRatio)
            {
                _imageActualWidth = canvasWidth;
                _imageActualHeight = canvasWidth / imageAspectRatio;
            }
            else
            {
                _imageActualHeight = canvasHeight;
                _imageActualWidth = canvasHeight * imageAspectRatio;
            }
            
            // Center the actual image area within the canvas
            double offsetX = (canvasWidth - _imageActualWidth) / 2;
            // Continuing the example, the offsets are 0 horizontally and (400-250)/2 = 75
            // vertically.
            double offsetY = (canvasHeight - _imageActualHeight) / 2;
            
            // Initial crop rectangle - centered on the actual image
            double cropWidth = _imageActualWidth * 0.4;  // 40% of image width
            double cropHeight = _imageActualHeight * 0.8;  // 80% of image height
            
            // Center the crop rectangle on the displayed image
            double cropX = offsetX + (_imageActualWidth - cropWidth) / 2;
            // Example: the crop box is 200×200 (40% of 500 and 80% of 250) and starts at x = 0 +
            // (500-200)/2 = 150, y = 75 + (250-200)/2 = 100.
            double cropY = offsetY + (_imageActualHeight - cropHeight) / 2;
            
            _cropRect = new Rect(cropX, cropY, cropWidth, cropHeight);
            UpdateCropVisual();
        }

        /// <summary>
        /// Stores the rectangle as given, in canvas coordinates, without clamping it to the image.
        /// It is drawn only once a display size is known.
        /// </summary>
        public void SetCropRect(Rect rect)
        {
            _cropRect = rect;
            UpdateCropVisual();
        }

        /// <summary>
        /// Returns canvas coordinates; GetImageSpaceCropRect gives bitmap pixels.
        /// </summary>
        public Rect GetCropRect()
        {
            return _cropRect;
        }
        
        public Rect GetImageSpaceCropRect()
        {
            // Convert crop rectangle from Canvas coordinates to image coordinates
            if (MainImage.Source is BitmapImage bitmapImage)
            {
                // The fit below repeats InitializeCropRect's math but takes the canvas size from
                // the image element's rendered size instead of the 500×400 constants.
                double canvasWidth = MainImage.ActualWidth;
                double canvasHeight = MainImage.ActualHeight;
                
                // Calculate displayed image size
                double imageAspectRatio = (double)bitmapImage.PixelWidth / bitmapImage.PixelHeight;
                double canvasAspectRatio = canvasWidth / canvasHeight;
                
                double imageActualWidth, imageActualHeight;
                if (imageAspectRatio > canvasAspectRatio)
                {
                    imageActualWidth = canvasWidth;
                    imageActualHeight = canvasWidth / imageAspectRatio;
                }
                else
                {
                    imageActualHeight = canvasHeight;
                    imageActualWidth = canvasHeight * imageAspectRatio;
                }
                
                // Calculate offset of displayed image within canvas
                double offsetX = (canvasWidth - imageActualWidth) / 2;
                double offsetY = (canvasHeight - imageActualHeight) / 2;
                
                // Convert crop rect from canvas space to image space
                double imageSpaceX = _cropRect.X - offsetX;
                double imageSpaceY = _cropRect.Y - offsetY;
                double imageSpaceWidth = _cropRect.Width;
                double imageSpaceHeight = _cropRect.Height;
                
                // Scale to actual image dimensions
                double scaleX = (double)bitmapImage.PixelWidth / imageActualWidth;
                double scaleY = (double)bitmapImage.PixelHeight / imageActualHeight;
                
                return new Rect(
                    imageSpaceX * scaleX,
                    imageSpaceY * scaleY,
                    imageSpaceWidth * scaleX,
                    imageSpaceHeight * scaleY
                );
            }
            
            // Without a BitmapImage source, the canvas rectangle is returned unconverted.
            return _cropRect;
        }

        private void UpdateCropVisual()
        {
            // Nothing is drawn until a display size exists, which also suppresses CropChanged for
            // a SetCropRect call made before that.
            if (_imageActualWidth <= 0 || _imageActualHeight <= 0) return;

            const double canvasWidth = 500;
            const double canvasHeight = 400;
            
            // Update crop box position
            Canvas.SetLeft(CropBox, _cropRect.X);
            Canvas.SetTop(CropBox, _cropRect.Y);
            CropBox.Width = _cropRect.Width;
            CropBox.Height = _cropRect.Height;

            // Update overlays
            // Top overlay
            TopOverlay.Width = Math.Max(0, canvasWidth);
            TopOverlay.Height = Math.Max(0, _cropRect.Y);
            Canvas.SetLeft(TopOverlay, 0);
            Canvas.SetTop(TopOverlay, 0);

            // Left overlay
            LeftOverlay.Width = Math.Max(0, _cropRect.X);
            LeftOverlay.Height = Math.Max(0, _cropRect.Height);
            Canvas.SetLeft(LeftOverlay, 0);
            Canvas.SetTop(LeftOverlay, _cropRect.Y);

            // Right overlay
            double rightWidth = Math.Max(0, canvasWidth - (_cropRect.X + _cropRect.Width));
            RightOverlay.Width = rightWidth;
            RightOverlay.Height = Math.Max(0, _cropRect.Height);
            Canvas.SetLeft(RightOverlay, _cropRect.X + _cropRect.Width);
            Canvas.SetTop(RightOverlay, _cropRect.Y);

            // Bottom overlay
            BottomOverlay.Width = Math.Max(0, canvasWidth);
            double bottomHeight = Math.Max(0, canvasHeight - (_cropRect.Y + _cropRect.Height));
            BottomOverlay.Height = bottomHeight;
            Canvas.SetLeft(BottomOverlay, 0);
            Canvas.SetTop(BottomOverlay, _cropRect.Y + _cropRect.Height);

            CropChanged?.Invoke(this, _cropRect);
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press that began on a resize handle is processed in Handle_MouseDown, and this
            // check stops it also starting a move.
            if (_isResizing) return; // Handle resize handles separately

            _dragStart = e.GetPosition(CropCanvas);
            Point point = _dragStart;

            // A press outside the crop box starts nothing. Mouse capture keeps move events
            // arriving even if the pointer leaves the canvas.
            if (_cropRect.Contains(point))
            {
                _isDragging = true;
                CropCanvas.CaptureMouse();
                CropBox.Cursor = Cursors.SizeAll;
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            Point currentPos = e.GetPosition(CropCanvas);
            // The delta is measured from the previous move event, not from the press, because
            // _dragStart is advanced at the end of each step.
            Vector delta = currentPos - _dragStart;

            double newX = _cropRect.X + delta.X;
            double newY = _cropRect.Y + delta.Y;

            // Constrain to the displayed image bounds
            const double canvasWidth = 500;
            const double canvasHeight = 400;
            double offsetX = (canvasWidth - _imageActualWidth) / 2;
            double offsetY = (canvasHeight - _imageActualHeight) / 2;
            
            double minX = offsetX;
            double minY = offsetY;
            // The upper bounds subtract the box size so its far edge stays inside the image.
            // Example: a 500-wide display with 0 offset and a 200-wide box allows x from 0 to 300.
            double maxX = offsetX + _imageActualWidth - _cropRect.Width;
            double maxY = offsetY + _imageActualHeight - _cropRect.Height;

            newX = Math.Max(minX, Math.Min(newX, maxX));
            newY = Math.Max(minY, Math.Min(newY, maxY));

            _cropRect.X = newX;
            _cropRect.Y = newY;

            _dragStart = currentPos;
            UpdateCropVisual();
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Resets unconditionally, so a release that ends no drag has no further effect.
            _isDragging = false;
            CropCanvas.ReleaseMouseCapture();
            CropBox.Cursor = Cursors.Cross;
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is string tag)
            {
                _resizeHandle = tag;
                _isResizing = true;
                _dragStart = e.GetPosition(CropCanvas);
                // Capture goes to the handle element, so its own MouseMove and MouseUp handlers
                // receive the rest of the gesture.
                element.CaptureMouse();
                // Don't let event propagate to avoid triggering canvas drag
                e.Handled = true;
            }
        }

        private void Handle_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isResizing) return;

            Point currentPos = e.GetPosition(CropCanvas);
            Vector delta = currentPos - _dragStart;

            Rect newRect = _cropRect;

            // An edge that moves with the pointer shifts X or Y and changes Width or Height by the
            // opposite amount, so the opposite edge stays put. An unrecognized tag leaves the
            // rectangle unchanged.
            switch (_resizeHandle)
            {
                case "TopLeft":
                    newRect.X += delta.X;
                    newRect.Y += delta.Y;
                    newRect.Width -= delta.X;
                    newRect.Height -= delta.Y;
                    break;
                case "TopRight":
                    newRect.Y += delta.Y;
                    newRect.Width += delta.X;
                    newRect.Height -= delta.Y;
                    break;
                case "BottomLeft":
                    newRect.X += delta.X;
                    newRect.Width -= delta.X;
                    newRect.Height += delta.Y;
                    break;
                case "BottomRight":
                    newRect.Width += delta.X;
                    newRect.Height += delta.Y;
                    break;
                case "Top":
                    newRect.Y += delta.Y;
                    newRect.Height -= delta.Y;
                    break;
                case "Bottom":
                    newRect.Height += delta.Y;
                    break;
                case "Left":
                    newRect.X += delta.X;
                    newRect.Width -= delta.X;
                    break;
                case "Right":
                    newRect.Width += delta.X;
                    break;
            }

            // Ensure minimum size and keep within the displayed image bounds
            const double canvasWidth = 500;
            const double canvasHeight = 400;
            double offsetX = (canvasWidth - _imageActualWidth) / 2;
            double offsetY = (canvasHeight - _imageActualHeight) / 2;
            
            double minX = offsetX;
            double minY = offsetY;
            double maxX = offsetX + _imageActualWidth;
            double maxY = offsetY + _imageActualHeight;
            
            // The candidate is applied only if it is at least 30×30 and fully inside the displayed
            // image. Otherwise nothing changes, including _dragStart, so the next move measures
            // from the last accepted position and the box catches up when the pointer returns to a
            // valid spot.
            if (newRect.Width >= 30 && newRect.Height >= 30 &&
                newRect.X >= minX && newRect.Y >= minY &&
                newRect.X + newRect.Width <= maxX &&
                newRect.Y + newRect.Height <= maxY)
            {
                _cropRect = newRect;
                _dragStart = currentPos;
                UpdateCropVisual();
            }
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the mode and handle makes later moves over the handle do nothing.
            _isResizing = false;
            _resizeHandle = null;
            if (sender is FrameworkElement element)
            {
                element.ReleaseMouseCapture();
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
