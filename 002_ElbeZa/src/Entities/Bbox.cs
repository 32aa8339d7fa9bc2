/*
 * Axis-aligned bounding box whose four edges serialize to JSON as left, top, right and bottom.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Bbox
    {
        [JsonProperty("left")]
        public double Left { get; set; }

        [JsonProperty("top")]
        public double Top { get; set; }

        [JsonProperty("right")]
        public double Right { get; set; }

        [JsonProperty("bottom")]
        public double Bottom { get; set; }

        public Bbox(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Top must be the larger y, so (14, 55, 24, 49) passes, and so do zero-size boxes; swapped
        /// edges fail.
        /// </summary>
        public bool IsMapBboxValid()
        {
            return Left <= Right && Top >= Bottom;
        }
    }
}
