/*
 * Converts image data into WPF image sources from several inputs: base64 text, byte arrays,
 * relative or absolute URIs, GDI+ bitmaps, a file's associated icon, and QR-code text.
 * Base64ToImageSource, GetBitImageSource and BytesToImageSource catch exceptions and return null;
 * the others catch nothing. QRcodeStrToImageSource renders the code with QRCoder at
 * error-correction level Q, 4 pixels per module, black on white with a quiet zone and no centre
 * icon. It then passes the bitmap through BitmapToBitmapImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace SuperDesktop.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// base64字符串转为图片
        /// </summary>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage Base64ToBitmapImage(string base64String)
        {
            
            // 将Base64字符串转为字节数组
            byte[] imageBytes = Convert.FromBase64String(base64String);

            // 将字节数组转为BitmapImage
            using (MemoryStream stream = new MemoryStream(imageBytes))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad decodes the full image during EndInit, so the using block can dispose the
                // stream afterwards. Malformed base64 throws FormatException from
                // FromBase64String.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze(); // 冻结以确保在UI线程上使用该图像源是安全的
                return bitmapImage;
            }
            
        }

        /// <summary>
        /// 相对路径转为图片
        /// </summary>
        /// <param name="relativeImagePath"></param>
        /// <returns></returns>
        public static BitmapSource LoadImageFromRelativePath(string relativeImagePath)
        {
            // 构建BitmapImage对象
            Uri imageUri = new Uri(relativeImagePath, UriKind.Relative); // 使用相对URI构建BitmapImage对象
            BitmapImage bitmap = new BitmapImage(); // 创建一个新的BitmapImage对象
            bitmap.BeginInit(); // 开始初始化BitmapImage对象
            bitmap.UriSource = imageUri; // 设置BitmapImage对象的UriSource属性
            bitmap.EndInit(); // 完成初始化BitmapImage对象
            BitmapSource imageSource = bitmap; // 创建一个BitmapSource对象，用于表示图像数据

            // 现在，imageSource中存储了文件的解码信息，您可以使用它来获取有关图像的信息，例如图像的宽度、高度、DPI等
            return imageSource;
        }

        public static BitmapSource PathToIcon(string filePath, System.Windows.Size size = default)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            var options = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
            // A default Size of 0 by 0 keeps the icon's own size. Any other size is truncated to
            // whole pixels; for example, 31.7 becomes 31.
            if (size != default)
            {
                options = System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight((int)size.Width,
                    (int)size.Height);
            }

            if (!File.Exists(filePath))
            {
                // When the path does not exist, a trailing comma suffix is cut off, so app.exe,0
                // becomes app.exe. The search starts at the second-to-last character, so a comma
                // in the last position is never used as the cut.
                var pos = filePath.LastIndexOf(",", filePath.Length - 2, StringComparison.Ordinal);
                if (pos >= 0)
                    filePath = filePath.Substring(0, pos);
            }

            if (!File.Exists(filePath))
                return null;


            // ExtractAssociatedIcon yields the icon the shell associates with the file, and
            // Int32Rect.Empty converts the whole icon rather than a sub-rectangle.
            using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(filePath))
            {
                return icon == null
                    ? null
                    : System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, options);
            }
        }

        /// <summary>
        /// Base64转ImageSource
        /// </summary>
        /// <param name="baseStr"></param>
        /// <returns></returns>
        public static ImageSource? Base64ToImageSource(string baseStr)
        {
            try
            {
                byte[] imgData = Convert.FromBase64String(baseStr);//放弃使用64位转换，直接传byte数组进去，才能显示动态图
                // Bad base64 and undecodable bytes both end in null.
                return BytesToImageSource(imgData);
            }
            catch (Exception e)
            {

                return null;
            }

        }

        
        public static BitmapImage GetBitImageSource(string path)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // new Uri(path) needs an absolute URI or a full file path; a relative path throws,
                // and the method returns null.
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception e)
            {

                return null;
            }
        }



        public static ImageSource? BytesToImageSource(byte[] imgData)
        {
            try
            {
                var img = new BitmapImage();

                // The stream is not disposed and no cache option is set, so it stays attached to
                // the image as its source.
                MemoryStream stream = new MemoryStream(imgData);
                img.BeginInit();
                img.StreamSource = stream;
                img.EndInit();
                return img;
            }
            catch (Exception e)
            {

                return null;
            }

        }
        /// <summary>
        /// 转换NetWorkImage
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            // The bitmap is encoded to PNG in memory. The stream stays open because the
            // BitmapImage reads from it, which also lets the caller dispose the Bitmap once this
            // returns.
            bmp.Save(ms, ImageFormat.Png);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }
        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <param name="qrcodeStr"></param>
        /// <returns></returns>
        public static ImageSource QRcodeStrToImageSource(string qrcodeStr)
        {
            // 生成二维码
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();

            //生成二维码数据
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrcodeStr, QRCodeGenerator.ECCLevel.Q);

            using QRCode qrCode = new QRCode(qrCodeData);

            //生成二维码的图片

            using Bitmap bitmap = qrCode.GetGraphic(4, System.Drawing.Color.Black, System.Drawing.Color.White, null, 32, 2, true);

            //加载图片

            return BitmapToBitmapImage(bitmap);


        }
    }
}
