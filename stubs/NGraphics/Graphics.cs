// Stand-in for the NGraphics library (not served by any registry here): the geometry types and the
// canvas interface that this project's charts are drawn with. Written from this project's callers only.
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
    }
}
