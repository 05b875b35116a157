/*
 * Shrinks images to fit given bounds and writes image bytes to temporary files. ScaleImage keeps
 * the aspect ratio and only ever reduces size. CreateTemp returns an IFileTemp whose Dispose
 * deletes the file, so the caller owns the file until disposal.
 */
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.Linq;
using System.IO;
using System.Drawing;

namespace Talvezo.DotNet.WinUtils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Returns the input instance itself, not a copy, when it already fits. Otherwise it
        /// returns a new Bitmap that the caller must dispose.
        /// </summary>
        public static Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            if (image.Width <= maxWidth && image.Height <= maxHeight)
            {
                return image;
            }

            var ratioX = (double)maxWidth / image.Width;
            var ratioY = (double)maxHeight / image.Height;
            // The smaller ratio makes both sides fit. For example, 4000x2000 into 1920x1080 gives
            // ratios 0.48 and 0.54; 0.48 is used, which results in 1920x960.
            var ratio = Math.Min(ratioX, ratioY);

            var newWidth = (int)(image.Width * ratio);
            var newHeight = (int)(image.Height * ratio);

            var newImage = new Bitmap(newWidth, newHeight);
            using (var gd = Graphics.FromImage(newImage))
            {
                gd.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            return newImage;
        }

        public static string ScaleImage(string imgFile, int maxWidth, int maxHeight)
        {
            // The scaled copy goes next to the source file under a new GUID name, so it never
            // overwrites the source.
            string tempFile = Path.Combine(Path.GetDirectoryName(imgFile), $"{Guid.NewGuid()}.png");

            using (Image img = Image.FromFile(imgFile))
            using (Image img2 = ScaleImage(img, maxWidth, maxHeight))
            {
                LogHelper.Info($"Saving reduced file size Old: w={img.Width} h={img.Height}. New: w={img2.Width} h={img2.Height} to {tempFile}.");
                img2.Save(tempFile);
            }

            // Image.FromFile keeps the file open until disposal, so the source is deleted only
            // after the using block has ended.
            FilesUtils.SafeDeleteFile(imgFile, 3);
            return tempFile;
        }

        /// <summary>
        /// The temp file has a GUID name and no extension. With compress set, the bytes are decoded
        /// and scaled to fit 1920x1080 before saving; otherwise they are written unchanged.
        /// </summary>
        public static IFileTemp CreateTemp(byte[] imageBytes, bool compress = false)
        {
            var tfolder = Path.GetTempPath();
            if (!Directory.Exists(tfolder)) Directory.CreateDirectory(tfolder);

            string newFile = Path.Combine(tfolder, Guid.NewGuid().ToString());

            try
            {
                if (compress)
                {
                    using (var ms = new MemoryStream(imageBytes))
                    using (var img = Image.FromStream(ms))
                    using (var img2 = ScaleImage(img, 1920, 1080))
                    {
                        img2.Save(newFile);
                        LogHelper.Info($"Saving reduced file size Old: w={img.Width} h={img.Height}. New: w={img2.Width} h={img2.Height} to {newFile}.");
                        return new FileInternal(newFile);
                    }
                }

                File.WriteAllBytes(newFile, imageBytes);
                LogHelper.Info($"Saving to {newFile}");
                return new FileInternal(newFile);
            }
            catch
            {
                // A partly written file is removed before the exception is rethrown, so no temp
                // file is left behind on failure.
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }

                throw;
            }
        }

        public interface IFileTemp : IDisposable
        {
            string FilePath { get; }
        }

        /// <summary>
        /// Dispose deletes the file, so FilePath is valid only until the object is disposed.
        /// </summary>
        private class FileInternal : IFileTemp
        {
            public string FilePath { get; }

            public FileInternal(string filePath)
            {
                this.FilePath = filePath;
            }

            public void Dispose()
            {
                FilesUtils.SafeDeleteFile(FilePath, 2);
            }
        }
    }
}
