// Stand-in for SharpVectors' SvgViewbox (SharpVectors.Converters): loads the SVG file or
// resource named by Source and shows its <path> elements, filled, scaled to the box.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(Uri), typeof(SvgViewbox), new PropertyMetadata(null, (o, e) => ((SvgViewbox)o).Load((Uri)e.NewValue)));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private void Load(Uri source)
        {
            if (source == null)
            {
                Child = null;
                return;
            }
            XDocument svg;
            using (var stream = source.IsFile ? File.OpenRead(source.LocalPath) : Application.GetResourceStream(source).Stream)
                svg = XDocument.Load(stream);
            var drawing = new DrawingGroup();
            foreach (var path in svg.Descendants().Where(e => e.Name.LocalName == "path"))
            {
                // SVG fills black unless the path or a group around it names another fill.
                var fill = path.AncestorsAndSelf().Select(e => (string)e.Attribute("fill")).FirstOrDefault(f => f != null) ?? "black";
                var brush = fill == "none" ? null : (Brush)new BrushConverter().ConvertFromInvariantString(fill);
                drawing.Children.Add(new GeometryDrawing(brush, null, Geometry.Parse((string)path.Attribute("d"))));
            }
            Child = new Image { Source = new DrawingImage(drawing) };
        }
    }
}
