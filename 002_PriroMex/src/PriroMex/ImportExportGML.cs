/*
 * Reads and writes map shapes and pushpins as GML-style XML, using an mpss prefix alongside gml.
 * Import walks the file with a forward-only reader. While inside an mpss:Shape or mpss:Pin element
 * it collects an ID, colours and coordinate text, and it creates the map object when that
 * element's end tag arrives. Export writes the shapes held in a name-keyed table, while
 * ExportAllShapes walks every shape on a map, takes colours from the table when a name matches,
 * and can append pushpins. The map must be assigned through Map before Import or Export, since
 * both use it to convert between coordinates and map locations; on both sides a negative colour
 * means that line or fill is hidden.
 */
namespace PriroMex 
{
    using System;
    using System.Globalization;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using MapPoint = Interop.MapPoint;

    class ImportExportGML : IImportExport
    {
        static CultureInfo ciFormat = new CultureInfo("en-US");
        private MapPoint.Map     thisMap;
        /// <summary>
        /// Counts the shapes created by the current Import call; it is reset to zero at the start
        /// of each call and shown on the progress form.
        /// </summary>
        private int numShapesRead;
        /// <summary>
        /// Holds the import progress form only while Import runs; the finally block stops it and
        /// sets this back to null.
        /// </summary>
        private ImportExportProgressForm myProgressForm = null;
        /// <summary>
        /// Supplies the ExportCloseAllShapes choice between line strings and polygons, and is
        /// handed on to MPShape.DigitizeMPPoints.
        /// </summary>
        private ParameterModel myPM = null;

        /// <summary>
        /// Used for every coordinate parse in Import, so a dot is read as the decimal point
        /// whatever the machine's culture is.
        /// </summary>
        NumberFormatInfo nfiProvider = new NumberFormatInfo();

        public ImportExportGML ( ParameterModel pm )
        {
            myPM = pm;
            // Natural GPS is stored in format 6.78967898, but with thousand-delimiters
            nfiProvider.NumberDecimalSeparator = ".";
            nfiProvider.NumberGroupSeparator = ",";
            nfiProvider.NumberGroupSizes = new int[]{3};
        }

        public MapPoint.Map Map
        {
            // The setter is the only way to set thisMap. Import calls GetLocation on it and Export
            // digitizes against it, so it must be set before either runs.
            set { thisMap = value; }
        }

        public string FormatName
        {
            get { return " the GML file format"; }
        }

        public bool CanImport()
        {
            return true;
        }
		
        public bool CanExport()
        {
            return true;
        }

