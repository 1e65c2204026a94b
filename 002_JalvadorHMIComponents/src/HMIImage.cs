using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using Jalvador.TGDLib;
using System.Drawing.Imaging;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Refers to an image file. The bitmap is held only weakly and can be reloaded through the
    /// loader, while the sizes and the thumbnail are held strongly.
    /// </summary>
    public class HMIImage : INotifyPropertyChanged
    {
        /// <summary>
        /// The loader returns the bitmap and the file size in bytes. A null bitmap leaves the image
        /// unloaded.
        /// </summary>
        public delegate Bitmap ImageLoaderRoutine( string fileName, out long filesize);
        ImageLoaderRoutine _loader;
        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        private string _fileName;
        /// <summary>
        /// gets the relative path to the image file.  This path is relative to the directory where the VC was loaded from.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (value != _fileName)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                    // A new file name drops the cached bitmap and resets the sizes to 0, so the
                    // next access to LoadedImage loads the new file.
                    SetLoadedImage(null, 0);
                }
            }
        }

        /// <summary>
        /// The bitmap may be collected once no one else holds it. IsLoaded then turns false, and
        /// LoadedImage loads it again.
        /// </summary>
        WeakReference _loadedImageRef = new WeakReference(null);

        public HMIImage(ImageLoaderRoutine loader, Bitmap loaded, string fileName, long fileSize, object owner)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader cannot be null");
            }
            _loader = loader;
            _owner = owner;
            _fileName = fileName;
            if (loaded != null)
            {
                // The Tag carries the file name. Scaled copies take over the Tag, so they can
                // still be traced to the file.
                loaded.Tag = _fileName;
            }
            SetLoadedImage(loaded, fileSize);
        }

        public void SetLoadedImage(Bitmap image, long fileSize)
        {
            // clean up old reference if it exists and is different from the new image
            Image oldImage = _loadedImageRef.Target as Image;
            // The previous bitmap is disposed unless the same instance is set again. Callers must
            // not keep using a replaced bitmap.
            if (oldImage != null && oldImage != image)
            {
                oldImage.Dispose();
            }

            _loadedImageRef.Target = image;

            if (image == null)
            {
                this.Width = 0;
                this.Height = 0;
                FileSize = 0;
                ThumbnailImage = null;
            }
            else
            {
                FileSize = fileSize;
                this.Width = image.Width;
                this.Height = image.Height;

                // The weak target is already set and the parameter keeps the bitmap alive, so
                // LoadedImage inside returns this image and does not call the loader again.
                GenerateThumbnailImage(THUMBNAIL_IMAGE_SIZE, THUMBNAIL_IMAGE_SIZE);
            }

            NotifyPropertyChanged("LoadedImage");
        }
        int _width;

        public int Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }
        int _height;

        public int Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        object _owner;
        public object Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                if (_owner != value)
                {
                    _owner = value;
                    NotifyPropertyChanged("Owner");
                }
            }
        }

        /// <summary>
        /// Gets the loaded Image.  If this image isn't loaded yet, it will be loaded now.  It is not cloned
        /// because this would require an extreme amount of memory allocation, and this is the image
        /// instance that needs to survive for the sake of other components finding the image.
        /// </summary>
        public Bitmap LoadedImage
        {
            get
            {
                Bitmap b;
                b = _loadedImageRef.Target as Bitmap;
                if (b == null)
                {
                    // Without a file name nothing is loaded, and no state changes.
                    if (_fileName == null)
                    {
                        return null;
                    }
                    long filesize;
                    b = _loader(_fileName, out filesize);
                    if( b != null)
                    {
                        b.Tag = _fileName;
                    }
                    // A null result from the loader resets width, height and file size to 0.
                    SetLoadedImage(b, filesize);
                }
                
                return b;
            }
        }

        public bool IsMyLoadedImage(Image img)
        {
            // Compares by reference, and is false once the bitmap has been collected.
            return _loadedImageRef.Target == img;
        }

        public bool IsLoaded
        {
            get
            {
                return _loadedImageRef.Target != null;
            }
        }

        const int THUMBNAIL_IMAGE_SIZE = 32;


        Bitmap _thumbnailImage;

        public Bitmap ThumbnailImage
        {
            get
            {
                // If no image can be loaded, the thumbnail stays null, and each access calls the
                // loader again.
                if (_thumbnailImage == null)
                {
                    GenerateThumbnailImage(THUMBNAIL_IMAGE_SIZE, THUMBNAIL_IMAGE_SIZE);
                }

                return _thumbnailImage;
            }
            private set
            {
                if (_thumbnailImage != value)
                {
                    _thumbnailImage = value;
                    NotifyPropertyChanged("ThumbnailImage");
                }
            }
        }

        long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            private set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    NotifyPropertyChanged("FileSize");
                    NotifyPropertyChanged("FileSizeInKb");
                }
            }
        }

        public long FileSizeInKb
        {
            get
            {
                // Rounded up to whole kilobytes, see BytesToKb.
                return BytesToKb(_fileSize);
            }
        }

        private void GenerateThumbnailImage(int maxWidth, int maxHeight)
        {
            // Only a separate scaled copy is disposed. A small image serves as its own thumbnail
            // and must stay alive as the loaded bitmap.
            if (_thumbnailImage != null && _thumbnailImage != _loadedImageRef.Target)
            {
                Bitmap image = _thumbnailImage;
                ThumbnailImage = null;
                image.Dispose();
            }

            Bitmap img = LoadedImage;

            if (img != null)
            {
                // Images of at most 32 by 32 pixels are used as they are, without a copy.
                if (img.Width <= maxWidth && img.Height <= maxHeight)
                {
                    ThumbnailImage = img;
                }
                else
                {
                    Bitmap src = ScaleProportional(img, maxWidth, maxHeight);
                    // we need to save the original image filename to the thumbnail image name
                    // so we can create the same image from this
                    src.Tag = img.Tag;

                    ThumbnailImage = src;
                }
            }
        }

        /// <summary>
        /// Fits the image into the box and keeps its aspect ratio, and small images are scaled up.
        /// For 200x100 into 32x32, the height factor 0.32 gives a width of 64, which is too wide,
        /// so the width factor 0.16 gives 32x16. Very thin images keep at least one pixel on each
        /// side, e.g. 1000x10 gives 32x1, since the Bitmap constructor rejects a zero side.
        /// </summary>
        public static Bitmap ScaleProportional(Image src, int maxWidth, int maxHeight)
        {
            if (src == null) { return null; }


            int newWidth;
            int newHeight;

            double factor = (double)maxHeight / src.Height;
            if (src.Width * factor <= maxWidth)
            {
                newHeight = maxHeight;
                newWidth = Math.Max(1, (int)Math.Floor(src.Width * factor));
            }
            else
            {
                factor = (double)maxWidth / src.Width;
                newWidth = maxWidth;
                newHeight = Math.Max(1, (int)Math.Floor(src.Height * factor));
            }

            return ScaleImage(src, newWidth, newHeight);
        }

        public static Bitmap ScaleImage(Image src, int newWidth, int newHeight)
        {
            if (src == null) { return null; }

            // 32-bit ARGB keeps transparency whatever the source format is. The caller owns the
            // returned bitmap.
            Bitmap dest = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(dest))
            {
                Rectangle destRectangle = new Rectangle(0, 0, newWidth, newHeight);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                g.DrawImage(src, destRectangle);
            }

            dest.Tag = src.Tag;

            return dest;
        }


        public static ImageFormat ImageFormatFromExtension(string fileName)
        {
            // possible formats are: Bmp, Emf, Exif, Gif, Icon, Jpeg, MemoryBmp, Png, Tiff, Wmf

            string ext = Path.GetExtension(fileName).ToLower();

            switch (ext)
            {
                case ".jpg":
                case ".jpe":
                case ".jpeg":
                case ".jfif":
                    return ImageFormat.Jpeg;

                case ".png":
                    return ImageFormat.Png;

                case ".gif":
                    return ImageFormat.Gif;

                case ".exif":
                    return ImageFormat.Exif;

                case ".ico":
                    return ImageFormat.Icon;

                case ".bmp":
                    return ImageFormat.Bmp;

                case ".emf":
                    return ImageFormat.Emf;

                case ".tiff":
                case ".tif":
                    return ImageFormat.Tiff;

                case ".wmf":
                    return ImageFormat.Wmf;

                default:
                    return ImageFormat.Bmp;

            }
        }

        /// <summary>
        /// Rounds up to whole kilobytes: 0 gives 0, 1 to 1024 give 1, and 1025 gives 2.
        /// </summary>
        public static long BytesToKb(long bytes)
        {
            // simply truncate the Kbs and add one
            return (bytes + 1023) / 1024;
        }
    }
}
