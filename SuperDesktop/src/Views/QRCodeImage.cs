/*
 * Renders a string as a QR code drawing that fills the control. The constructor creates an Image
 * whose Source is a MultiBinding over the control's own Url, ActualWidth, ActualHeight, Foreground
 * and ECCLevel. As a result the code is regenerated whenever any of these changes, including on
 * each resize. The private converter returns null until every input is set, the text is non-blank
 * and both dimensions are non-zero. Otherwise it uses QRCoder to encode the text and draws it as a
 * vector image in the foreground brush on a transparent background.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace SuperDesktop.Views
{
    public sealed class QRCodeImage
        : UserControl
    {
        public static readonly DependencyProperty
            UrlProperty
            = DependencyProperty.Register(
                "Url", typeof(string),
                typeof(QRCodeImage));
        /// <summary>
        /// Error-correction level used when encoding; it defaults to Q, the second-highest of
        /// QRCoder's four levels.
        /// </summary>
        public static readonly DependencyProperty
            ECCLevelProperty
            = DependencyProperty.Register(
                "ECCLevel",
                typeof(QRCoder.QRCodeGenerator.ECCLevel),
                typeof(QRCodeImage),
                new PropertyMetadata(
                    QRCoder.QRCodeGenerator.ECCLevel.Q));

        public string Url
        {
            get => (string)this.GetValue(UrlProperty);
            set => this.SetValue(UrlProperty, value);
        }

        public QRCoder.QRCodeGenerator.ECCLevel
            ECCLevel
        {
            get => (QRCoder.QRCodeGenerator.ECCLevel)this.GetValue(ECCLevelProperty);
            set => this.SetValue(ECCLevelProperty, value);
        }

        public QRCodeImage()
        {
            // Default colour of the dark modules; Foreground is bound below, so setting it later
            // recolours the code.
            this.Foreground = Brushes.Black;
            // The order in which bindings are added fixes the indices the converter reads: 0 Url,
            // 1 width, 2 height, 3 foreground, 4 ECC level.
            MultiBinding sourceBinding = new MultiBinding()
            {
                Converter = new QRCodeImageConverter(),
            };
            sourceBinding.Bindings.Add(new Binding("Url")
            {
                Source = this,
            });
            sourceBinding.Bindings.Add(new Binding("ActualWidth")
            {
                Source = this,
            });
            sourceBinding.Bindings.Add(new Binding("ActualHeight")
            {
                Source = this,
            });
            sourceBinding.Bindings.Add(new Binding("Foreground")
            {
                Source = this,
            });
            sourceBinding.Bindings.Add(new Binding("ECCLevel")
            {
                Source = this,
            });

            Image image = new Image();
            image.SetBinding(Image.SourceProperty, sourceBinding);
            this.Content = image;
        }

        private sealed class QRCodeImageConverter
            : IMultiValueConverter
        {
            public object Convert(
                object[] values,
                Type targetType,
                object parameter,
                CultureInfo culture)
            {
                // Any input not yet resolved, such as during initial binding, yields no image
                // instead of a failed cast.
                if (values.Any(x => x == DependencyProperty.UnsetValue))
                    return null;

                string @string = (string)values[0];

                if (string.IsNullOrWhiteSpace(
                    @string))
                    return null;

                double width = (double)values[1];

                // Before the first layout pass the actual size is 0, so nothing is drawn until the
                // control has been measured.
                if (width == 0)
                    return null;

                double height = (double)values[2];

                if (height == 0)
                    return null;

                System.Windows.Media.Brush foreground = (System.Windows.Media.Brush)values[3];
                QRCoder.QRCodeGenerator.ECCLevel eccLevel
                    = (QRCoder.QRCodeGenerator.ECCLevel)values[4];

                using (QRCoder.QRCodeData qrCodeData
                    = QRCoder.QRCodeGenerator.GenerateQrCode(
                        @string, eccLevel))
                    using (QRCoder.Xaml.XamlQRCode xamlQRCode
                        = new QRCoder.Xaml.XamlQRCode(
                            qrCodeData))
                    {
                        // Draws to exactly the control's current size with a transparent light
                        // colour and no quiet-zone border, so the modules reach the control's
                        // edges.
                        return xamlQRCode.GetGraphic(
                            new Size(width, height),
                            foreground, Brushes.Transparent, false);
                    }
            }

            public object[] ConvertBack(
                object value,
                Type[] targetTypes,
                object parameter,
                CultureInfo culture)
            {
                // The binding is one-way; converting an image back into its inputs is not
                // supported.
                throw new System.NotSupportedException();
            }
        }
    }
}
