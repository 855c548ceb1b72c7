/*
 * Writes a KML document through an XmlWriter. CreateFile opens the file and the kml and Document
 * elements, callers then add cameras, styles and Placemarks (point, line or polygon), and
 * CloseFile ends both elements and closes the file. Styles are kept in a hashtable keyed by name.
 * A style registered before CreateFile is held until the file opens, while one registered while
 * the file is open is written at once. Every write method except AddStyle uses myWriter directly,
 * so it must run between CreateFile and CloseFile. Shape ids and camera ids come from counters
 * kept on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections; // for hashtable
using System.Xml; // for XmlWriter

namespace KMLLib {
    public class KMLExporter :ExportInterface{
        /// <summary>
        /// Open writer between CreateFile and CloseFile, null otherwise; AddStyle and CloseFile
        /// test it to tell the two states apart.
        /// </summary>
        private XmlWriter myWriter;
        /// <summary>
        /// Camera id counter, reset by each CreateFile so camera ids restart at camera1 in every
        /// file.
        /// </summary>
        private int nCameras;
        /// <summary>
        /// Counter for generated Placemark ids; only the constructor zeroes it, so ids keep rising
        /// across several files written by the same exporter.
        /// </summary>
        private int nShapeCounter;
        /// <summary>
        /// Registered styles keyed by KMLStyle.Name; entries survive CloseFile, so a later
        /// CreateFile writes them all again at the head of the new Document.
        /// </summary>
        private Hashtable myStyles;

        public KMLExporter() {
            nShapeCounter = 0;
            myStyles = new Hashtable();
            myWriter = null;
        }
        /// <summary>
        /// Element order in the file follows call order: the kml root, Document, then every style
        /// already registered, then whatever the caller writes next.
        /// </summary>
        public void CreateFile(string fname, bool bFragment) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "  ";
            // With CloseOutput set, closing the writer in CloseFile also closes the file stream it
            // opened.
            settings.CloseOutput = true;
            settings.Encoding = Encoding.UTF8;
            settings.NewLineOnAttributes = true;
            // XmlWriter.Create on a path replaces any existing file of that name.
            myWriter = XmlWriter.Create(fname, settings);
            myWriter.WriteStartDocument();
            // Document is left open here so all later styles, cameras and Placemarks are written
            // inside it until CloseFile ends it.
            myWriter.WriteStartElement("kml", "http://earth.google.com/kml/2.2");
            myWriter.WriteStartElement("Document");
            nCameras = 0; // reset the camera labels
            // write any styles that were already inserted
            foreach (KMLStyle ky in myStyles.Values) {
                WriteStyle(ky);
            }
        }
        /// <summary>
        /// Ends Document, then kml, the reverse of the order CreateFile opened them; nulling
        /// myWriter afterwards makes a second call do nothing and makes AddStyle buffer styles
        /// again.
        /// </summary>
        public void CloseFile() {
            if (myWriter != null) {
                myWriter.WriteEndElement();
                myWriter.WriteEndElement();
                myWriter.WriteEndDocument();
                myWriter.Close();
                myWriter = null;
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Create a unique shape ID so everytime we load up more, they get unique ids
        /// </summary>
        /// <returns></returns>
        //---------------------------------------------------------------------
        private string CreateShapeId() { return "shape" + Convert.ToString(nShapeCounter = nShapeCounter+1); }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add an attribute to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteAttribute(string lbl, double val) {
            // InvariantCulture keeps a '.' decimal separator whatever the machine culture, e.g.
            // 0.5 is written "0.5" and never "0,5".
            myWriter.WriteAttributeString(lbl, Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture));
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a number entitty to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntity(string lbl, double val) {
            myWriter.WriteStartElement(lbl);
            // XmlWriter.WriteValue formats the double in XML Schema form, which is likewise
            // independent of the machine culture.
            myWriter.WriteValue(val);
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a number entity to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntity(string lbl, uint val) {
            myWriter.WriteStartElement(lbl);
            myWriter.WriteValue(val);
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a boolean entitty to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntity(string lbl, bool val) {
            myWriter.WriteStartElement(lbl);
            // Booleans go out as 1 or 0 rather than true or false, e.g. visibility true becomes
            // <visibility>1</visibility>.
            myWriter.WriteValue(val ? 1 : 0);
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a string entity to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntity(string lbl, string val) {
            myWriter.WriteStartElement(lbl);
            myWriter.WriteValue(val);
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a string entity to a writier form CDATA 
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntityCDATA(string lbl, string val) {
            myWriter.WriteStartElement(lbl);
            // CDATA keeps markup in the text, such as HTML in a description or balloon, unescaped
            // in the file.
            myWriter.WriteCData(val);
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add a color entity to a writer
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="val"></param>
        //---------------------------------------------------------------------
        private void WriteEntity(string lbl, System.Drawing.Color val) {
            myWriter.WriteStartElement(lbl);
            // KML colors are aabbggrr hex, so the channels are written alpha, blue, green, red,
            // two lowercase digits each; opaque red (A=255, R=255, G=0, B=0) becomes "ff0000ff".
            myWriter.WriteValue(val.A.ToString("x2") + val.B.ToString("x2") + val.G.ToString("x2") + val.R.ToString("x2"));
            myWriter.WriteEndElement();
        }
        public void AddStyle(KMLStyle style) {
            // Removing first lets Add succeed, since Hashtable.Add throws on a key already
            // present; the newer style replaces the older under the same name.
            if (myStyles.ContainsKey(style.Name)) // requires overwriting the style
                myStyles.Remove(style.Name);
            myStyles.Add(style.Name, style);
            // When the file is open the Style is written immediately at the writer's current
            // position; every write method here closes its own elements, so that position is
            // inside Document. A Style of the same name written earlier stays in the file as well.
            if (myWriter != null) { // already created, so write the style now, otherwise wait until the file is created and then write them...
                WriteStyle(style);
            }
        }
        /// <summary>
        /// Emits one Style element whose id is style.Name, with a sub-style block only for each
        /// part whose StyleSet flag is on; inside each block a value is written only when its own
        /// Set flag is on, so unset values are left out of the file. Needs an open writer.
        /// </summary>
        private void WriteStyle(KMLStyle style) {
            myWriter.WriteStartElement("Style");
            myWriter.WriteAttributeString("id", style.Name);
            if (style.Icon.StyleSet) {
                myWriter.WriteStartElement("IconStyle");
                if (style.Icon.ColorSet)
                    WriteEntity("color", style.Icon.ColorIcon);
                if (style.Icon.ColModeSet)
                    WriteEntity("colorMode", KMLStyle.ColorModeAsString(style.Icon.ColMode));
                if (style.Icon.ScaleSet)
                    WriteEntity("scale", style.Icon.Scale);
                if (style.Icon.HeadingSet)
                    WriteEntity("heading", style.Icon.Heading);
                if (style.Icon.IconSet) {
                    myWriter.WriteStartElement("Icon");
                    WriteEntity("href", style.Icon.Icon);
                    myWriter.WriteEndElement();
                }
                // The hot spot carries its position as x and y attributes and the unit of each
                // axis as xunits and yunits, not as child elements.
                if (style.Icon.HotSpotSet) {
                    myWriter.WriteStartElement("hotSpot");
                    WriteAttribute("x", style.Icon.HotSpot_X);
                    WriteAttribute("y", style.Icon.HotSpot_Y);
                    myWriter.WriteAttributeString("xunits", KMLStyle.HotSpotUnitsAsString(style.Icon.HotSpotUnits_X));
                    myWriter.WriteAttributeString("yunits", KMLStyle.HotSpotUnitsAsString(style.Icon.HotSpotUnits_Y));
                    myWriter.WriteEndElement();
                }
                myWriter.WriteEndElement();
            }
            if (style.Label.StyleSet) {
                myWriter.WriteStartElement("LabelStyle");
                if (style.Label.ColorSet)
                    WriteEntity("color", style.Label.ColorLabel);
                if (style.Label.ColModeSet)
                    WriteEntity("colorMode", KMLStyle.ColorModeAsString(style.Label.ColMode));
                if (style.Label.ScaleSet)
                    WriteEntity("scale", style.Label.Scale);
                myWriter.WriteEndElement();
            }
            if (style.Line.StyleSet) {
                myWriter.WriteStartElement("LineStyle");
                if (style.Line.ColorSet)
                    WriteEntity("color", style.Line.ColorLine);
                if (style.Line.ColModeSet)
                    WriteEntity("colorMode", KMLStyle.ColorModeAsString(style.Line.ColMode));
                if (style.Line.WidthSet)
                    WriteEntity("width", style.Line.Width);
                myWriter.WriteEndElement();
            }
            if (style.Poly.StyleSet) {
                myWriter.WriteStartElement("PolyStyle");
                if (style.Poly.ColorSet)
                    WriteEntity("color", style.Poly.ColorPoly);
                if (style.Poly.ColModeSet)
                    WriteEntity("colorMode", KMLStyle.ColorModeAsString(style.Poly.ColMode));
                if (style.Poly.FillSet)
                    WriteEntity("fill", style.Poly.Fill);
                if (style.Poly.OutlineSet)
                    WriteEntity("outline", style.Poly.Outline);
                myWriter.WriteEndElement();
            }
            if (style.Balloon.StyleSet) {
                myWriter.WriteStartElement("BalloonStyle");
                if (style.Balloon.ColorBGSet)
                    WriteEntity("bgColor", style.Balloon.ColorBG);
                if (style.Balloon.ColorTextSet)
                    WriteEntity("textColor", style.Balloon.ColorText);
                if (style.Balloon.DisplayModeSet)
                    WriteEntity("displayMode", KMLStyle.DisplayModeAsString(style.Balloon.DisplayMode));
                if (style.Balloon.TextSet)
                    WriteEntityCDATA("text", style.Balloon.Text);
                myWriter.WriteEndElement();
            }
            if (style.List.StyleSet) {
                myWriter.WriteStartElement("ListStyle");
                if (style.List.ColorBGSet)
                    WriteEntity("bgColor", style.List.ColorBG);
                if (style.List.ListTypeSet)
                    WriteEntity("listItemType", KMLStyle.ListItemTypeAsString(style.List.ListType));
                if (style.List.ItemIconSet) {
                    // One slot per ItemIconTypeEnum value; empty hrefs are skipped.
                    for (int i = 0; i < ListStyle.NUM_ITEMICON_TYPES; i++) {
                        string href = style.List.GetItemIcon((ItemIconTypeEnum)i);
                        if (href.Length > 0) {
                            myWriter.WriteStartElement("ItemIcon");
                            WriteEntity("state", KMLStyle.ItemIconTypeAsString((ItemIconTypeEnum)i));
                            WriteEntity("href", href);
                            myWriter.WriteEndElement();
                        }
                    }
                }
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Set the camera parameter to just be over the origin at 1000 meters
        /// </summary>
        //---------------------------------------------------------------------
        public void SetCamera(double lat, double lng) {
            SetCamera(lat, lng, 1000.0, 0.0, 0.0, 0.0);
        }
        public void SetCamera(double lat, double lng, double alt) {
            SetCamera(lat, lng, alt, 0.0, 0.0, 0.0);
        }
        /// <summary>
        /// Writes a Camera at the writer's current position with longitude before latitude,
        /// although the parameters take latitude first. The pre-increment makes the first camera in
        /// a file camera1. altitudeMode is always absolute, so alt is taken against sea level, not
        /// terrain.
        /// </summary>
        public void SetCamera(double lat, double lng, double alt, double heading, double tilt, double roll) {
            myWriter.WriteStartElement("Camera");
            myWriter.WriteAttributeString("id", "camera" + (++nCameras).ToString());
            WriteEntity("longitude", lng);
            WriteEntity("latitude", lat);
            WriteEntity("altitude", alt);
            WriteEntity("heading", heading);
            WriteEntity("tilt", tilt);
            WriteEntity("roll", roll);
            WriteEntity("altitudeMode", "absolute");
            myWriter.WriteEndElement();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Method that will insert a point with the specified name, coordinates, description and style
        /// </summary>
        /// <param name="id">Unique ID of the Placemark element</param>
        /// <param name="cd">Position of the point</param>
        /// <param name="name">Name of the point</param>
        /// <param name="style">Style of mark to display the point as</param>
        /// <param name="desc">Description of the point</param>
        /// <param name="amode">Altitude mode - 0 = CLAMPTOGROUND, 1 = RelativeToGround, 2 = ABSOLUTE</param>
        /// <param name="extrude">Extrude the point from the earth's surface.</param>
        //---------------------------------------------------------------------
        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc,AltitudeModeEnum amode, bool extrude) {
            // Only the name is checked, so a different KMLStyle object under a name already
            // registered is neither written nor swapped in; a new style is written through
            // AddStyle before the Placemark starts, which keeps the Style element outside it.
            if (style != null && !myStyles.ContainsKey(style.Name)) // style should be in the hashtable
                AddStyle(style);
            myWriter.WriteStartElement("Placemark");
            // An empty id gets a generated one such as shape1, shape2; id and desc must not be
            // null, since their Length is read.
            if (id.Length > 0)
                myWriter.WriteAttributeString("id", id);
            else
                myWriter.WriteAttributeString("id", CreateShapeId());
            WriteEntity("name", name);
            // Every Placemark is written visible and collapsed.
            WriteEntity("visibility", true);
            WriteEntity("open", false);
            if (desc.Length > 0)
                WriteEntityCDATA("description", desc);
            // The styleUrl "#name" refers to the Style element whose id attribute is that name.
            if (style != null)
                WriteEntity("styleUrl", "#" + style.Name);
            myWriter.WriteStartElement("Point");
            WriteEntity("extrude", extrude);
            WriteEntity("altitudeMode", KMLShape.AltitudeModeToString(amode));
            // KMLCoord.ToString gives "lng,lat", or "lng,lat,alt" when the altitude was set,
            // always with '.' as decimal separator.
            WriteEntity("coordinates", cd.ToString());
            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
        }
        /// <summary>
        /// The short overloads here and for lines and polygons pass no description, ClampToGround,
        /// no extrusion and, for lines and polygons, no tessellation.
        /// </summary>
        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style) {
            WritePoint(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false);
        }
        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc) {
            WritePoint(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false);
        }
        /// <summary>
        /// Same Placemark header as WritePoint, with a LineString body that also carries the
        /// tessellate flag.
        /// </summary>
        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate) {
            if (style != null && !myStyles.ContainsKey(style.Name)) // style should be in the hashtable
                AddStyle(style);
            myWriter.WriteStartElement("Placemark");
            if (id.Length > 0)
                myWriter.WriteAttributeString("id", id);
            else
                myWriter.WriteAttributeString("id", CreateShapeId());
            WriteEntity("name", name);
            WriteEntity("visibility", true);
            WriteEntity("open", false);
            if (desc.Length > 0)
                WriteEntityCDATA("description", desc);
            if (style != null)
                WriteEntity("styleUrl", "#" + style.Name);
            myWriter.WriteStartElement("LineString");
            WriteEntity("extrude", extrude);
            WriteEntity("tessellate", tessellate);
            WriteEntity("altitudeMode", KMLShape.AltitudeModeToString(amode));
            // Coordinates are joined by single spaces, e.g. two points give "1,2 3,4"; an empty
            // array writes an empty coordinates element.
            WriteEntity("coordinates", KMLCoord.ArrayToString(cd) );
            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
        }
        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style) {
            WriteLine(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false, false);
        }
        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc) {
            WriteLine(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false, false);
        }
        /// <summary>
        /// Only an outer boundary is written: the points become a single LinearRing.
        /// </summary>
        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate) {
            if (style != null && !myStyles.ContainsKey(style.Name)) // style should be in the hashtable
                AddStyle(style);
            myWriter.WriteStartElement("Placemark");
            if (id.Length > 0)
                myWriter.WriteAttributeString("id", id);
            else
                myWriter.WriteAttributeString("id", CreateShapeId());
            WriteEntity("name", name);
            WriteEntity("visibility", true);
            WriteEntity("open", false);
            if (desc.Length > 0)
                WriteEntityCDATA("description", desc);
            if (style != null)
                WriteEntity("styleUrl", "#" + style.Name);
            myWriter.WriteStartElement("Polygon");
            WriteEntity("extrude", extrude);
            WriteEntity("tessellate", tessellate);
            WriteEntity("altitudeMode", KMLShape.AltitudeModeToString(amode));
            myWriter.WriteStartElement("outerBoundaryIs");
            myWriter.WriteStartElement("LinearRing"); ;
            // ArrayToRingString closes the ring: for points A, B, C where C is not Equal to A
            // (within 0.00001 on each axis and the same AltitudeSet) it writes "A B C A"; if the
            // last point already equals the first, nothing is appended.
            WriteEntity("coordinates", KMLCoord.ArrayToRingString(cd));
            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
            // The four ends close LinearRing, outerBoundaryIs, Polygon and Placemark, in that
            // order.
            myWriter.WriteEndElement();
        }
        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style) {
            WritePolygon(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false, false);
        }
        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc) {
            WritePolygon(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false, false);
        }

    }
}
