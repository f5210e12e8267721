/*
 * Holds one GDI+ image behind a COM-visible interface. Loading from a file, a URL, a byte array or
 * a file's thumbnail replaces the held image; resize, crop and flatten swap in a new bitmap; the
 * result can be written to a file or a byte array. Every load goes through SetImage, which
 * disposes the previous image and its stream and records the loaded format so a later save can
 * reuse it with ImageUtilFormat.Original. Edits go through ReplaceImage, which keeps that format
 * and the source path. An image must be loaded before any member that reads it is called.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace Selroto.Media.Interop
{
    [Guid("565728F7-906D-46C8-9C8F-708302B676CF")]
    [ComVisible(true)]
    public class ImageUtil : IImageUtilInterop
    {
        public const string ThumbSubFolder = "bmp";
        public const string ThumbExtension = ".bmp";

        /// <summary>
        /// Source file path, set only by FromFile; SaveThumbnail uses it to decide where the
        /// thumbnail goes.
        /// </summary>
        private string path;
        /// <summary>
        /// Backing stream for images loaded from memory, kept open as long as the image and
        /// disposed with it in UnloadImage.
        /// </summary>
        private Stream stream;
        private Image image;
        /// <summary>
        /// RawFormat of the last loaded image; edits leave it alone, so Original still saves in the
        /// loaded format after a resize or crop.
        /// </summary>
        private ImageFormat originalFormat;

        public void FromFile(string sourcePath)
        {
            path = sourcePath;
            SetImage(Image.FromFile(sourcePath));
        }

        public void FromUrl(string url)
        {
            // The whole response is copied into a MemoryStream so the image can outlive the
            // response, which is closed at the end of this block.
            using (WebResponse response = WebRequest.Create(url).GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                MemoryStream memory = new MemoryStream();
                responseStream.CopyTo(memory);
                memory.Position = 0;
                SetImage(memory);
            }
        }

        public void FromBytes(byte[] bytes, int count)
        {
            MemoryStream stream = new MemoryStream(bytes);
            SetImage(stream); // Sets respective properties
            // Cleared after loading so a later SaveThumbnail doesn't write next to a previously
            // loaded file.
            path = null;
        }

        public string ToFile(string destPath, ImageUtilFormat imageFormat, bool overwrite)
        {
            // The returned path may differ from destPath when a file already exists there, so
            // callers should use the return value.
            if (!overwrite)
                destPath = GetUniqueFilePath(destPath);
            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            image.Save(destPath, GetImageFormat(imageFormat, originalFormat));
            return destPath;
        }

        public byte[] ToBytes(ImageUtilFormat imageFormat)
        {
            using (MemoryStream memstream = new MemoryStream())
            {
                ImageFormat format = GetImageFormat(imageFormat, originalFormat);
                image.Save(memstream, format);
                return memstream.ToArray();
            }
        }

        public void Dispose()
        {
            Unload();
        }

        public void Unload()
        {
            path = null;
            // After this, saving with Original gets a null format until another image is loaded.
            originalFormat = null;
            UnloadImage();
        }

        public void LoadThumbnail(string sourcePath)
        {
            // Reads the thumbnail SaveThumbnail wrote, and also sets path to the thumbnail's own
            // path.
            FromFile(GetThumbPath(sourcePath));
        }

        public void SaveThumbnail(int maxWidth, int maxHeight)
        {
            Size targetSize = GetProportionalMax(image.Width, image.Height, maxWidth, maxHeight);
            using (Bitmap temp = new Bitmap(targetSize.Width, targetSize.Height, PixelFormat.Format24bppRgb))
            {
                ResizeToTarget(image, temp);
                Directory.CreateDirectory(GetThumbDir(path));
                // For a source of photos/cat.jpg this writes photos/bmp/cat.bmp.
                temp.Save(GetThumbPath(path));
            }
        }

        public void ProportionalResize(int maxWidth, int maxHeight)
        {
            Size targetSize = GetProportionalMax(image.Width, image.Height, maxWidth, maxHeight);
            // Graphics.FromImage throws on indexed pixel formats, so palette images are drawn into
            // a 32-bit ARGB bitmap instead.
            PixelFormat targetFormat = (image.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : image.PixelFormat;
            Bitmap target = new Bitmap(targetSize.Width, targetSize.Height, targetFormat);
            ResizeToTarget(image, target);
            ReplaceImage(target);
        }

        public void CenteredCrop(int newWidth, int newHeight)
        {
            // The target is 32-bit ARGB, so when it is larger than the source, the uncovered
            // border stays transparent.
            Bitmap newBitmap = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
            CropToTarget(image, newBitmap);
            ReplaceImage(newBitmap);
        }

        public void Flatten(byte bgRed, byte bgGreen, byte bgBlue)
        {
            Bitmap newBitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            Color clearColor = Color.FromArgb(bgRed, bgGreen, bgBlue);
            using (Graphics graphics = Graphics.FromImage(newBitmap))
            {
                // The background is painted first so that partly transparent pixels blend over it;
                // the 24-bit result has no alpha channel.
                graphics.FillRectangle(new SolidBrush(clearColor), 0, 0, image.Width, image.Height);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                ReplaceImage(newBitmap);
            }
        }

        public int GetWidth()
        {
            return image.Width;
        }

        public int GetHeight()
        {
            return image.Height;
        }

        public bool HasAlphaChannel()
        {
            return Image.IsAlphaPixelFormat(image.PixelFormat);
        }

        public IImageUtilInterop Clone()
        {
            // The clone gets its own copy of the image and no stream, so disposing either object
            // leaves the other's image intact.
            ImageUtil clone = new ImageUtil() { path = path, originalFormat = originalFormat };
            clone.image = (Image)image.Clone();
            return clone;
        }

        #region Helper functions

        private static string GetUniqueFilePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            bool noPrefix = true;
            Random rand = new Random();
            string fileName = Path.GetFileNameWithoutExtension(path);
            string fileExt = Path.GetExtension(path);
            string fileDir = Path.GetDirectoryName(path);
            // Each collision adds one character: "_" first, then a random one. If photo.jpg
            // exists, the name may become photo_k.jpg, then photo_k3.jpg if that exists too.
            while (File.Exists(Path.Combine(fileDir, fileName + fileExt)))
            {
                if (noPrefix)
                    fileName += "_";
                // 36 values: 0 to 9 map to '0' to '9'; 10 to 35 are offset from 'W' so that 10
                // becomes 'a' and 35 becomes 'z'.
                int rnum = rand.Next(10 + 26);
                if (rnum < 10) rnum += (int)'0';
                else rnum += (int)'W';
                fileName += (char)rnum;
                noPrefix = false;
            }
            return Path.Combine(fileDir, fileName + fileExt);
        }

        private static ImageFormat GetImageFormat(ImageUtilFormat imageFormat, ImageFormat original)
        {
            switch (imageFormat)
            {
                case ImageUtilFormat.Original:
                    // This is null after Unload, and it is the RawFormat of whatever image was
                    // last loaded.
                    return original;
                case ImageUtilFormat.BMP:
                    return ImageFormat.Bmp;
                case ImageUtilFormat.JPEG:
                    return ImageFormat.Jpeg;
                default:
                    throw new ArgumentException(string.Format("Unknown image format {0}", imageFormat), "imageFormat");
            }
        }

        private static string GetThumbPath(string sourceFile)
        {
            if (sourceFile == null)
                throw new ArgumentNullException("sourceFile");
            string dir = GetThumbDir(sourceFile);
            string file = Path.GetFileNameWithoutExtension(sourceFile) + ThumbExtension;
            return Path.Combine(dir, file);
        }

        private static string GetThumbDir(string sourceFile)
        {
            return Path.Combine(Path.GetDirectoryName(sourceFile), ThumbSubFolder);
        }

        /// <summary>
        /// The longer side is set to its maximum and the other side is scaled with integer
        /// division. For example, 800x600 in a 200x200 box gives 200x150, and 600x800 gives
        /// 150x200. A square source takes maxWidth by maxHeight as given, and a box larger than the
        /// source enlarges it.
        /// </summary>
        private static Size GetProportionalMax(int sourceWidth, int sourceHeight, int maxWidth, int maxHeight)
        {
            if (sourceWidth > sourceHeight)
                return new Size(maxWidth, sourceHeight * maxWidth / sourceWidth);
            if (sourceWidth < sourceHeight)
                return new Size(sourceWidth * maxHeight / sourceHeight, maxHeight);
            return new Size(maxWidth, maxHeight);
        }

        private static void ResizeToTarget(Image source, Image target)
        {
            using (Graphics graphics = Graphics.FromImage(target))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The source is drawn one pixel up and left and one pixel larger, so the drawn
                // area overhangs the target's top and left edges.
                graphics.DrawImage(source, -1, -1, target.Width + 1, target.Height + 1);
            }
        }

        private static void CropToTarget(Image source, Image target)
        {
            // NOTES: will automatically center crop
            int dx = (target.Width - source.Width) / 2;
            int dy = (target.Height - source.Height) / 2;
            using (Graphics graphics = Graphics.FromImage(target))
                graphics.DrawImage(source, dx, dy, source.Width, source.Height);
        }

        private void UnloadImage()
        {
            // The image is disposed before the stream it may still read from.
            if (image != null) image.Dispose();
            if (stream != null) stream.Dispose();
            image = null;
            stream = null;
        }

        private void SetImage(Image newImage)
        {
            UnloadImage();
            image = newImage;
            // Every load goes through here, so originalFormat always describes the most recently
            // loaded source, not any later edit.
            originalFormat = newImage.RawFormat;
        }

        private void SetImage(Stream sourceStream)
        {
            SetImage(Image.FromStream(sourceStream));
            // The stream is assigned after SetImage(Image), because the UnloadImage call inside it
            // would otherwise dispose this new stream and set the field back to null.
            stream = sourceStream;
        }

        private void ReplaceImage(Image newImage)
        {
            // This also disposes any load stream, because the new bitmap doesn't read from it;
            // path and originalFormat are kept.
            UnloadImage();
            image = newImage;
        }
        #endregion
    }

    [Guid("398C5C76-69A8-4FFA-96EC-2422F9286623")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageUtilInterop : IDisposable
    {
        void FromFile(string sourcePath);
        void FromUrl(string url);
        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler take the array length from count when a COM
        /// client passes a native array.
        /// </summary>
        void FromBytes([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] bytes, int count);
        string ToFile(string destPath, ImageUtilFormat imageFormat, bool overwrite);
        byte[] ToBytes(ImageUtilFormat imageFormat);

        void Unload();
        void SaveThumbnail(int maxWidth, int maxHeight);
        void LoadThumbnail(string sourcePath);

        void ProportionalResize(int maxWidth, int maxHeight);
        void CenteredCrop(int newWidth, int newHeight);
        void Flatten(byte bgRed, byte bgGreen, byte bgBlue);
        int GetWidth();
        int GetHeight();
        bool HasAlphaChannel();

        IImageUtilInterop Clone();
    }

    [ComVisible(true)]
    public enum ImageUtilFormat
    {
        /// <summary>
        /// Original is value 0, the enum default; it saves with the format of the loaded image.
        /// </summary>
        Original,
        BMP,
        JPEG
    }
}
