// Stand-in for Microsoft MapPoint's object model (Interop.MapPoint), which cannot be had on these
// machines. A plain in-memory map: shapes, pushpins in data sets, and the queries the add-in calls.
// No rendering and no COM. MapPoint's own data import is not rebuilt: a host adds data sets of other
// kinds, with pushpins and field values, through DataSets.Add and DataSet.AddPushpin.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Interop.MapPoint
{
    public enum GeoShapeType { geoShapePolyline, geoShapeFreeform, geoShapeAutoShape, geoLine, geoShapeCircle }

    public enum GeoAutoShapeType { geoAutoShapeRectangle = 1, geoAutoShapeOval = 9 }

    public enum GeoUnits { geoMiles = 0, geoKm = 1, geoKilometers = geoKm }

    public enum GeoZOrderCmd
    {
        geoBringToFront, geoSendToBack, geoBringForward, geoSendBackward, geoBringInFrontOfRoads, geoSendBehindRoads
    }

    public enum GeoDataMapType
    {
        geoDataMapTypePushpin, geoDataMapPushpin = geoDataMapTypePushpin, geoDataMapTypeMultipleSymbol,
        geoDataMapTypePushpinIcon, geoDataMapTypeDynamic, geoDataMapPushpinNative, geoDataMapTypeKML,
        geoDataMapTypeShapeFile
    }

    public enum GeoDataSetHowCreated
    {
        geoDSNewlyCreated, geoDataSetDemographic, geoDataSetHowCreatedPushpinPlacerClone,
        geoDataSetHowCreatedByDynamicData, geoDataSetPredefined, geoDataSetImported
    }

    public enum GeoFieldType { geoFieldTypeNone, geoFieldTypeData }

    public enum DataTypeEnum { dataTypeBoolean, dataTypeCurrency, dataTypeDateTime, dataTypeDouble, dataTypeText }

    /// <summary>
    /// A command the add-in added to the Tools menu; the host invokes MethodName on Target.
    /// </summary>
    public class Command
    {
        public string DisplayName { get; set; }
        public string MethodName { get; set; }
        public object Target { get; set; }
    }

    public class Application
    {
        private readonly Map _map;
        private readonly List<Command> _commands = new List<Command>();

        public Application()
        {
            _map = new Map(this);
        }

        public Map ActiveMap { get { return _map; } }

        /// <summary>
        /// Only stored; nothing here measures distance, so it changes no result.
        /// </summary>
        public GeoUnits Units { get; set; }

        public List<Command> Commands { get { return _commands; } }

        public void AddCommand(string DisplayName, string MethodName, object Target)
        {
            _commands.Add(new Command { DisplayName = DisplayName, MethodName = MethodName, Target = Target });
        }
    }

    public class Map
    {
        // Screen of Width x Height pixels, its centre pixel at Location, x east, y south.
        private const int ScreenWidth = 1000, ScreenHeight = 800;
        /// <summary>
        /// Screen and map are joined by this one fixed scale on a flat grid, with none of
        /// MapPoint's projection, zoom or real window size. With the centre at latitude 10,
        /// longitude 20, pixel (500, 300) becomes latitude 10 - (300 - 400) * 0.01 = 11 and
        /// longitude 20, and LocationToY of that latitude gives 300 back.
        /// </summary>
        private const double DegreesPerPixel = 0.01;

        private readonly Application _app;
        private readonly Shapes _shapes;
        private readonly DataSets _dataSets = new DataSets();

        internal Map(Application app)
        {
            _app = app;
            _shapes = new Shapes(app);
            Location = new Location(0, 0);
            SelectedArea = new SelectedArea();
        }

        public Application Application { get { return _app; } }

        public Shapes Shapes { get { return _shapes; } }

        public DataSets DataSets { get { return _dataSets; } }

        /// <summary>The map centre.</summary>
        public Location Location { get; set; }

        public SelectedArea SelectedArea { get; set; }

        /// <summary>The shape the user selected, or null.</summary>
        public object Selection { get; set; }

        /// <summary>
        /// Altitude is ignored; unlike MapPoint's, these locations hold no altitude.
        /// </summary>
        public Location GetLocation(double Latitude, double Longitude, double Altitude = 0)
        {
            return new Location(Latitude, Longitude);
        }

        public Pushpin AddPushpin(Location AtLocation, string Name)
        {
            DataSet mine = null;
            foreach (DataSet ds in _dataSets)
                if (ds.Name == "My Pushpins")
                    mine = ds;
            if (mine == null)
                mine = _dataSets.Add("My Pushpins", GeoDataMapType.geoDataMapTypePushpin, GeoDataSetHowCreated.geoDSNewlyCreated);
            return mine.AddPushpin(AtLocation, Name);
        }

        public Location XYToLocation(int X, int Y)
        {
            return new Location(Location.Latitude - (Y - ScreenHeight / 2) * DegreesPerPixel,
                Location.Longitude + (X - ScreenWidth / 2) * DegreesPerPixel);
        }

        public int LocationToX(Location Where)
        {
            return (int)Math.Round(ScreenWidth / 2 + (Where.Longitude - Location.Longitude) / DegreesPerPixel);
        }

        public int LocationToY(Location Where)
        {
            return (int)Math.Round(ScreenHeight / 2 - (Where.Latitude - Location.Latitude) / DegreesPerPixel);
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }
    }

    public class SelectedArea
    {
        public SelectedArea()
        {
            Location = new Location(0, 0);
        }

        public Location Location { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>The map's shapes in drawing order.</summary>
    public class Shapes : IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Shape> Items = new List<Shape>();

        internal Shapes(Application app)
        {
            _app = app;
        }

        public int Count { get { return Items.Count; } }

        /// <summary>
        /// A closed list of Locations (last equals first) gives a fillable freeform, an open one a polyline.
        /// </summary>
        public Shape AddPolyline(object Vertices)
        {
            Shape shape = new Shape(_app, this);
            shape.Vertices = Vertices;
            Location[] v = (Location[])Vertices;
            bool closed = v.Length > 2 && v[0].Latitude == v[v.Length - 1].Latitude
                && v[0].Longitude == v[v.Length - 1].Longitude;
            shape.Type = closed ? GeoShapeType.geoShapeFreeform : GeoShapeType.geoShapePolyline;
            Items.Add(shape);
            return shape;
        }

        /// <summary>For the host: a straight line, as the user would draw it.</summary>
        public Shape AddLine(Location BeginLocation, Location EndLocation)
        {
            Shape shape = AddPolyline(new Location[] { BeginLocation, EndLocation });
            shape.Type = GeoShapeType.geoLine;
            return shape;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }
    }

    public class LineFormat
    {
        public int ForeColor { get; set; }
        public bool Visible { get; set; }
        public int Weight { get; set; }
    }

    public class FillFormat
    {
        public int ForeColor { get; set; }
        public bool Visible { get; set; }
    }

    public class Shape
    {
        private readonly Application _app;
        private readonly Shapes _owner;
        private object[] _vertices = new object[0];

        internal Shape(Application app, Shapes owner)
        {
            _app = app;
            _owner = owner;
            Name = "";
            Line = new LineFormat { Visible = true, Weight = 2 };
            Fill = new FillFormat { ForeColor = 0xFFFFFF };
            Location = new Location(0, 0);
        }

        public string Name { get; set; }
        public GeoShapeType Type { get; internal set; }
        public GeoAutoShapeType AutoShapeType { get; internal set; }
        public LineFormat Line { get; private set; }
        public FillFormat Fill { get; private set; }
        public Location Location { get; internal set; }
        public double Width { get; internal set; }
        public double Height { get; internal set; }

        public Application Application { get { return _app; } }

        /// <summary>An object[] of Location; set from a Location[].</summary>
        public object Vertices
        {
            get { return _vertices.Clone(); }
            set
            {
                Array v = (Array)value;
                _vertices = new object[v.Length];
                v.CopyTo(_vertices, 0);
            }
        }

        public void Delete()
        {
            _owner.Items.Remove(this);
        }

        public void ZOrder(GeoZOrderCmd ZOrderCmd)
        {
            List<Shape> items = _owner.Items;
            int at = items.IndexOf(this);
            int to = at;
            switch (ZOrderCmd)
            {
                case GeoZOrderCmd.geoBringToFront: to = items.Count - 1; break;
                case GeoZOrderCmd.geoSendToBack: to = 0; break;
                case GeoZOrderCmd.geoBringForward: to = Math.Min(at + 1, items.Count - 1); break;
                case GeoZOrderCmd.geoSendBackward: to = Math.Max(at - 1, 0); break;
            }
            // For geoBringInFrontOfRoads and geoSendBehindRoads, to stays equal to at, so the
            // order is left as it was, whereas MapPoint moves the shape relative to the roads.
            items.RemoveAt(at);
            items.Insert(to, this);
        }

        /// <summary>Even-odd test of a point against a closed shape's vertices; false for an open line.</summary>
        internal bool Contains(Location loc)
        {
            return Type != GeoShapeType.geoShapePolyline && Type != GeoShapeType.geoLine
                && DataSet.InPolygon(_vertices, loc);
        }
    }

    public class Pushpin
    {
        internal Pushpin(Location location, string name)
        {
            Location = location;
            Name = name;
            Note = "";
        }

        /// <summary>
        /// Name cannot be changed from outside here, though MapPoint lets a pushpin be renamed.
        /// </summary>
        public string Name { get; private set; }
        public string Note { get; set; }
        public Location Location { get; private set; }
        public short Symbol { get; set; }
    }

    public class Field
    {
        public Field(string name, object value)
        {
            Name = name;
            Value = value;
            Type = DataTypeEnum.dataTypeText;
            GeographicFieldType = GeoFieldType.geoFieldTypeData;
            VisibleInBalloon = true;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public DataTypeEnum Type { get; set; }
        public GeoFieldType GeographicFieldType { get; set; }
        public bool VisibleInBalloon { get; set; }
    }

    public class Fields : IEnumerable
    {
        private readonly Field[] _fields;

        internal Fields(Field[] fields)
        {
            _fields = fields;
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }

    public class DataSets : IEnumerable
    {
        private readonly List<DataSet> _sets = new List<DataSet>();

        /// <summary>For the host: a data set, as MapPoint's own data import would make it.</summary>
        public DataSet Add(string name, GeoDataMapType type, GeoDataSetHowCreated howCreated)
        {
            DataSet ds = new DataSet(name, type, howCreated);
            _sets.Add(ds);
            return ds;
        }

        public IEnumerator GetEnumerator()
        {
            return _sets.ToArray().GetEnumerator();
        }
    }

    public class DataSet
    {
        private readonly List<Pushpin> _pins = new List<Pushpin>();
        private readonly List<Field[]> _values = new List<Field[]>();

        internal DataSet(string name, GeoDataMapType type, GeoDataSetHowCreated howCreated)
        {
            Name = name;
            DataMapType = type;
            HowCreated = howCreated;
        }

        public string Name { get; private set; }
        public GeoDataMapType DataMapType { get; private set; }
        public GeoDataSetHowCreated HowCreated { get; private set; }

        /// <summary>For the host: a pushpin with its record's field values.</summary>
        public Pushpin AddPushpin(Location location, string name, params Field[] fields)
        {
            Pushpin pin = new Pushpin(location, name);
            _pins.Add(pin);
            _values.Add(fields);
            return pin;
        }

        public Recordset QueryAllRecords()
        {
            return Query(pin => true);
        }

        public Recordset QueryShape(Shape Shape)
        {
            return Query(pin => Shape.Contains(pin.Location));
        }

        public Recordset QueryPolygon(object ArrayOfLocations)
        {
            object[] ring = new object[((Array)ArrayOfLocations).Length];
            ((Array)ArrayOfLocations).CopyTo(ring, 0);
            return Query(pin => InPolygon(ring, pin.Location));
        }

        private Recordset Query(Predicate<Pushpin> match)
        {
            Recordset rs = new Recordset();
            for (int i = 0; i < _pins.Count; i++)
                if (match(_pins[i]))
                    rs.Add(_pins[i], _values[i]);
            return rs;
        }

        internal static bool InPolygon(object[] ring, Location p)
        {
            bool inside = false;
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                Location a = (Location)ring[i], b = (Location)ring[j];
                if ((a.Latitude > p.Latitude) != (b.Latitude > p.Latitude)
                    && p.Longitude < (b.Longitude - a.Longitude) * (p.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                    inside = !inside;
            }
            return inside;
        }
    }

    public class Recordset
    {
        private readonly List<Pushpin> _pins = new List<Pushpin>();
        private readonly List<Field[]> _values = new List<Field[]>();
        private int _current;

        internal void Add(Pushpin pin, Field[] values)
        {
            _pins.Add(pin);
            _values.Add(values);
        }

        public void MoveFirst() { _current = 0; }
        public void MoveNext() { _current++; }
        public bool EOF { get { return _current >= _pins.Count; } }
        /// <summary>
        /// Here this is true whenever a current record exists, so every record counts as matched;
        /// in MapPoint it tells whether the record was matched to a location on the map.
        /// </summary>
        public bool IsMatched { get { return !EOF; } }
        public Pushpin Pushpin { get { return _pins[_current]; } }
        public Fields Fields { get { return new Fields(_values[_current]); } }
    }
}
