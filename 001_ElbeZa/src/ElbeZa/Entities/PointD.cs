/*
 * Defines a 2D point whose emptiness is tracked apart from its coordinate values, plus a rectangle
 * that only stores four edges with no ordering check. A default PointD has neither coordinate set,
 * reports IsEmpty, and still reads as 0, 0.
 */
using System;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public struct PointD
    {
        /// <summary>
        /// Nullable so that an unset coordinate can be told apart from an actual 0.0.
        /// </summary>
        private double? x;
        private double? y;

        /// <summary>
        /// Determines if this point is empty.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => !x.HasValue || !y.HasValue;

        /// <summary>
        /// Only X and Y are serialized; the private fields are not and IsEmpty is ignored, so an
        /// empty point is written as x 0, y 0.
        /// </summary>
        [JsonProperty("x")]
        public double X
        {
            get { return x != null ? (double)x : 0.0; }
            // Setting only X leaves IsEmpty true until Y is set as well.
            set { x = value; }
        }

        [JsonProperty("y")]
        public double Y
        {
            get { return y != null ? (double)y : 0.0; }
            set { y = value; }
        }

        public PointD(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Convers to an array with the coordinates ot the point.
        /// </summary>
        /// <returns>Array with point coordinates.</returns>
        public double[] ToArray()
        {
            // An empty point yields {0, 0}, because X and Y fall back to zero.
            return new double[]
            {
                X,
                Y
            };
        }
    }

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
