/*
 * Reads KML-format XML with a forward-only XmlReader and turns its elements into styles, style
 * maps, shapes and camera values, kept in hashtables and fields. OpenFile must run first to create
 * the reader and the three tables; LoadData then pulls nodes, sending element starts to
 * ProcessElement and element ends and text content to ProcessEndElement. The boolean fields record
 * which element the reader is inside, so a child value such as color or heading reaches the right
 * target when its text arrives. Network link hrefs are queued and read in the same loop by new
 * readers that fill the same tables. Style and Shape look up the results afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Globalization;
using System.Net;

namespace KMLLib
{
    /// <summary>
    /// Imports a kml file format
    /// </summary>
    public class KMLImporter : ImportInterface
    {

        #region public variables
        #endregion

        #region private variables

        /// <summary>
        /// Reader for the file being parsed; LoadData replaces it with a new reader for each queued
        /// network link and sets it to null when nothing is left to read.
        /// </summary>
        private XmlReader myReader;
        /// <summary>
        /// Text of the element being read; it is cleared at the end of both ProcessElement and
        /// ProcessEndElement, so each value is used once and an element with no text gives an empty
        /// string.
        /// </summary>
        private String sThisValue;

        // some "static" global variables
        private static NumberFormatInfo nfiProvider = new NumberFormatInfo();
        /// <summary>
        /// Separators for the ItemIcon state list, so "open closed" splits into two tokens.
        /// </summary>
        private static char[] space_delimiters = new char[] { ' ', '\t', '\n' };

        // the "camera"
        private bool bReadingCamera;
        /// <summary>
        /// Both Camera and LookAt blocks write into the same camera fields below, so whichever of
        /// them comes later in the file sets the final values.
        /// </summary>
        private bool bLookAt;
        private double _camLatitude;
        private double _camLongitude;
        private double _camAltitude;
        private double _camHeading;
        private double _camTilt;
        private double _camRoll;

        // Styles that can be applied to KMLShapes
        private Hashtable myStyles;
        /// <summary>
        /// Style being filled between a Style start tag and its end tag; the sub-style flags below
        /// decide which of its parts a child value goes to.
        /// </summary>
        private KMLStyle thisStyle;

        // report when the importer is processing a style
        private bool bStyle;
        /// <summary>
        /// Each sub-style flag is set only while bStyle is true and is cleared by its own end tag;
        /// value handlers test them in a fixed order, so only the innermost open sub-style gets the
        /// value.
        /// </summary>
        private bool bIconStyle;
        private bool bBalloonStyle;
        private bool bLabelStyle;
        private bool bLineStyle;
        private bool bPolyStyle;
        private bool bListStyle;
        /// <summary>
        /// While set, each finished Point, LineString or Polygon is added to thisMultiShape instead
        /// of staying as the placemark's shape.
        /// </summary>
        private bool bMultiGeometry;

        // used for the folders
        private bool bItemIcon;
        private bool bNetworkLink;
        /// <summary>
        /// Raw state text of an ItemIcon, split into tokens when the ItemIcon ends.
        /// </summary>
        private string sItemIconState;
        /// <summary>
        /// Href shared by ItemIcon and NetworkLink; which of the two uses it depends on the flag
        /// that is set when the href ends.
        /// </summary>
        private string sItemURL;

        // StyleMaps and the like
        private Hashtable myStyleMap;
        /// <summary>
        /// Trimmed id of the StyleMap being read, or an empty string when it has no id.
        /// </summary>
        private string sStyleMapName;
        /// <summary>
        /// StyleUrl of the StyleMap pair whose key is "normal"; the StyleMap is stored only if this
        /// is not empty.
        /// </summary>
        private string sStyleMapURL;
        private bool bStyleMap;
        /// <summary>
        /// Set by a Key of "normal" and cleared at each Pair end, so only the styleUrl in the
        /// normal pair is kept.
        /// </summary>
        private bool bStyleMapNormal;

        // shapes
        private Hashtable myShapes;
        /// <summary>
        /// Geometry of the current placemark, or of the current child inside a MultiGeometry.
        /// </summary>
        private KMLShape thisShape;
        /// <summary>
        /// Container for a MultiGeometry placemark; it is stored in myShapes under sID when the
        /// placemark ends.
        /// </summary>
        private KMLMultiGeometry thisMultiShape;
        
        // report when importer is reading Placemarks, lines, polygons, points, etc.
        private bool bPlaceMarker;
        private bool bPoint;
        private bool bLine;
        private bool bPolygon;
        private bool bLinearRing;
        private string sShapeName;
        private string sShapeDescription;
        /// <summary>
        /// Key under which the finished shape is stored; it takes the ID the shape reports once a
        /// geometry is created.
        /// </summary>
        private string sID;
        /// <summary>
        /// StyleUrl seen before the placemark's geometry starts; it is applied when the geometry is
        /// created.
        /// </summary>
        private string sThisStyleURL;
        /// <summary>
        /// Coordinates of the last LinearRing, held until the enclosing outer or inner boundary
        /// ends and hands them to the polygon.
        /// </summary>
        private string sRingCoordinates;

        // Queue of URLs to Scan!
        private Queue sqListOfURLs;
        // every file read or queued, so a network link back to one is not read again
        private ArrayList slURLsSeen;
        #endregion

        #region public readonly properties

        public double CameraLatitude { get { return _camLatitude; } }
        public double CameraLongitude { get { return _camLongitude; } }
        /// <summary>
        /// Also set from a LookAt range, so it holds either an altitude or a range, whichever came
        /// last.
        /// </summary>
        public double CameraAltitude { get { return _camAltitude; } }
        public double CameraHeading { get { return _camHeading; } }
        public double CameraTilt { get { return _camTilt; } }
        public double CameraRoll { get { return _camRoll; } }
        /// <summary>
        /// Shapes keyed by placemark ID; a duplicate ID keeps the first shape stored.
        /// </summary>
        public Hashtable Shapes { get { return myShapes; } }
        #endregion

        #region public methods

        /// <summary>
        /// Resolves a name through the style map first: with map "m1" pointing to "#s1",
        /// Style("m1") strips the '#' and returns myStyles["s1"]. Any other name is looked up
        /// directly, and a missing key gives null. OpenFile must have run, or the tables are null.
        /// </summary>
        public KMLStyle Style(string name)
        {
            if (myStyleMap.ContainsKey(name))
            {
                string sStyle = myStyleMap[name] as string;
                return myStyles[sStyle.TrimStart('#')] as KMLStyle;
            }
            return myStyles[name] as KMLStyle;
        }

        /// <summary>
        /// Returns null when no shape has this ID.
        /// </summary>
        public KMLShape Shape(string id)
        {
            return myShapes[id] as KMLShape;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates the first reader and the empty tables; any exception while creating the reader
        /// makes it return false. Calling it again discards earlier results.
        /// </summary>
        public bool OpenFile(string fname)
        {
            try
            {
                // Create the reader.
                XmlReaderSettings settings = new XmlReaderSettings();
                // Fragment conformance accepts input without a single root element;
                // whitespace-only text and comments never reach the Text case in LoadData.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                myReader = XmlReader.Create(fname, settings);
                slURLsSeen = new ArrayList();
                // Recording the starting file lets a network link that points back to it be
                // skipped instead of read again.
                slURLsSeen.Add(fname);

                myStyles = new Hashtable();
                myStyleMap = new Hashtable();
                myShapes = new Hashtable();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses a KML colour written as aabbggrr hex pairs, which is the reverse of ARGB for red
        /// and blue: "ff0000ff" gives A=255, B=0, G=0, R=255, an opaque red. A string shorter than
        /// eight characters or with non-hex digits throws, and nothing here catches it.
        /// </summary>
        private Color ColorFromGoogleHex(string sval)
        {
            int nR = Convert.ToByte(sval.Substring(6, 2), 16);
            int nG = Convert.ToByte(sval.Substring(4, 2), 16);
            int nB = Convert.ToByte(sval.Substring(2, 2), 16);
            int nA = Convert.ToByte(sval.Substring(0, 2), 16);
            return Color.FromArgb(nA, nR, nG, nB);
        }

        /// <summary>
        /// Numeric text is true only when it equals 1, so "1" is true and "0" or "2" are false; a
        /// null string converts to 0 and is false.
        /// </summary>
        private bool StringToBoolean(string sval)
        {
            try
            {
                return Convert.ToInt32(sval) == 1;
            }
            catch
            {
                // Text that is not a number falls back to a case-insensitive comparison with
                // "true".
                return sval.ToLower() == "true";
            }
        }

        /// <summary>
        /// Try Scanning a file 
        /// </summary>
        /// <returns>True/False</returns>
        public bool LoadData()
        {
            XmlNodeType nType;
            string sFile;
            
            // OpenFile must have created a reader first; without it nothing is parsed.
            if (myReader == null)
                return false;

            // create some number providers that rely on certain separators
            nfiProvider.NumberDecimalSeparator = ".";
            // Numbers are parsed with '.' as decimal separator and ',' as group separator,
            // whatever the system culture, so "1,234.5" reads as 1234.5. The provider is static,
            // so every instance shares it.
            nfiProvider.NumberGroupSeparator = ",";
            nfiProvider.NumberGroupSizes = new int[] { 3 };

            // reset all booleans
            bReadingCamera = false;
            // Only the flags are reset here; the string fields keep their old values until the
            // element that uses them starts again.
            bLookAt = false;
            bStyleMap = false;
            bStyleMapNormal = false;
            bStyle = false;
            bIconStyle = false;
            bBalloonStyle = false;
            bLabelStyle = false;
            bLineStyle = false;
            bPolyStyle = false;
            bListStyle = false;
            bItemIcon = false;
            bPlaceMarker = false;
            bNetworkLink = false;
            bPoint = false;
            bLine = false;
            bPolygon = false;
            bLinearRing = false;
            bMultiGeometry = false;

            // Create queue
            sqListOfURLs = new Queue();

            // Each pass reads one file to its end and then opens the next queued URL, so files
            // found through network links fill the same tables. The loop ends when no queued URL
            // can be opened.
            do
            {
                try
                {
                    // Parse the file and display each of the nodes.
                    while (myReader.Read())
                    {
                        nType = myReader.NodeType;
                        switch (nType)
                        {
                            case XmlNodeType.Element:
                                ProcessElement();
                                // An empty element such as <extrude/> has no end node, so its end
                                // handling is called here with an empty value.
                                if (myReader.IsEmptyElement)
                                {
                                    // fake an End element
                                    ProcessEndElement();
                                }
                                break;
                            case XmlNodeType.EndElement:
                                ProcessEndElement();
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                // ReadContentAsString leaves the reader on the closing tag of the
                                // enclosing element, so ProcessEndElement sees that element's name
                                // together with its text. The next Read then moves past that
                                // closing tag, which therefore gets no second call.
                                sThisValue = myReader.ReadContentAsString();
                                ProcessEndElement();
                                break;
                            case XmlNodeType.Attribute:
                                // ignore
                                break;
                        }
                    }
                }
                finally
                {
                    // close the current reader
                    try
                    {
                        // The finally block closes the reader even when parsing throws; the
                        // exception still leaves LoadData.
                        if (myReader != null)
                            myReader.Close();
                    }
                    catch { }
                }
                // free the memory associated with this reader
                myReader = null;

                // read the next file
                if (sqListOfURLs.Count > 0)
                {
                    // A queued URL whose reader cannot be created is dropped, and the next one is
                    // tried.
                    while ((myReader == null) && (sqListOfURLs.Count > 0))
                    {
                        sFile = sqListOfURLs.Dequeue() as string;
                        try
                        {
                            // Create the reader.
                            XmlReaderSettings settings = new XmlReaderSettings();
                            // Queued files get a URL resolver so that an href naming a web
                            // resource can be opened as well as a local path.
                            settings.XmlResolver = new XmlUrlResolver();
                            settings.ConformanceLevel = ConformanceLevel.Fragment;
                            settings.IgnoreWhitespace = true;
                            settings.IgnoreComments = true;
                            myReader = XmlReader.Create(sFile, settings);
                        }
                        catch
                        {
                            myReader = null;
                        }
                    }
                }

            } while (myReader != null);

            // destroy the lists
            sqListOfURLs = null;

            return true;
        }

        /// <summary>
        /// Process a found element node
        /// </summary>
        private void ProcessElement()
        {
            // Names are lowercased, so matching ignores case: "LineString" and "linestring" reach
            // the same branch.
            string sName = myReader.Name.ToLower();
            switch (sName)
            {
                case "balloonstyle":
                    if (bStyle)
                    {
                        bBalloonStyle = true;
                        // Balloon defaults are white background and black text, kept unless
                        // bgColor or textColor elements follow.
                        thisStyle.Balloon.ColorBG = Color.White;
                        thisStyle.Balloon.ColorText = Color.Black;
                    }
                    break;
                case "camera":
                    bReadingCamera = true;
                    break;
                case "hotspot":
                    if (bIconStyle)
                    {
                        try
                        {
                            // A missing x or y attribute converts to 0; a non-numeric one throws,
                            // the exception is swallowed and the hotspot is left unchanged.
                            double fx = Convert.ToDouble(myReader.GetAttribute("x"), nfiProvider);
                            double fy = Convert.ToDouble(myReader.GetAttribute("y"), nfiProvider);
                            HotSpotUnitsEnum xunits = KMLStyle.HotSpotUnitsFromString(myReader.GetAttribute("xunits"));
                            HotSpotUnitsEnum yunits = KMLStyle.HotSpotUnitsFromString(myReader.GetAttribute("yunits"));
                            thisStyle.Icon.SetHotSpot(fx, fy, xunits, yunits);
                        }
                        catch
                        { }
                    }
                    break;
                case "iconstyle":
                    if (bStyle)
                    {
                        bIconStyle = true;
                        // Heading starts at 0 for each IconStyle, so a style without a heading
                        // element keeps 0.
                        thisStyle.Icon.Heading = 0;
                    }
                    break;
                case "itemicon":
                    if (bListStyle)
                    {
                        sItemIconState = "";
                        sItemURL = "";
                        bItemIcon = true;
                    }
                    break;
                case "kml":
                    break;
                case "labelstyle":
                    if (bStyle)
                    {
                        bLabelStyle = true;
                    }
                    break;
                case "linearring":
                    bLinearRing = true;
                    // The ring buffer is cleared when a ring starts, so coordinates from an
                    // earlier ring cannot reach this one.
                    sRingCoordinates = "";
                    break;
                case "linestring":
                    if (bPlaceMarker)
                    {
                        // A geometry is created only inside a placemark, using the id and name
                        // read so far; a name that comes later rebuilds the shape in
                        // ProcessEndElement.
                        thisShape = new KMLLine(sID, sShapeName);
                        sID = thisShape.ID;
                        if (sShapeDescription.Length > 0) thisShape.Description = sShapeDescription;
                        // A styleUrl read before the geometry start is applied now, because there
                        // was no shape to give it to then.
                        if (sThisStyleURL.Length > 0)
                            thisShape.AddStyle(sThisStyleURL, myStyles, myStyleMap);
                        bLine = true;
                    }
                    break;
                case "linestyle":
                    if (bStyle)
                    {
                        bLineStyle = true;
                    }
                    break;
                case "liststyle":
                    if (bStyle)
                    {
                        bListStyle = true;
                    }
                    break;
                case "lookat":
                    bLookAt = true;
                    break;
                case "multigeometry":
                    if (bPlaceMarker)
                    {
                        // Inside a MultiGeometry, each child geometry start creates thisShape as
                        // usual, and the child is moved into this container when its end tag
                        // comes.
                        thisMultiShape = new KMLMultiGeometry(sID, sShapeName);
                        sID = thisMultiShape.ID;
                        if (sShapeDescription.Length > 0) thisMultiShape.Description = sShapeDescription;
                        if (sThisStyleURL.Length > 0)
                            thisMultiShape.AddStyle(sThisStyleURL, myStyles, myStyleMap);
                        bMultiGeometry = true;
                    }
                    break;
                case "networklink":
                    sItemURL = "";
                    bNetworkLink = true;
                    break;
                case "placemark":
                    bPlaceMarker = true;
                    try
                    {
                        // GetAttribute gives null when there is no id attribute, and the geometry
                        // constructor then receives null.
                        sID = myReader.GetAttribute("id");
                    }
                    catch
                    {
                        sID = ""; // no id
                    }
                    // Per-placemark values are cleared so nothing carries over from the previous
                    // placemark.
                    sShapeName = "";
                    sShapeDescription = "";
                    sThisStyleURL = "";
                    thisShape = null;
                    thisStyle = null;
                    break;
                case "point":
                    if (bPlaceMarker)
                    {
                        thisShape = new KMLPoint(sID, sShapeName);
                        sID = thisShape.ID;
                        if (sShapeDescription.Length > 0) thisShape.Description = sShapeDescription;
                        if (sThisStyleURL.Length > 0)
                            thisShape.AddStyle(sThisStyleURL, myStyles, myStyleMap);
                        bPoint = true;
                    }
                    break;
                case "polygon":
                    if (bPlaceMarker)
                    {
                        thisShape = new KMLPolygon(sID, sShapeName);
                        sID = thisShape.ID;
                        if (sShapeDescription.Length > 0) thisShape.Description = sShapeDescription;
                        if (sThisStyleURL.Length > 0)
                            thisShape.AddStyle(sThisStyleURL, myStyles, myStyleMap);
                        bPolygon = true;
                    }
                    break;
                case "polystyle":
                    if (bStyle)
                    {
                        bPolyStyle = true;
                    }
                    break;
                case "style":
                    // The id may be absent; NullName is checked at the Style end before the style
                    // is stored by name.
                    thisStyle = new KMLStyle(myReader.GetAttribute("id"));
                    bStyle = true;
                    break;
                case "stylemap":
                    // A missing id becomes an empty string, which keeps the StyleMap from being
                    // stored when it ends.
                    sStyleMapName = (myReader.GetAttribute("id") ?? "").Trim();
                    sStyleMapURL = "";
                    bStyleMap = true;
                    bStyleMapNormal = false;
                    break;
                case "styleurl":
                    sThisStyleURL = "";
                    break;
                default:
                    break;
            }
            // Clearing here gives an element that has no text an empty value when its end is
            // handled.
            sThisValue = "";
        }

        /// <summary>
        /// Process a found element node ending
        /// </summary>
        private void ProcessEndElement()
        {
            // Runs for real end tags, for empty elements and right after text content, with
            // sThisValue holding the element's text. For <name>A</name> the text case reads "A"
            // and calls this with the reader on </name>.
            string sName = myReader.Name.ToLower();
            switch (sName)
            {
                case "altitude":
                    if (bReadingCamera)
                    {
                        _camAltitude = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "altitudemode":
                    if (bPoint || bLine || bPolygon)
                    {
                        // Geometry values apply only while a point, line or polygon is open, that
                        // is, after its start tag has created thisShape.
                        thisShape.AltitudeMode = KMLShape.AltitudeModeFromString(sThisValue);
                    }
                    break;
                case "balloonstyle":
                    bBalloonStyle = false;
                    break;
                case "bgcolor":
                    // A balloon bgColor is checked before a list bgColor; the two flags are
                    // cleared at their own end tags, so only one is normally set.
                    if (bBalloonStyle)
                    {
                        thisStyle.Balloon.ColorBG = ColorFromGoogleHex(sThisValue);
                    }
                    else if (bListStyle)
                    {
                        thisStyle.List.ColorBG = ColorFromGoogleHex(sThisValue);
                    }
                    break;
                case "camera":
                    bReadingCamera = false;
                    break;
                case "color":
                    // The same color element is routed by the open sub-style, checked in the order
                    // icon, label, line, poly.
                    if (bIconStyle)
                    {
                        thisStyle.Icon.ColorIcon = ColorFromGoogleHex(sThisValue);
                    }
                    else if (bLabelStyle)
                    {
                        thisStyle.Label.ColorLabel = ColorFromGoogleHex(sThisValue);
                    }
                    else if (bLineStyle)
                    {
                        thisStyle.Line.ColorLine = ColorFromGoogleHex(sThisValue);
                    }
                    else if (bPolyStyle)
                    {
                        thisStyle.Poly.ColorPoly = ColorFromGoogleHex(sThisValue);
                    }
                    break;
                case "colormode":
                    if (bIconStyle)
                    {
                        thisStyle.Icon.ColMode = KMLStyle.ColorModeFromString(sThisValue);
                    }
                    else if (bLabelStyle)
                    {
                        thisStyle.Label.ColMode = KMLStyle.ColorModeFromString(sThisValue);
                    }
                    else if (bLineStyle)
                    {
                        thisStyle.Line.ColMode = KMLStyle.ColorModeFromString(sThisValue);
                    }
                    else if (bPolyStyle)
                    {
                        thisStyle.Poly.ColMode = KMLStyle.ColorModeFromString(sThisValue);
                    }
                    break;
                case "coordinates":
                    // Point and line coordinates go straight to the shape. Polygon coordinates sit
                    // inside a LinearRing within a boundary element, so they are buffered and
                    // handed over when the boundary ends.
                    if (bPoint || bLine)
                    {
                        thisShape.AddCoordinates(sThisValue);
                    }
                    else if (bLinearRing)
                    {
                        sRingCoordinates = sThisValue.Trim();
                    }
                    break;
                case "description":
                    if (bPlaceMarker)
                    {
                        // attach this to anything that has a placemark - this value overrides the inner descriptor
                        sShapeDescription = sThisValue;
                        // A description read after the geometry start replaces the one given to
                        // the shape when it was created.
                        if (thisShape != null) { thisShape.Description = sShapeDescription; }
                    }
                    break;
                case "displaymode":
                    if (bBalloonStyle)
                    {
                        thisStyle.Balloon.DisplayMode = KMLStyle.DisplayModeFromString(sThisValue);
                    }
                    break;
                case "extrude":
                    if (bPoint || bLine || bPolygon)
                    {
                        thisShape.Extrude = StringToBoolean(sThisValue);
                    }
                    break;
                case "fill":
                    if (bPolyStyle)
                    {
                        thisStyle.Poly.Fill = StringToBoolean(sThisValue);
                    }
                    break;
                case "heading":
                    if (bReadingCamera || bLookAt)
                    {
                        // Inside a Camera or LookAt the heading is a view heading; otherwise,
                        // inside an IconStyle, it rotates the icon.
                        _camHeading = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    else if (bIconStyle)
                    {
                        thisStyle.Icon.Heading = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "href":
                    // An icon href is checked first, then an ItemIcon href, then a NetworkLink
                    // href.
                    if (bIconStyle)
                    {
                        thisStyle.Icon.Icon = sThisValue;
                    }
                    else if (bItemIcon)
                    {
                        sItemURL = sThisValue;
                    }
                    else if (bNetworkLink)
                    {
                        sItemURL = sThisValue;
                    }
                    break;
                case "iconstyle":
                    bIconStyle = false;
                    break;
                case "innerboundaryis":
                    // An empty ring is skipped; the buffer is cleared after use so the next ring
                    // starts empty.
                    if (bPolygon && (sRingCoordinates.Length > 0))
                    {
                        (thisShape as KMLPolygon).AddInnerCoordinates(sRingCoordinates);
                        sRingCoordinates = "";
                    }
                    break;
                case "itemicon":
                    if (bItemIcon && (sItemURL.Length > 0))
                    {
                        // Every state token maps to the same URL: state "open closed" with one
                        // href gives two item icons. Empty tokens from repeated separators are
                        // skipped.
                        string[] sArray = sItemIconState.Split(space_delimiters);
                        foreach (string sState in sArray)
                        {
                            if (sState.Length > 0)
                            {
                                ItemIconTypeEnum ii = KMLStyle.ItemIconTypeFromString(sState);
                                thisStyle.List.SetItemIcon(ii, sItemURL);
                            }
                        }
                    }
                    // Cleared even when no href was found, so a later href is not taken as an item
                    // icon.
                    bItemIcon = false;
                    break;
                case "key":
                    if (bStyleMap)
                    {
                        // Only the "normal" key enables the styleUrl that follows it in the pair;
                        // any other key, such as "highlight", leaves it ignored.
                        if (sThisValue.Trim().ToLower() == "normal")
                        {
                            bStyleMapNormal = true;
                        }
                    }
                    break;
                case "kml":
                    break;
                case "labelstyle":
                    bLabelStyle = false;
                    break;
                case "latitude":
                    if (bReadingCamera || bLookAt)
                    {
                        _camLatitude = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "linestring":
                    // Inside a MultiGeometry a valid line is added to the container and thisShape
                    // is cleared for the next child; outside one, thisShape stays so the Placemark
                    // end can store it.
                    if (bMultiGeometry)
                    {
                        if (thisShape != null)
                        {
                            if (thisShape.Valid)
                            {
                                thisMultiShape.Shapes.Add(thisShape);
                            }
                            thisShape = null;
                        }
                        bLine = false;
                    }
                    else if (bPlaceMarker)
                    {
                        bLine = false;
                    }
                    break;
                case "linestyle":
                    bLineStyle = false;
                    break;
                case "listitemtype":
                    if (bListStyle)
                    {
                        thisStyle.List.ListType = KMLStyle.ListItemTypeFromString(sThisValue);
                    }
                    break;
                case "liststyle":
                    bListStyle = false;
                    break;
                case "longitude":
                    if (bReadingCamera || bLookAt)
                    {
                        _camLongitude = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "lookat":
                    bLookAt = false;
                    break;
                case "multigeometry":
                    break;
                case "name":
                    if (bPlaceMarker)
                    {
                        // The shape is rebuilt with its copy constructor to carry the new name; a
                        // MultiGeometry container is not renamed here.
                        sShapeName = sThisValue;
                        if (thisShape != null)
                        {
                            if (thisShape is KMLPoint)
                            {
                                thisShape = new KMLPoint(thisShape as KMLPoint, sShapeName);
                            }
                            else if (thisShape is KMLLine)
                            {
                                thisShape = new KMLLine(thisShape as KMLLine, sShapeName);
                            }
                            else if (thisShape is KMLPolygon)
                            {
                                thisShape = new KMLPolygon(thisShape as KMLPolygon, sShapeName);
                            }
                        }
                    }
                    break;
                case "networklink":
                    // The href is queued once; slURLsSeen compares exact strings, so the same file
                    // written in two different ways is read twice.
                    if (bNetworkLink && (sItemURL.Length > 0))
                    {
                        // queue this up, unless it has been read or queued already
                        if (!slURLsSeen.Contains(sItemURL))
                        {
                            slURLsSeen.Add(sItemURL);
                            sqListOfURLs.Enqueue(sItemURL);
                        }
                        bNetworkLink = false;
                    }
                    break;
                case "outerboundaryis":
                    // The outer ring's coordinates become the polygon's main coordinates.
                    if (bPolygon && (sRingCoordinates.Length > 0))
                    {
                        (thisShape as KMLPolygon).AddCoordinates(sRingCoordinates);
                        sRingCoordinates = "";
                    }
                    break;
                case "outline":
                    if (bPolyStyle)
                    {
                        thisStyle.Poly.Outline = StringToBoolean(sThisValue);
                    }
                    break;
                case "pair":
                    // Each Pair end resets the normal flag, so a later pair's styleUrl is not
                    // taken as the normal one.
                    bStyleMapNormal = false;
                    break;
                case "placemark":
                    // A MultiGeometry container is stored without a validity check, while a single
                    // geometry must report Valid; in both cases an ID already in the table keeps
                    // its first shape.
                    if (bMultiGeometry)
                    {
                        if (thisMultiShape != null)
                        {
                            if (!myShapes.ContainsKey(sID))
                            {
                                myShapes.Add(sID, thisMultiShape);
                            }
                            thisMultiShape = null;
                        }
                        bMultiGeometry = false;
                    }
                    else
                    {
                        if (thisShape != null)
                        {
                            if (thisShape.Valid && (!myShapes.ContainsKey(sID)))
                            {
                                myShapes.Add(sID, thisShape);
                            }
                            thisShape = null;
                        }
                    }
                    break;
                case "point":
                    if (bMultiGeometry)
                    {
                        if (thisShape != null)
                        {
                            if (thisShape.Valid)
                            {
                                thisMultiShape.Shapes.Add(thisShape);
                            }
                            thisShape = null;
                        }
                        bPoint = false;
                    }
                    else if (bPlaceMarker)
                    {
                        bPoint = false;
                    }
                    break;
                case "polygon":
                    if (bMultiGeometry)
                    {
                        if (thisShape != null)
                        {
                            if (thisShape.Valid)
                            {
                                thisMultiShape.Shapes.Add(thisShape);
                            }
                            thisShape = null;
                        }
                        bPolygon = false;
                    }
                    else if (bPlaceMarker)
                    {
                        bPolygon = false;
                    }
                    break;
                case "polystyle":
                    bPolyStyle = false;
                    break;
                case "range":
                    if (bLookAt)
                    {
                        // A LookAt range is stored as the camera altitude.
                        _camAltitude = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "roll":
                    if (bReadingCamera || bLookAt)
                    {
                        _camRoll = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "scale":
                    if (bIconStyle)
                    {
                        thisStyle.Icon.Scale= Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    else if (bLabelStyle)
                    {
                        thisStyle.Label.Scale = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "state":
                    if (bItemIcon)
                    {
                        sItemIconState = sThisValue;
                    }
                    break;
                case "style":
                    if (thisStyle != null)
                    {
                        // Named styles are stored under their id, and the first one with a given
                        // id wins. A Style inside a placemark whose geometry already exists is
                        // also merged into that shape.
                        if ((!thisStyle.NullName) && (!myStyles.ContainsKey(thisStyle.Name)))
                        {
                            myStyles.Add(thisStyle.Name, thisStyle);
                        }
                        if (bPlaceMarker && (thisShape != null))
                        {
                            thisShape.MergeStyle(thisStyle);
                        }
                    }
                    bStyle = false;
                    break;
                case "stylemap":
                    // The StyleMap is stored only when it has an id and a normal styleUrl, and the
                    // first map with a given id wins.
                    if (bStyleMap && (sStyleMapURL.Length > 0) && (sStyleMapName.Length > 0) && (!myStyleMap.ContainsKey(sStyleMapName)))
                    {
                        myStyleMap.Add(sStyleMapName, sStyleMapURL);
                    }
                    bStyleMap = false;
                    break;
                case "styleurl":
                    if (bStyleMap)
                    {
                        // Within a StyleMap, only the styleUrl of the normal pair is kept.
                        if (bStyleMapNormal)
                        {
                            sStyleMapURL = sThisValue.Trim();
                        }
                    }
                    else if (bPlaceMarker)
                    {
                        if (thisShape != null)
                        {
                            // Once a geometry exists the style is applied at once; before that it
                            // is held in sThisStyleURL for the geometry start.
                            thisShape.AddStyle(sThisValue, myStyles, myStyleMap);
                        }
                        else
                        {
                            sThisStyleURL = sThisValue.Trim();
                        }
                    }
                    break;
                case "tessellate":
                    // A line is checked before a polygon; the value is applied through a cast to
                    // the open geometry's type.
                    if (bLine)
                    {
                        (thisShape as KMLLine).Tessellate = StringToBoolean(sThisValue);
                    }
                    else if (bPolygon)
                    {
                        (thisShape as KMLPolygon).Tessellate = StringToBoolean(sThisValue);
                    }
                    break;
                case "text":
                    if (bBalloonStyle)
                    {
                        thisStyle.Balloon.Text = sThisValue;
                    }
                    break;
                case "textcolor":
                    if (bBalloonStyle)
                    {
                        thisStyle.Balloon.ColorText = ColorFromGoogleHex(sThisValue);
                    }
                    break;
                case "tilt":
                    if (bReadingCamera || bLookAt)
                    {
                        _camTilt = Convert.ToDouble(sThisValue, nfiProvider);
                    }
                    break;
                case "width":
                    if (bLineStyle)
                    {
                        // Width text that cannot be parsed falls back to 1.
                        double fw = 1;
                        try 
	                    {	        
		                   fw = Convert.ToDouble(sThisValue, nfiProvider);
	                    }
	                    catch
	                    {
                            fw = 1;
	                    }
                        // The width is clamped to 0..100: "150" becomes 100 and "-3" becomes 0.
                        if (fw < 0) fw = 0;
                        if (fw > 100) fw = 100;
                        // Convert.ToUInt32 rounds to the nearest whole number, with halves going
                        // to the even one: 3.7 becomes 4 and 2.5 becomes 2.
                        thisStyle.Line.Width = Convert.ToUInt32(fw);
                    }
                    break;
                default:
                    break;
            }
            // Clearing the value means a later end tag with no text of its own, such as </Style>,
            // cannot reuse this text.
            sThisValue = "";
        }

         #endregion
    }
}
