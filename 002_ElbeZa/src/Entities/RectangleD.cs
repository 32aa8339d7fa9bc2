/*
 * Mutable rectangle of doubles; in the picture bounds, Top holds the larger Y and Bottom the
 * smaller.
 */
namespace ElbeZa.Entities
{
    public class RectangleD
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
