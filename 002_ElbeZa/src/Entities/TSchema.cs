using System.Globalization;
using System.Text;
using ElbeZa.Helpers;

namespace ElbeZa.Entities
{
    /// <summary>
    /// One underlay layer from its Delphi blob: an Int32 layer number, then records of an Int32
    /// element type code and the element record (without id) up to the end of the blob. An empty
    /// blob gives an empty layer.
    /// </summary>
    public class TSchemaLayer
    {
        public int layerNr;
        public List<TSchemaElBase> elements = new List<TSchemaElBase>();

        public static TSchemaLayer Deserialize(byte[] data)
        {
            TSchemaLayer layer = new TSchemaLayer();
            if (data == null || data.Length == 0)
                return layer;

            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    layer.layerNr = reader.ReadInt32();
                    while (stream.Position < stream.Length)
                        layer.elements.Add(ReadElement(reader.ReadInt32(), reader));
                }
            }
            return layer;
        }

        /// <summary>
        /// The type codes are the ones UnderlayService reads from tile blobs (0 symbol ... 7 point).
        /// </summary>
        private static TSchemaElBase ReadElement(int elementType, BinaryReader reader)
        {
            switch (elementType)
            {
                case 0: return new TSchemaSymbol(reader, false);
                case 1: return new TSchemaVectorSymbol(reader, false);
                case 2: return new TSchemaPolyline(reader, false);
                case 3: return new TSchemaEllipse(reader, false);
                case 4: return new TSchemaArc(reader, false);
                case 5: return new TSchemaLine(reader, false);
                case 6: return new TSchemaText(reader, false);
                case 7: return new TSchemaPoint(reader, false);
            }
            throw new InvalidDataException($"Unknown schema element type {elementType}.");
        }
    }

    /// <summary>
    /// Common start of every element record: the Int32 element id when withId is set (records in
    /// tile blobs; whole-layer records have none and keep id 0), then the Delphi colour (Int32
    /// $00BBGGRR). Coordinates are Int32 degrees*5000000 (X longitude, Y latitude), the units
    /// CylaVia_MAP divides by 5000000.
    /// </summary>
    public abstract class TSchemaElBase
    {
        public int id;
        public int color;

        static TSchemaElBase()
        {
            // Utils.ReadStringEx decodes Windows-1250, which .NET offers only through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        protected TSchemaElBase(BinaryReader reader, bool withId)
        {
            if (withId)
                id = reader.ReadInt32();
            color = Utils.ReadDelphiColor(reader);
        }

        public abstract SchemaElement ToSchemaElement();

        protected SchemaElement NewSchemaElement(string typElementu, string wkt)
        {
            SchemaElementFeatures features = new SchemaElementFeatures();
            features.AddColor(color);
            return new SchemaElement() { id = id, typElementu = typElementu, wkt = wkt, features = features };
        }

        protected static PointD ReadPoint(BinaryReader reader)
        {
            return new PointD(reader.ReadInt32(), reader.ReadInt32());
        }

        protected static string Coords(List<PointD> points)
        {
            return string.Join(", ", points.Select(p => ((long)Math.Round(p.X)).ToString(CultureInfo.InvariantCulture) + " " + ((long)Math.Round(p.Y)).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Points along an elliptic arc from startAngle, sweeping counter-clockwise by sweepAngle
        /// (degrees, 0 = east), one segment per 10 degrees at most.
        /// </summary>
        protected static List<PointD> ArcPoints(PointD center, int radiusX, int radiusY, double startAngle, double sweepAngle)
        {
            int segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweepAngle) / 10));
            List<PointD> points = new List<PointD>();
            for (int i = 0; i <= segments; i++)
            {
                double angle = (startAngle + sweepAngle * i / segments) * Math.PI / 180;
                points.Add(new PointD(center.X + radiusX * Math.Cos(angle), center.Y + radiusY * Math.Sin(angle)));
            }
            return points;
        }
    }

    /// <summary>
    /// Raster symbol (code 0): base, Int32 symbol id, point (Int32 X, Int32 Y).
    /// </summary>
    public class TSchemaSymbol : TSchemaElBase
    {
        public int symbolId;
        public PointD position;

        public TSchemaSymbol(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            symbolId = reader.ReadInt32();
            position = ReadPoint(reader);
        }

        protected virtual string TypElementu => "symbol rastrowy";

        public override SchemaElement ToSchemaElement()
        {
            SchemaElement element = NewSchemaElement(TypElementu, $"POINT ({Coords(new List<PointD>() { position })})");
            element.features.Add("symbol", symbolId);
            return element;
        }
    }

    /// <summary>
    /// Vector symbol (code 1): the same record as the raster symbol.
    /// </summary>
    public class TSchemaVectorSymbol : TSchemaSymbol
    {
        public TSchemaVectorSymbol(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
        }

        protected override string TypElementu => "symbol wektorowy";
    }

    /// <summary>
    /// Polyline (code 2): base, Boolean closed (1 byte), Int32 point count, the points. A closed
    /// one becomes a POLYGON, an open one a LINESTRING.
    /// </summary>
    public class TSchemaPolyline : TSchemaElBase
    {
        public bool closed;
        public List<PointD> points = new List<PointD>();

        public TSchemaPolyline(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            closed = reader.ReadBoolean();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                points.Add(ReadPoint(reader));
        }

        public override SchemaElement ToSchemaElement()
        {
            if (!closed)
                return NewSchemaElement("polilinia", $"LINESTRING ({Coords(points)})");

            List<PointD> ring = new List<PointD>(points);
            if (ring.Count > 0 && (ring[0].X != ring[ring.Count - 1].X || ring[0].Y != ring[ring.Count - 1].Y))
                ring.Add(ring[0]);
            return NewSchemaElement("poligon", $"POLYGON (({Coords(ring)}))");
        }
    }

    /// <summary>
    /// Ellipse (code 3): base, centre point, Int32 radius X, Int32 radius Y; drawn as a POLYGON.
    /// </summary>
    public class TSchemaEllipse : TSchemaElBase
    {
        public PointD center;
        public int radiusX;
        public int radiusY;

        public TSchemaEllipse(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            center = ReadPoint(reader);
            radiusX = reader.ReadInt32();
            radiusY = reader.ReadInt32();
        }

        public override SchemaElement ToSchemaElement()
        {
            return NewSchemaElement("elipsa", $"POLYGON (({Coords(ArcPoints(center, radiusX, radiusY, 0, 360))}))");
        }
    }

    /// <summary>
    /// Arc (code 4): base, centre point, Int32 radius X, Int32 radius Y, Double start angle,
    /// Double sweep angle (degrees, counter-clockwise from east); drawn as a LINESTRING.
    /// </summary>
    public class TSchemaArc : TSchemaEllipse
    {
        public double startAngle;
        public double sweepAngle;

        public TSchemaArc(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            startAngle = reader.ReadDouble();
            sweepAngle = reader.ReadDouble();
        }

        public override SchemaElement ToSchemaElement()
        {
            return NewSchemaElement("łuk", $"LINESTRING ({Coords(ArcPoints(center, radiusX, radiusY, startAngle, sweepAngle))})");
        }
    }

    /// <summary>
    /// Line (code 5): base, start point, end point.
    /// </summary>
    public class TSchemaLine : TSchemaElBase
    {
        public PointD start;
        public PointD end;

        public TSchemaLine(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            start = ReadPoint(reader);
            end = ReadPoint(reader);
        }

        public override SchemaElement ToSchemaElement()
        {
            return NewSchemaElement("linia", $"LINESTRING ({Coords(new List<PointD>() { start, end })})");
        }
    }

    /// <summary>
    /// Text (code 6): base, anchor point, Double height, Double angle (degrees), Int32 horizontal
    /// alignment (0 left, 1 right, 2 centre), Int32 vertical alignment (0 top, 1 bottom,
    /// 2 centre), the text (Utils.ReadStringEx).
    /// </summary>
    public class TSchemaText : TSchemaElBase
    {
        public PointD position;
        public double height;
        public double angle;
        public int horizontalAlign;
        public int verticalAlign;
        public string text;

        public TSchemaText(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            position = ReadPoint(reader);
            height = reader.ReadDouble();
            angle = reader.ReadDouble();
            horizontalAlign = reader.ReadInt32();
            verticalAlign = reader.ReadInt32();
            text = Utils.ReadStringEx(reader);
        }

        public override SchemaElement ToSchemaElement()
        {
            SchemaElement element = NewSchemaElement("tekst", $"POINT ({Coords(new List<PointD>() { position })})");
            element.opis = text;
            element.features.Add("height", (float)height);
            element.features.Add("rotation", (float)angle);
            // Feature names as CylaVia_MAP reads them: the left/right anchor under "vertical_align",
            // top/bottom under "horizontal_align".
            element.features.Add("vertical_align", horizontalAlign == 0 ? "left" : horizontalAlign == 1 ? "right" : "center");
            element.features.Add("horizontal_align", verticalAlign == 0 ? "top" : verticalAlign == 1 ? "bottom" : "center");
            return element;
        }
    }

    /// <summary>
    /// Point (code 7): base, point.
    /// </summary>
    public class TSchemaPoint : TSchemaElBase
    {
        public PointD position;

        public TSchemaPoint(BinaryReader reader, bool withId)
            : base(reader, withId)
        {
            position = ReadPoint(reader);
        }

        public override SchemaElement ToSchemaElement()
        {
            return NewSchemaElement("punkt", $"POINT ({Coords(new List<PointD>() { position })})");
        }
    }
}
