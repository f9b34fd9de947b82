// Stand-in for QRCoder.Xaml's XamlQRCode: draws QRCoder's QRCodeData as a WPF DrawingImage.
using System;
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml
{
    public class XamlQRCode : AbstractQRCode, IDisposable
    {
        public XamlQRCode(QRCodeData data) : base(data)
        {
        }

        /// <summary>Fits the code into viewBox with square modules; without quiet zones the blank border around the 17 + 4 × version modules is left out.</summary>
        public DrawingImage GetGraphic(Size viewBox, Brush darkColor, Brush lightColor, bool drawQuietZones)
        {
            var matrix = QrCodeData.ModuleMatrix;
            int border = drawQuietZones ? 0 : (matrix.Count - (17 + 4 * QrCodeData.Version)) / 2;
            int modules = matrix.Count - 2 * border;
            double unit = Math.Min(viewBox.Width, viewBox.Height) / modules;
            var dark = new GeometryGroup();
            for (int y = 0; y < modules; y++)
                for (int x = 0; x < modules; x++)
                    if (matrix[y + border][x + border])
                        dark.Children.Add(new RectangleGeometry(new Rect(x * unit, y * unit, unit, unit)));
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(lightColor, null, new RectangleGeometry(new Rect(0, 0, modules * unit, modules * unit))));
            drawing.Children.Add(new GeometryDrawing(darkColor, null, dark));
            return new DrawingImage(drawing);
        }
    }
}
