using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Ramka ekstremum wyświetlanego obrazu
    /// </summary>
    public class Bbox
    {
        /// <summary>
        /// Lewa krawędź obrazu
        /// </summary>
        [JsonProperty("left")]
        public double Left{ get; set; }

        /// <summary>
        /// Górna krawędź obrazu
        /// </summary>
        [JsonProperty("top")]
        public double Top{ get; set; }

        /// <summary>
        /// Prawa krawędź obrazu
        /// </summary>
        [JsonProperty("right")]
        public double Right{ get; set; }

        /// <summary>
        /// Dolna krawędź obrazu
        /// </summary>
        [JsonProperty("bottom")]
        public double Bottom { get; set; }

        /// <summary>
        /// Tworzy ramkę z podanych krawędzi
        /// </summary>
        public Bbox(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// sprawdza, czy obramowanie mapy jest poprawne
        /// </summary>
        public bool IsMapBboxValid()
        {
            // Top is the larger Y and Bottom the smaller one, so the Y axis grows upward; a box
            // with equal edges still counts as valid.
            return Left <= Right &&
                   Top >= Bottom;
        }
    }
}
