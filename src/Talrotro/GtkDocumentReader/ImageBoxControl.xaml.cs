/*
 * Loads an embedded picture into a clickable, optionally bordered image box and reports its
 * natural size for layout. EmbeddedAttachment carries the picture's data and raises change
 * notifications, and SetPicture makes it the control's DataContext. The image comes either
 * straight from ImgPath or, when that is empty, from an asynchronous lookup by BbPicId whose
 * callback is queued back onto the dispatcher before it touches the control. Both paths record the
 * pixel size, cap the button to it, set ImgIsLoaded, replay any pending icon height and then raise
 * ImageLoaded. ControlWidth and ControlHeight add border, padding and caption to that size.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talrotro.SmartClient.ClientServices;
using ImageSource = Talrotro.SmartClient.ClientServices.ImageSource;

namespace Talrotro.GtkDocumentReader
{
    /// <summary>
    /// Each setter returns early when the value is unchanged, so PropertyChanged fires only on real
    /// changes.
    /// </summary>
    public class EmbeddedAttachment : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property with no change notification; SetPicture reads it only when ImgPath
        /// is empty.
        /// </summary>
        public int BbPicId { get; set; }

        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set
            {
                if (_caption == value)
                    return;
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }

        private string _tooltip;
        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                if (_tooltip == value)
                    return;
                _tooltip = value;
                OnPropertyChanged("Tooltip");
            }
        }

        private string _linkUri;
        public string LinkUri
        {
            get { return _linkUri; }
            set
            {
                if (_linkUri == value)
                    return;
                _linkUri = value;
                OnPropertyChanged("LinkUri");
            }
        }

        private string _imgPath;
        public string ImgPath
        {
            get { return _imgPath; }
            set
            {
                if (_imgPath == value)
                    return;
                _imgPath = value;
                OnPropertyChanged("ImgPath");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String name)
        {
            // The handler is copied to a local so that a subscriber removed between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        private bool _isVideo;
        public bool IsVideo
        {
            get
            {
                return _isVideo;
            }
            set
            {
                if (_isVideo == value)
                    return;
                _isVideo = value;
                OnPropertyChanged("IsVideo");
            }
        }

        private bool _withBorder;
        public bool WithBorder
        {
            get
            {
                return _withBorder;
            }
            set
            {
                if (_withBorder == value)
                    return;
                _withBorder = value;
                OnPropertyChanged("WithBorder");
            }
        }

    }

    /// <summary>
    /// Interaction logic for ImageBoxControl.xaml
    /// </summary>
    public partial class ImageBoxControl
    {
        /// <summary>
        /// Registered without metadata, so these start at the type default (zero Thickness, null
        /// Brush) until something sets them.
        /// </summary>
        public static readonly DependencyProperty ImgBorderThicknessProperty = DependencyProperty.Register("ImgBorderThickness", typeof(Thickness), typeof(ImageBoxControl));
        public static readonly DependencyProperty ImgBorderPaddingProperty = DependencyProperty.Register("ImgBorderPadding", typeof(Thickness), typeof(ImageBoxControl));
        public static readonly DependencyProperty ImgBorderBrushProperty = DependencyProperty.Register("ImgBorderBrush", typeof(Brush), typeof(ImageBoxControl));

        public Thickness ImgBorderThickness
        {
            get { return (Thickness)GetValue(ImgBorderThicknessProperty); }
            set { SetValue(ImgBorderThicknessProperty, value); }
        }

        public Thickness ImgBorderPadding
        {
            get { return (Thickness)GetValue(ImgBorderPaddingProperty); }
            set { SetValue(ImgBorderPaddingProperty, value); }
        }

        public Brush ImgBorderBrush
        {
            get { return (Brush)GetValue(ImgBorderBrushProperty); }
            set { SetValue(ImgBorderBrushProperty, value); }
        }

        public delegate void ImageLoadedEventHandler(object sender);
        public event ImageLoadedEventHandler ImageLoaded;

        public double ImageWidth {get; private set;}
        public double ImageHeight { get; private set; }
        public bool IsIconMode { get; set; }
        public bool ImgIsLoaded { get; set; }
        /// <summary>
        /// Height last requested by SetIconSize, kept so that it can be applied once the image size
        /// is known.
        /// </summary>
        private double IconModeHeight { get; set; }
        
        private EmbeddedAttachment _attachment;

		public ImageBoxControl()
		{
            InitializeComponent();
            IsIconMode = false;
            ImgIsLoaded = false;
		}

        void OnImageClick(object sender, RoutedEventArgs e)
        {
            // Relies on SetPicture having stored _attachment before any click arrives.
            DocumentReaderWrapper.ScSendLinkClicked(_attachment.LinkUri);
        }

        public void SetPicture(EmbeddedAttachment pic)
        {
            _attachment = pic;
            this.DataContext = pic;
            btnImage.IsEnabled = !string.IsNullOrEmpty(pic.LinkUri);
            
            SetCaptionVisibility(!string.IsNullOrEmpty(_attachment.Caption));

            // Without a border, thickness and padding are zeroed so the image sits flush.
            if (!pic.WithBorder)
            {
                ImgBorderThickness = new Thickness(0);
                ImgBorderPadding = new Thickness(0);
            }

            if (!string.IsNullOrEmpty(pic.ImgPath))
            {
                // DelayCreation with no caching; only the pixel dimensions are read from this
                // frame.
                var img = BitmapFrame.Create(new Uri(pic.ImgPath), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                ImageWidth = img.PixelWidth;
                ImageHeight = img.PixelHeight;
                // Caps the button at the image's natural pixel size so it is not stretched beyond
                // it.
                btnImage.MaxWidth = ImageWidth;
                btnImage.MaxHeight = ImageHeight;
                ImgIsLoaded = true;

                // Replays an icon height that was requested before the image was loaded.
                if (IsIconMode) SetIconSize(IconModeHeight);

                if (ImageLoaded != null) ImageLoaded(this);
            }
            else
            {
                try
                {
                    var imgID = pic.BbPicId;
                    // A fresh cookie is created for each request; the handler below does not check
                    // it.
                    var cookie = Guid.NewGuid();

                    // The callback may arrive on another thread, so its whole body is queued on
                    // the dispatcher.
                    ScGetImageEventHandler handler = (imageId, cookieFromCall, res) => InvokeOnUI(() =>
                        {

                            // An incomplete result is ignored: ImgIsLoaded stays false and
                            // ImageLoaded is not raised.
                            if (!res.IsCompleted)
                                return;
                            _attachment.ImgPath = "file://" + res.ImagePath;
                            var img = BitmapFrame.Create(new Uri(pic.ImgPath), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                            ImageWidth = img.PixelWidth;
                            ImageHeight = img.PixelHeight;
                            btnImage.MaxWidth = ImageWidth;
                            btnImage.MaxHeight = ImageHeight;
                            ImgIsLoaded = true;

                            if (IsIconMode) SetIconSize(IconModeHeight);

                            if (ImageLoaded != null) ImageLoaded(this);
                        });

                    ImageSource.GetImageById((uint)imgID, cookie, handler);

                }
                catch (Exception e)
                {
                    Trace.WriteLine("Image Loading Error: " + e, "ERROR");
                }
            }
        }

        public double ControlWidth()
        {
            // Example: border 1, padding 2, image width 100 gives 1 + 2 + 100 + 2 + 1 = 106.
            // Before loading, ImageWidth is 0.
            return imgBorder.BorderThickness.Left + imgBorder.Padding.Left + ImageWidth +
                    imgBorder.Padding.Right + imgBorder.BorderThickness.Right;
        }

        public double ControlHeight()
        {
            // Fills the caption text if it has not been set yet, so its height can be counted.
            if (string.IsNullOrEmpty(txtCaption.Text))
                txtCaption.Text = _attachment.Caption;

            //update Caption DesiredSize
            txtCaption.Arrange(new Rect(0, 0, ControlWidth(), 200));
            
            // Adds the caption's measured height below the framed image; ImageHeight is 0 until
            // the image loads.
            return imgBorder.BorderThickness.Top + imgBorder.Padding.Top + ImageHeight +
                imgBorder.Padding.Bottom + imgBorder.BorderThickness.Bottom + txtCaption.DesiredSize.Height;
        }

        private void InvokeOnUI(Action action)
        {
            // Queues the action and returns at once without waiting for it to run.
            Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void SetCaptionVisibility(bool visible)
        {
            txtCaption.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetIconSize(double height)
        {
            // The mode and height are recorded before the load check so that a call made before
            // loading is replayed by SetPicture.
            IsIconMode = true;
            IconModeHeight = height;

            if(!ImgIsLoaded)
                return;

            Height = height;
            // Keeps the whole control's aspect ratio, caption included: a 106 x 80 control sized
            // to height 40 gets width 53. The button is then pinned to exactly that box.
            Width = (ControlWidth() / ControlHeight()) * height;
            btnImage.MinHeight = Height;
            btnImage.MaxHeight = Height;
            btnImage.MinWidth = Width;
            btnImage.MaxWidth = Width;
        }

    }
}
