/*
 * Keeps one logo image at a fixed path under the application's Resources folder. Saves from a file
 * path, an Image, or the embedded resource all go through SaveImageToStorage, which writes PNG
 * data to that path. LoadForDisplay prefers that file and falls back to the embedded resource. It
 * returns a Bitmap copy, so no stream or file stays open.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CallaRio.Infrastructure.Data
{
    /// <summary>
    /// 应用程序的 LOGO 信息存取：启动时加载 用户指定的logo文件
    /// </summary>
    internal static class LogoStorage
    {
        private static readonly string StorageFile =
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "Resources", "telvaza.jpg"));
        private static readonly string EmbeddedLogoResourceName = "CallaRio.Resources.telvaza.jpg";

        /// <summary>
        /// An existing stored file wins and the image argument is then ignored. A null image falls
        /// back to the embedded resource, and a missing resource returns null.
        /// </summary>
        public static string EnsureLogoFile(Image image)
        {
            if (File.Exists(StorageFile))
            {
                return StorageFile;
            }
            if (image == null)
            {
                using (Stream stream = OpenEmbeddedLogoStream())
                {
                    if (stream == null)
                        return null;
                    using (Image sourceImage = Image.FromStream(stream))
                    {
                        return SaveImageToStorage(sourceImage);
                    }
                }
            }

            return SaveImageToStorage(image);
        }

        public static string SaveFromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                throw new FileNotFoundException("指定的 Logo 文件不存在。", filePath);
            }

            // Image.FromFile keeps the source file locked until disposed; the using block releases
            // it after the copy is saved.
            using (Image image = Image.FromFile(filePath))
            {
                return SaveImageToStorage(image);
            }
        }

        public static string SaveFromImage(Image image)
        {
            if (image == null)
            {
                return null;
            }
            return SaveImageToStorage(image);
        }

        public static Image LoadForDisplay()
        {
            // 优先使用用户已保存的文件，实时读写最新的 Logo
            if (File.Exists(StorageFile))
            {
                using (FileStream stream = File.OpenRead(StorageFile))
                using (Image sourceImage = Image.FromStream(stream))
                {
                    // Image.FromStream needs its stream for the image's lifetime, so a detached
                    // Bitmap copy is returned before the stream closes.
                    return new Bitmap(sourceImage);
                }
            }

            // 文件不存在时回退到内置资源，首次启动时使用
            using (Stream stream = OpenEmbeddedLogoStream())
            {
                if (stream == null)
                    return null;
                using (Image sourceImage = Image.FromStream(stream))
                {
                    return new Bitmap(sourceImage);
                }
            }
        }

        public static string CurrentPath
        {
            get { return StorageFile; }
        }

        private static Stream OpenEmbeddedLogoStream()
        {
            // Returns null when no resource has that name; both callers check for this.
            return typeof(LogoStorage).Assembly.GetManifestResourceStream(EmbeddedLogoResourceName);
        }

        private static string SaveImageToStorage(Image image)
        {
            string directory = Path.GetDirectoryName(StorageFile);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The source is redrawn into a new Bitmap and saved as PNG whatever its original
            // format; the directory is created first.
            using (Bitmap bitmap = new Bitmap(image))
            {
                bitmap.Save(StorageFile, ImageFormat.Png);
                return StorageFile;
            }
        }
    }
}
