using ElbeZa.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Klasa bazowa wszystkich elementów vectora, wektora i rastra
    /// </summary>
    public abstract class GraphicElement
    {
        /// <summary>
        /// Identyfikator obiektu w bazie danych
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Numer warstwy, do której należy obiekt
        /// </summary>
        [JsonProperty("nr_warstwy")]
        public int? LayerNr { get; set; }

        /// <summary>
        /// Atrybuty graficzne obiektu
        /// </summary>
        [JsonProperty("atrybuty_graficzne")]
        public PaintProperty PaintProperty { get; set; }

        /// <summary>
        /// Koordynaty obiektu
        /// </summary>
        [JsonProperty("wspolrzedne")]
        public List<PointD> Coordinates { get; set; }

        /// <summary>
        /// Koordynaty symbolu wektorowego
        /// </summary>        
        [JsonIgnore]
        public List<PointD> VectorSymbolCoordinates { get; set; }

        /// <summary>
        /// Tworzy element i ustawia jego atrybuty graficzne [color, fillColor, lineStyle, lineWidth, rotation]
        /// </summary>
        /// <param name="templateParams">parametry szablonu z bazy danych</param>
        /// <param name="defaultTemplateParams">szablon parametry szablonu z bazy danych</param>
        /// <param name="attributes">atrybuty</param>
        /// <param name="defaultAttributes">atrybuty szablonowe</param>
        public GraphicElement(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams, TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
        {
            // Values from the object's own template are taken first and then overridden by the
            // default template, bit by bit of defaultAttributes.
            string color = templateParams.Color;
            string fillColor = null;
            // Bit 1 of attributes means the object has a fill; without it fillColor stays null.
            if ((attributes & 1) != 0)
                fillColor = templateParams.FillColor;
            // A missing line style falls back to 0 and a missing width to 1, but only for the
            // object's own template.
            int? lineStyle = 0;
            if (templateParams.LineStyle != null)
                lineStyle = templateParams.LineStyle.Value;
            int? lineWidth = 1;
            if (templateParams.LineWidth != null)
                lineWidth = templateParams.LineWidth.Value;
            float? rotation = templateParams.Rotation;
            if (defaultTemplateParams != null)
            {
                if ((defaultAttributes & 1) != 0)
                    color = defaultTemplateParams.Color;
                // These overrides copy the default values as they are, so a null LineStyle or
                // LineWidth there replaces the fallback 0 or 1.
                if ((defaultAttributes & 2) != 0)
                    lineStyle = defaultTemplateParams.LineStyle;
                if ((defaultAttributes & 4) != 0)
                    lineWidth = defaultTemplateParams.LineWidth;
                // zmiana FillColor następuje, tylko w przypadku gdy obiekt ma ustawiony swój FillColor
                // w przeciwnym przypadku jest ustawiany jako NULL
                if ((defaultAttributes & 8) != 0 && (attributes & 1) != 0)
                    fillColor = defaultTemplateParams.FillColor;
                // Rotation is switched by bit 8 of attributes, not defaultAttributes, unlike the
                // other overrides.
                if ((attributes & 8) != 0)
                    rotation = defaultTemplateParams.Rotation;
            }

            Id = id;
            LayerNr = layerNr;
            Coordinates = coordinates;
            PaintProperty = new PaintProperty(null, null, color, fillColor, lineStyle, lineWidth, rotation);
            VectorSymbolCoordinates = null;
        }

        /// <summary>
        /// Numery klas obiektów w kolejności GetClassId (0 - symb. gr. ... 7 - punkt)
        /// </summary>
        public enum GraphicType { Picture, Graph, Polyline, Circle, Arc, Contour, Text, Tag }

        /// <summary>
        /// Zwraca numer klasy danego typu obiektu
        /// [symb. gr. - 0, symb. wyz. - 1, polilinia lub poligon - 2, elipsa - 3, łuk - 4, polilinia - 5, tekst - 6, punkt - 7]
        /// </summary>
        public abstract int GetClassId();

        /// <summary>
        /// Zwraca wartość SDO_GTYPE dla obiektu
        /// [symb. gr. - 2003, symb. wyz. - 2001, polilinia lub poligon - 2003*, elipsa - 2003, łuk - 2002, polilinia - 2002, tekst - 2003, punkt - 2001]
        /// </summary>
        public abstract int GetSdoGtype();

        /// <summary>
        /// Zwraca wartość SDO_ETYPE dla obiektu
        /// [symb. gr. - 1003, symb. wyz. - NULL, polilinia lub poligon - 1003*, elipsa - 1003, łuk - 2, polilinia - 2, tekst - 1003, punkt - NULL]
        /// </summary>
        public abstract string GetSdoEtype();

        /// <summary>
        /// Zwraca wartość SDO_INTERPRETATION dla obiektu
        /// [symb. gr. - 1, symb. wyz. - NULL, polilinia lub poligon - 1*, elipsa - 3, łuk - 2, polilinia - 1, tekst - 3, punkt - NULL]
        /// </summary>
        public abstract string GetSdoInterpretation();

        /// <summary>
        /// Zwraca wartość kolumny POINT_TYPE dla obiektu
        /// [symb. gr. - NULL, symb. wyz. - typ Sdo_Point_Type, polilinia lub poligon - NULL, elipsa - NULL, łuk - NULL, polilinia - NULL, tekst - NULL, punkt - typ Sdo_Point_Type]
        /// </summary>
        public abstract string GetSdoPointType();

        /// <summary>
        /// Zwraca symbol służący do rysowania obiektu
        /// </summary>
        public abstract string GetPaintSymbol();

        /// <summary>
        /// Aktualizuje koordynaty symbolu wektorowego
        /// </summary>
        /// <param name="vectorSymbolPoint">Punkt centralny symbolu wektorowego</param>
        /// <param name="basePoint">Punkt wyliczony z koordynat definiujących symbol wektorowy, w pierwszym kroku ustawiany jako ten sam co vectorSymbolPoint</param>
        /// <param name="rotation">Kąt obrotu symbolu, wyliczony w stopniach</param>
        /// <param name="scale">Skala zmiany rozmiaru symbolu</param>
        public void UpdateVectorSymbolCoordinates(PointD vectorSymbolPoint, PointD basePoint, float rotation, float scale)
        {
            //skopiowanie koordynat elementu
            VectorSymbolCoordinates = new List<PointD>(Coordinates);

            //obrócenie elementu do pożądanej orientacji
            if (rotation != 0.0)
            {
                // Rotation comes in degrees and is converted to radians before it is applied
                // around basePoint.
                RotateVectorElement(basePoint, (float)Utils.DegToRad(rotation));
            }

            //zmiana rozmiaru elementu
            if (scale != 0.0 && scale != 1.0)
            {
                // Scaling is around the origin, so basePoint is scaled too to stay the same
                // relative point of the symbol; 0 and 1 both mean no scaling.
                ScaleElement(new PointD(0.0, 0.0), scale);
                basePoint.X = basePoint.X * scale;
                basePoint.Y = basePoint.Y * scale;
            }

            //przesunięcie punktów sybolu wektorowego do punktu centralnego symbolu
            VectorSymbolCoordinates = VectorSymbolCoordinates.Select(coord =>
            {
                // Each point is moved by its distance and azimuth from basePoint, measured from
                // vectorSymbolPoint; a point equal to basePoint, or a failed forward calculation,
                // lands on vectorSymbolPoint itself.
                PointD azymuthPoint = new PointD(coord.X - basePoint.X, coord.Y - basePoint.Y);
                if (azymuthPoint.X != 0.0 || azymuthPoint.Y != 0.0)
                {
                    double distance = Utils.CalcLength(new PointD(0.0, 0.0), azymuthPoint);
                    if (!Utils.ForwardCalc(vectorSymbolPoint, distance, Utils.CalcAzimuth(azymuthPoint), out azymuthPoint))
                        azymuthPoint = vectorSymbolPoint;
                }
                else
                    azymuthPoint = vectorSymbolPoint;
                return azymuthPoint;
            }).ToList();
        }

        /// <summary>
        /// Obróć element symbolu wektorowego
        /// </summary>
        /// <param name="point">Punkt, względem którego zostanie wykonany obrót</param>
        /// <param name="rotation">Kąt obrotu w radianach</param>
        public virtual void RotateVectorElement(PointD point, float rotation)
        {
            // Coordinates must be copied into VectorSymbolCoordinates first, otherwise this throws
            // on null.
            VectorSymbolCoordinates = VectorSymbolCoordinates.Select(pt => Utils.RotatePoint(pt, rotation, point)).ToList();
        }

        /// <summary>
        /// Zmień skalę symbolu wektorowego
        /// </summary>
        /// <param name="point">Punkt, względem którego nastąpi zmiana skali</param>
        /// <param name="scale">Skala</param>
        public virtual void ScaleElement(PointD point, float scale)
        {
            VectorSymbolCoordinates = VectorSymbolCoordinates.Select(pt => new PointD(point.X + ((pt.X - point.X) * scale), point.Y + ((pt.Y - point.Y) * scale))).ToList();
        }

        /// <summary>
        /// Zwraca ramkę dla obiektu oddzielenie dla elementu graficznego i dla elementu graficznego używanego w symbolu wektorowym
        /// </summary>
        public virtual Bbox GetBbox()
        {
            // Starts inverted so the first point sets every edge; with no coordinates the box
            // stays inverted and IsMapBboxValid returns false.
            Bbox bbox = new Bbox(double.MaxValue /*left*/, double.MinValue /*top*/, double.MinValue /*right*/, double.MaxValue /*bottom*/);
            Coordinates.ForEach(coord =>
            {
                bbox.Left = Math.Min(bbox.Left, coord.X);
                bbox.Top = Math.Max(bbox.Top, coord.Y);
                bbox.Right = Math.Max(bbox.Right, coord.X);
                bbox.Bottom = Math.Min(bbox.Bottom, coord.Y);
            });
            return bbox;
        }

        /// <summary>
        /// Same as GetBbox, but over the placed symbol coordinates; valid only after
        /// UpdateVectorSymbolCoordinates.
        /// </summary>
        public virtual Bbox GetVectorSymbolBbox()
        {
            Bbox vectorSymbolBbox = new Bbox(double.MaxValue /*left*/, double.MinValue /*top*/, double.MinValue /*right*/, double.MaxValue /*bottom*/);
            VectorSymbolCoordinates.ForEach(coord =>
            {
                vectorSymbolBbox.Left = Math.Min(vectorSymbolBbox.Left, coord.X);
                vectorSymbolBbox.Top = Math.Max(vectorSymbolBbox.Top, coord.Y);
                vectorSymbolBbox.Right = Math.Max(vectorSymbolBbox.Right, coord.X);
                vectorSymbolBbox.Bottom = Math.Min(vectorSymbolBbox.Bottom, coord.Y);
            });
            return vectorSymbolBbox;
        }

        #region konstruktory
        /// <summary>
        /// konstruktor, ktory ustawia tylko symbol graficzny
        /// </summary>
        public GraphicElement(List<PointD> coordinates)
        {
            // Id -1 marks an element built only for a shape symbol, not read from the database.
            Id = -1;
            PaintProperty = new PaintProperty(null, null, null, null, 0, 1, null);
            Coordinates = coordinates;
            VectorSymbolCoordinates = null;
        }
        public GraphicElement()
        {
        }
        #endregion
    }
}