        public void Import(string sFile)
        {      
            //Load the file
            XmlTextReader reader = new XmlTextReader(sFile);

            // These are declared once for the whole file and are not reset for each shape, so a
            // shape with no colour elements of its own takes the values read last.
            int iLineColor = 0, iFillColor = 0;

            // Holds the coordinate text of the current shape; it is cleared when an mpss:Shape
            // element starts and parsed when that element ends.
            string sCoordsConcat = "";
            string sShapeID = "";
            string sPushpinData = "";
            string sDescription = "";
            bool bPolyline = false;

            numShapesRead = 0;
            myProgressForm = new ImportExportProgressForm(20);
            try
            {
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file refers to.
                reader.XmlResolver = null;

                // The loop also ends when the user cancels through the progress form; shapes
                // already added to the map stay there.
                while (reader.Read() && !myProgressForm.Stopped())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            // Names are lower-cased so that the mixed-case tags written by Export,
                            // such as mpss:Shape or mpss:lineColor, match these literal strings;
                            // the prefixes must be exactly gml and mpss.
                            string sElementName = reader.Name.ToLower();

                            if (sElementName == "mpss:shape")
                            {
                                //Each shape has our ID, stored in gml:id which is within Shape/@MapProperties
                              sShapeID = reader.GetAttribute("gml:id");
                              sCoordsConcat = "";
                              bPolyline = false;
                            }
                            else if (sElementName == "mpss:pin")
                            {
                              // Each pin has one ID in gml:id
                              sShapeID = reader.GetAttribute("gml:id");
                              sPushpinData = "";
                              sDescription = "";
                            }
                            else if (sElementName == "gml:polygon")
                            {
                              // Whichever of gml:Polygon or gml:LineString comes last inside a
                              // shape decides how it is built, and a shape with neither is treated
                              // as a polygon.
                              bPolyline = false;
                            }
                            else if (sElementName == "gml:linestring")
                            {
                              bPolyline = true;
                            }
                            else if (sElementName == "mpss:description")
                            {

                                // ReadString returns the element's text content and moves the
                                // reader to the end of that text.
                                sDescription = reader.ReadString();
                            }
                            else if (sElementName == "mpss:linecolor")
                            {
                              // Convert.ToInt32 throws on non-numeric text, which abandons the
                              // rest of the import through the finally block.
                              iLineColor = Convert.ToInt32(reader.ReadString());
                            }
                            else if (sElementName == "mpss:fillcolor")
                            {
                              iFillColor = Convert.ToInt32(reader.ReadString());
                            }
                            else if (sElementName == "gml:coordinates")
                            {
                              // Each gml:coordinates block is appended after a space, so several
                              // blocks inside one shape join into a single list of pairs.
                              sCoordsConcat += " " + reader.ReadString();
                            }
                            else if (sElementName == "gml:pos")
                            {
                              sPushpinData = reader.ReadString();
                            }
                            break;
                        case XmlNodeType.EndElement: //Display the end of the element.
                          {
                            string sEndElementName = reader.Name.ToLower();
                            if (sEndElementName == "mpss:shape")
                            {
                              // Grab each Longitude,Latitude (ie X,Y) pair
                              ArrayList MPCoordsList = new ArrayList();
                              // For example, " 1.5,2.5  3,4" trims and splits into "1.5,2.5", ""
                              // and "3,4". The empty entry splits on the comma into one piece and
                              // is dropped by the length check below, leaving two coordinates.
                              string[] sCoordsList = sCoordsConcat.Trim().Split(' ');
                              foreach (string sCoords in sCoordsList)
                              {
                                string[] sCoord = sCoords.Split(',');

                                if (sCoord.Length >= 2) {
                                  MPCoord MPCoord = new MPCoord(
                                    Convert.ToDouble(sCoord[0],nfiProvider),
                                    Convert.ToDouble(sCoord[1],nfiProvider));
                                  MPCoordsList.Add(MPCoord);
                                }
                              }

                              // Ensure the shape would be drawable - at least 3 points
                              if ((bPolyline && MPCoordsList.Count >= 2) || (!bPolyline && MPCoordsList.Count >= 3))
                              {
                                // A polygon gets one extra slot that repeats the first location.
                                // Three coordinates therefore give four locations, and the last
                                // equals the first.
                                MapPoint.Location[] mpLocArray = new MapPoint.Location[bPolyline ? MPCoordsList.Count : MPCoordsList.Count + 1];
                                //Populate with MP Location objects, correcting the coords from (y,x) to (x,y)
                                //MPCoord Class - (x,y) -> (latitude, longitude) -> (y, x)
                                int i = 0;
                                foreach (MPCoord coord in MPCoordsList)
                                    mpLocArray[i++] = thisMap.GetLocation(coord.Latitude, coord.Longitude, 100);
                                //close the shape if polygon
                                if (!bPolyline)
                                    mpLocArray[MPCoordsList.Count] = mpLocArray[0];
                                         
                                // The result of CheckNameIsUnique, not the raw gml:id, becomes the
                                // shape's name.
                                sShapeID = ShapeController.NameFactory.CheckNameIsUnique(sShapeID);
                                // Polygons are also added as polylines; what makes one a polygon
                                // is the repeated first point and the fill settings that follow.
                                MapPoint.Shape pShape = thisMap.Shapes.AddPolyline(mpLocArray);
                                // Call this NAME not ID!
                                pShape.Name = sShapeID;
                                //Set colours - no colour means no visibility!
                                if (iLineColor >= 0)
                                  pShape.Line.ForeColor = iLineColor;
                                // A value of -1, which ExportAllShapes writes for a hidden line,
                                // leaves ForeColor unchanged and makes the line invisible.
                                pShape.Line.Visible = (iLineColor >= 0);
                                
                                if (bPolyline) {
                                  // Line strings are never filled, whatever fill colour was read.
                                  pShape.Fill.Visible = false;
                                } else {
                                  if (iFillColor >= 0)
                                    pShape.Fill.ForeColor = iFillColor;
                                  pShape.Fill.Visible = (iFillColor >= 0);
                                }

                                numShapesRead++;
                                myProgressForm.SetLabel("Number of shapes read: " + numShapesRead.ToString());
                              }
                            }
                            else if (sEndElementName == "mpss:pin")
                            {
                              // gml:pos holds comma-separated text as written by ExportAllShapes.
                              // With fewer than two parts, no pushpin is added.
                              string[] sPushpinCoords = sPushpinData.Split(',');
                              if (sPushpinCoords.Length >= 2) {

                                MPCoord MPPushpinCoord = new MPCoord(
                                  Convert.ToDouble(sPushpinCoords[0],nfiProvider),
                                  Convert.ToDouble(sPushpinCoords[1],nfiProvider));

                                MapPoint.Location mpPushpinLoc = thisMap.GetLocation(MPPushpinCoord.Latitude, MPPushpinCoord.Longitude, 100);
                                // Unlike shapes, the pin's ID is used as its name without passing
                                // through CheckNameIsUnique.
                                MapPoint.Pushpin mpPushpin = thisMap.AddPushpin(mpPushpinLoc, sShapeID);
                                mpPushpin.Note = sDescription;
                              }
                            }
                            break;
                          }
                    }
                }
            }
            finally
            {
              // Stop the Progress Form
              myProgressForm.Stop();
              if (reader != null)
                  reader.Close();
              myProgressForm.WaitUntilThreadHasStopped();
              myProgressForm = null;
            }
        }

        /// <summary>
        /// Writes one mpss:Shape per table value, digitizing against thisMap. The myMap argument is
        /// not read here.
        /// </summary>
        public void Export(string sFile, System.Collections.Hashtable myShapes, MapPoint.Map myMap)
        {
            // Create the progress form
            ImportExportByteProgressForm pf = new ImportExportByteProgressForm(false, "GML", myShapes.Count);

            // Constructing the writer with a file name creates the file or overwrites an existing
            // one.
            XmlTextWriter writer = new XmlTextWriter(sFile, Encoding.UTF8);

            writer.WriteStartDocument(); //utf-8

            // write a comment (ignored but useful for a human reader)
            writer.WriteComment("GML / MapPoint Shape File, created by PriroMex, http://www.shapetool.example");

            //Write the file header element
            writer.WriteStartElement("mpss:Mappoint");
            // Declares the gml and mpss prefixes that every element name written below relies on.
            writer.WriteAttributeString("xmlns", "gml", null, "http://www.opengis.net/gml");
            writer.WriteAttributeString("xmlns", "mpss", null, "http://www.shapetool.example/mpss mpss.xsd");

            //Write each shape
            ICollection iC = myShapes.Values;

            int iRow = 0;
            foreach (MPShape pShape in iC)
            {
                // Start Shape Element
                writer.WriteStartElement("mpss:Shape");
                // The shape name goes into gml:id, which Import reads back and uses as the shape's
                // name.
                writer.WriteAttributeString("gml:id", pShape.Name);
                writer.WriteElementString("mpss:lineColor", pShape.SavedLineColour.ToString());
                writer.WriteElementString("mpss:fillColor", pShape.SavedFillColour.ToString());

                // Write the mpss:Shape/gml:Extent/gml:Geometry
                pShape.Digitize(thisMap);
                // When the point list is null, only the ID and colours are written, and Import
                // later discards that shape because it has no coordinates.
                List<MPCoord> bnd = pShape.DigitizePointsOnly(thisMap);
                if (bnd != null)
                  {
                    writer.WriteStartElement("gml:extentOf");
                    // With ExportCloseAllShapes set, three nested elements are opened (Polygon,
                    // outerBoundaryIs, LinearRing) instead of one LineString. Import's check for
                    // gml:polygon or gml:linestring then decides whether the shape is closed and
                    // filled.
                    if (!myPM.ExportCloseAllShapes) {
                      writer.WriteStartElement("gml:LineString");
                    } else {
                      writer.WriteStartElement("gml:Polygon");
                      writer.WriteStartElement("gml:outerBoundaryIs");
                      writer.WriteStartElement("gml:LinearRing");
                    }
                  writer.WriteStartElement("gml:coordinates");

                  // MP coords then GML as just XML would, space-delimited, lat,lon [EPSG:4326]
                  foreach (MPCoord point in bnd)
                  {
                    // Each point is followed by a space; Import trims the text and drops empty
                    // entries, so the trailing space is harmless.
                    writer.WriteString(point.ToString() + " ");

                    // Cancelling here truncates the coordinate list, but the elements opened above
                    // are still closed below.
                    if (pf.Stopped()) break;
                  }

                
                // This closes gml:coordinates. The next two calls close LineString or LinearRing
                // and then extentOf or outerBoundaryIs. The extra pair closes Polygon and extentOf
                // only for the deeper polygon nesting.
                writer.WriteEndElement();    

                // End mpss:Shape/gml:Extent/gml:Geometry
                writer.WriteEndElement();
                writer.WriteEndElement();
                if (myPM.ExportCloseAllShapes) {
                  writer.WriteEndElement();
                  writer.WriteEndElement();
                }
                // Progress advances only for shapes that had geometry.
                pf.SetStatus(++iRow,0);
                }
                //close the Shape element
                writer.WriteEndElement();
                if (pf.Stopped()) break;
            }
            // The root element and the document end are written only when the export was not
            // cancelled.
            if (!pf.Stopped()) {
              pf.Stop();
              //close the file
              writer.WriteEndElement();
              writer.WriteEndDocument();
            }

            // Stop the Progress Form
            pf.Stop();
            writer.Close();

            pf.WaitUntilThreadHasStopped();
            pf = null;
        }
        
        /// <summary>
        /// Unlike Export, this walks every shape on the given map rather than the table, and it can
        /// also write pushpins from the map's datasets.
        /// </summary>
        public void ExportAllShapes(string sFile, System.Collections.Hashtable myShapes, MapPoint.Map myMap, bool bPushpins)
        {
            // Create the progress form
            ImportExportByteProgressForm pf = new ImportExportByteProgressForm(false, "GML", myMap.Shapes.Count);

            XmlTextWriter writer = new XmlTextWriter(sFile, Encoding.UTF8);

            writer.WriteStartDocument(); //utf-8

            // write a comment (ignored but useful for a human reader)
            writer.WriteComment("GML / MapPoint Shape File, created by PriroMex, http://www.shapetool.example");

            //Write the file header element
            writer.WriteStartElement("mpss:Mappoint");
            writer.WriteAttributeString("xmlns", "gml", null, "http://www.opengis.net/gml");
            writer.WriteAttributeString("xmlns", "mpss", null, "http://www.shapetool.example/mpss mpss.xsd");
            
            //Write each shape
            MapPoint.Shapes mpShapes = myMap.Shapes;
            int iRow = 0;
            foreach (MapPoint.Shape mpShape in mpShapes)
            {
                // A shape is skipped only when IsShapeUsable rejects it and it is not a line, so
                // lines are always written.
                if (!ShapeController.IsShapeUsable(mpShape) && mpShape.Type != MapPoint.GeoShapeType.geoLine) continue;
                string sName = mpShape.Name;

                // Pars up the color's to handle sync with table.
                bool bFillIsVisible;
                bool bLineIsVisible;
                int iLineCol;
                int iFillCol;
                // A table entry with the same name takes precedence over the shape's own
                // visibility and colours; a hidden line or fill is written as -1 either way.
                if(mpShape.Name != null && myShapes.ContainsKey(mpShape.Name))
                {
                    MPShape pShape = myShapes[mpShape.Name] as MPShape;
                    bFillIsVisible = pShape.SavedFillColour >= 0;
                    iFillCol = bFillIsVisible ? pShape.SavedFillColour : -1;
                    bLineIsVisible = pShape.SavedLineColour >=0;
                    iLineCol = bLineIsVisible ? pShape.SavedLineColour : -1;
                }
                else
                {
                    bFillIsVisible = mpShape.Fill.Visible;
                    iFillCol = bFillIsVisible ? mpShape.Fill.ForeColor : -1;
                    bLineIsVisible =  mpShape.Line.Visible;
                    iLineCol = bLineIsVisible ? mpShape.Line.ForeColor : -1;
                }

                // Shapes with a null or blank name are numbered in turn, so the first becomes SHP1
                // and the next SHP2; iRow counts only these shapes.
                if (mpShape.Name == null)
                    sName = "SHP" + Convert.ToString(++iRow);
                else {
                    sName = mpShape.Name.Trim();
                    if (sName.Length == 0) sName = "SHP" + Convert.ToString(++iRow);
                }

                // Start Shape Element
                writer.WriteStartElement("mpss:Shape");
                writer.WriteAttributeString("gml:id", sName);
                writer.WriteElementString("mpss:lineColor", iLineCol.ToString());
                writer.WriteElementString("mpss:fillColor", iFillCol.ToString());

                // Write the mpss:Shape/gml:Extent/gml:Geometry
                List<MPCoord> mpCoordsTemp = MPShape.DigitizeMPPoints(mpShape, myMap, myPM);
                // A null list writes the shape with colours only, which Import later skips.
                if (mpCoordsTemp != null)
                  {
                  writer.WriteStartElement("gml:extentOf");
                  if (!myPM.ExportCloseAllShapes) {
                    writer.WriteStartElement("gml:LineString");
                  } else {
                    writer.WriteStartElement("gml:Polygon");
                    writer.WriteStartElement("gml:outerBoundaryIs");
                    writer.WriteStartElement("gml:LinearRing");
                  }
                  writer.WriteStartElement("gml:coordinates");

                  // MP coords then GML as just XML would, space-delimited, lat,lon [EPSG:4326]
                  foreach (MPCoord point in mpCoordsTemp)
                  {
                    writer.WriteString(point.ToString() + " ");

                    if (pf.Stopped()) break;
                  }

                writer.WriteEndElement();    

                // End mpss:Shape/gml:Extent/gml:Geometry
                writer.WriteEndElement();
                writer.WriteEndElement();
                if (myPM.ExportCloseAllShapes) {
                  writer.WriteEndElement();
                  writer.WriteEndElement();
                }
                }
                //close the Shape element
                writer.WriteEndElement();
                if (pf.Stopped()) break;
                // Progress is reported only after the cancel check, so a cancelled shape is not
                // counted.
                pf.SetStatus(iRow,0);
            }

            // Write pushpin data as points
            if (bPushpins && !pf.Stopped()) {
              foreach (MapPoint.DataSet mpDataset in myMap.DataSets)
                {
                  if ((mpDataset.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypePushpin) ||
                      (mpDataset.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypeMultipleSymbol))
                    {
                      // Only pushpin and multiple-symbol datasets are read, and demographic ones
                      // among them are left out.
                      if (mpDataset.HowCreated != MapPoint.GeoDataSetHowCreated.geoDataSetDemographic)
                        {
                          MapPoint.Recordset mpDSRS = mpDataset.QueryAllRecords();
                          mpDSRS.MoveFirst();
                          while (!mpDSRS.EOF && !pf.Stopped())
                            {
                              // Only matched records carry a pushpin to write; MoveNext runs for
                              // every record so the loop always advances.
                              if (mpDSRS.IsMatched)
                                {
                                  MapPoint.Pushpin mpPushpin = mpDSRS.Pushpin;
                                  writer.WriteStartElement("mpss:Pin");
                                  writer.WriteAttributeString("gml:id", mpPushpin.Name);
                                  writer.WriteElementString("mpss:Description", mpPushpin.Note);
                                  writer.WriteStartElement("gml:Point");
                                  writer.WriteStartElement("gml:pos");
                                  // The location is converted through MPCoord, and its text form
                                  // is what Import later splits on a comma.
                                  MPCoord pinLoc = new MPCoord(mpPushpin.Location);
                                  writer.WriteString(pinLoc.ToString());
                                  writer.WriteEndElement();
                                  writer.WriteEndElement();
                                  writer.WriteEndElement();
                                }
                              mpDSRS.MoveNext();
                            }
                          mpDSRS = null;
                        }
                    }
                  if (pf.Stopped()) break;
                  System.GC.Collect();
                }
            }

            // Stop the Progress Form
            pf.Stop();

            //close the file
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();

            pf.WaitUntilThreadHasStopped();
            pf = null;
        }
    }
}
