// Stand-in for the NGraphics library (not served by any registry here): the geometry types, the
// canvas interface that this project's charts are drawn with, and a canvas that records the drawing
// and writes it as SVG. Written from this project's callers only. Colours are hex strings
// ("#RRGGBB" or "#AARRGGBB", as the app settings hold them), so that no NGraphics type named Color,
// Pen or Brush clashes with Xamarin.Forms in files that import both namespaces.
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;

namespace NGraphics
{
    /// <summary>
    /// A point in canvas units.
    /// </summary>
    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A rectangle in canvas units.
    /// </summary>
    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// A surface that a chart draws on.
    /// </summary>
    public interface ICanvas
    {
        /// <summary>
        /// Fills the frame with the colour.
        /// </summary>
        void FillRectangle(Rect frame, string color);

        /// <summary>
        /// Draws a straight line of the given width.
        /// </summary>
        void DrawLine(Point start, Point end, string color, double width);

        /// <summary>
        /// Draws the text with its baseline starting at the position.
        /// </summary>
        void DrawText(string text, Point position, string color, double fontSize);
    }

    /// <summary>
    /// A canvas that records every drawn element as an SVG element and writes them as one SVG document.
    /// </summary>
    public class SvgCanvas : ICanvas
    {
        public SvgCanvas(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }

        /// <summary>
        /// The drawn elements in drawing order, one SVG element each.
        /// </summary>
        public List<string> Elements { get; } = new List<string>();

        public void FillRectangle(Rect frame, string color)
        {
            Elements.Add($"<rect x=\"{F(frame.X)}\" y=\"{F(frame.Y)}\" width=\"{F(frame.Width)}\" height=\"{F(frame.Height)}\" {Paint("fill", color)}/>");
        }

        public void DrawLine(Point start, Point end, string color, double width)
        {
            Elements.Add($"<line x1=\"{F(start.X)}\" y1=\"{F(start.Y)}\" x2=\"{F(end.X)}\" y2=\"{F(end.Y)}\" stroke-width=\"{F(width)}\" {Paint("stroke", color)}/>");
        }

        public void DrawText(string text, Point position, string color, double fontSize)
        {
            Elements.Add($"<text x=\"{F(position.X)}\" y=\"{F(position.Y)}\" font-size=\"{F(fontSize)}\" font-family=\"sans-serif\" {Paint("fill", color)}>{SecurityElement.Escape(text)}</text>");
        }

        /// <summary>
        /// The whole drawing as an SVG document.
        /// </summary>
        public string ToSvg()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{F(Width)}\" height=\"{F(Height)}\" viewBox=\"0 0 {F(Width)} {F(Height)}\">");
            foreach (var element in Elements)
            {
                sb.AppendLine(element);
            }
            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        private static string F(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "#AARRGGBB" becomes "#RRGGBB" with an opacity attribute, since SVG reads the alpha last.
        /// </summary>
        private static string Paint(string attribute, string color)
        {
            if (color != null && color.Length == 9 && color[0] == '#')
            {
                var alpha = int.Parse(color.Substring(1, 2), NumberStyles.HexNumber) / 255.0;
                return $"{attribute}=\"#{color.Substring(3)}\" {attribute}-opacity=\"{F(alpha)}\"";
            }
            return $"{attribute}=\"{SecurityElement.Escape(color ?? "none")}\"";
        }
    }
}
