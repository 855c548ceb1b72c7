/*
 * Moves shapes between a MapPoint map and KML-based files. Import reads a file through KMLImporter
 * and draws its points, lines, polygons and multi-geometries on the map set through Map, updating
 * a progress form that the user can stop. Export and ExportAllShapes pick a KML, Virtual Earth or
 * Google Maps exporter from the export type. They write one shared style for each distinct fill
 * and line look, then each shape, and ExportAllShapes can add the map's pushpins. Map must be set
 * before Import and before Export, which digitizes shapes against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Interop.MapPoint;
using MapPoint = Interop.MapPoint;
using KMLLib;
using OGRWrapper;

namespace PriroMex
{
    class ImportExportKML : IImportExport
    {
        /// <summary>
        /// This is the target map for drawing during Import and for digitizing in Export. It is
        /// only set through the Map property.
        /// </summary>
        private MapPoint.Map thisMap;
        /// <summary>
        /// This is the running count of drawn items that feeds the progress form. Drawn points,
        /// lines and polygons each add one, and skipped ones add nothing.
        /// </summary>
        private int numShapesRead;
         /// <summary>
         /// This holds the number of top-level shapes in the last parsed file.
         /// </summary>
         private int numShapes;
        /// <summary>
        /// This is the progress form of the import in progress. AddMultiGeometry also updates it,
        /// so it must exist whenever the Add helpers run.
        /// </summary>
        private ImportExportProgressForm myProgressForm;
        /// <summary>
        /// These settings drive export: the alpha fraction, whether shapes are closed, the HTML
        /// fragment flag and the Google Maps key.
        /// </summary>
        private ParameterModel myPM;
        /// <summary>
        /// This selects the exporter in Export and ExportAllShapes, and the one-argument
        /// constructor sets it to KML.
        /// </summary>
        private ExportType _type;

        #region constructor

        public ImportExportKML(ParameterModel pm)
        {
            myPM = pm;
            _type = ExportType.KML;
        }

        public ImportExportKML(ParameterModel pm, ExportType typ)
        {
            myPM = pm;
            _type = typ;
        }

        #endregion

        #region properties

        public MapPoint.Map Map
        {
            set
            {
                thisMap = value;
            }
        }

        public string FormatName
        {
            get
            {
                return " the KML (Keyhole) file format";
            }
        }

        #endregion

        #region public methods

        public bool CanImport()
        {
            return true;
        }


        public bool CanExport()
        {
            return true;
        }

        /// <summary>
        /// A file that cannot be opened, fails to parse or yields no shapes ends with a warning and
        /// draws nothing. Any exception while reading or drawing is shown to the user, leaving
        /// whatever was already drawn on the map.
        /// </summary>
        public void Import(string sFile)
        {
            ImportInterface import = new KMLImporter();

            if (!import.OpenFile(sFile)) {
                MessageBox.Show("Cannot open KML file: " + sFile + ".", "PriroMex: Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                import = null;
                return;
            }
            // The form is only created once the file opens, so a failed open shows just the
            // message box.
            myProgressForm = new ImportExportProgressForm(20);
            try
            {
                myProgressForm.SetTitle("KML Import Progress", "Importing KML file: This may take a few minutes.");
                myProgressForm.SetLabel("Parsing KML file");
                // Parsing counts as a single step; the range is resized once the shape count is
                // known.
                myProgressForm.SetProgressSize(1);
                myProgressForm.SetProgress(0);
                if (!import.LoadData()) {
                    myProgressForm.Stop();
                    import = null;
                    MessageBox.Show("There was a problem parsing the KML file: Import has been abandoned",
                        "PriroMex: Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    myProgressForm.WaitUntilThreadHasStopped();
                    return;
                }
                numShapes = import.Shapes.Count;
                numShapesRead = 0;
                // The range is sized from the top-level shapes only, and AddMultiGeometry widens
                // it for the extra children.
                myProgressForm.SetProgressSize(numShapes + 1);
                if (numShapes == 0) {
                    myProgressForm.Stop();
                    import = null;
                    MessageBox.Show("No shapes were found in the KML file that could be drawn.",
                        "PriroMex: Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    myProgressForm.WaitUntilThreadHasStopped();
                    return;
                }
                // Only these four kinds draw anything. Any other kind adds nothing to the count
                // but still gets a label and progress update.
                foreach (KMLLib.KMLShape shp in import.Shapes.Values)
                {
                    if (shp is KMLLib.KMLPoint) {
                        numShapesRead += AddPin(shp as KMLLib.KMLPoint);
                    } else if (shp is KMLLib.KMLLine) {
                        numShapesRead += AddLine(shp as KMLLib.KMLLine);
                    } else if (shp is KMLLib.KMLPolygon) {
                        numShapesRead += AddPolygon(shp as KMLLib.KMLPolygon);
                    } else if (shp is KMLLib.KMLMultiGeometry) {
                        // A multi-geometry adds its children's results straight to numShapesRead
                        // through the ref argument.
                        AddMultiGeometry(shp as KMLLib.KMLMultiGeometry, ref numShapesRead);
                    }
                    // Stopping ends the loop, and shapes already drawn stay on the map.
                    if (myProgressForm.Stopped()) {
                        break;
                    }
                    myProgressForm.SetLabel("Number of pushpins and shapes imported: " + numShapesRead.ToString());
                    myProgressForm.SetProgress(numShapesRead);
                }
            }
            catch (Exception e)
            {
                // The finally block stops the form again and waits for it. Every exit, including
                // the early returns above, therefore ends the form's thread and clears the field.
                myProgressForm.Stop();
                MessageBox.Show("There was a problem importing the KML file:\n" + e.Message,
                    "PriroMex: Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                myProgressForm.Stop();
                myProgressForm.WaitUntilThreadHasStopped();
                myProgressForm = null;
            }
        }

        /// <summary>
        /// Places a pushpin at the point's latitude and longitude. It is titled with the name, or
        /// with the ID when the name is empty, and a non-empty description becomes its note. Each
        /// call counts as one item.
        /// </summary>
        private int AddPin(KMLLib.KMLPoint pnt)
        {
            MapPoint.Location loc = thisMap.GetLocation(pnt.Coordinate.Latitude, pnt.Coordinate.Longitude, 100);
            Pushpin pin;
            if (pnt.Name.Length > 0) {
                pin = thisMap.AddPushpin(loc, pnt.Name);
            } else {
                pin = thisMap.AddPushpin(loc, pnt.ID);
            }
            if (pnt.Description.Length > 0) {
                pin.Note = pnt.Description;
            }
            return 1;
        }

        /// <summary>
        /// Draws a polyline through the line's coordinates and returns 1. With fewer than two
        /// points it draws nothing and returns 0.
        /// </summary>
        private int AddLine(KMLLib.KMLLine ln)
        {
            int nNum = ln.Coordinates.Length;
            if (nNum < 2) {
                return 0;           // cannot produce a line from a single point
            }
            MapPoint.Location[] arr = new Location[nNum];
            for (int i = 0; i < nNum; i++)
            {
                arr[i] = thisMap.GetLocation(ln.Coordinates[i].Latitude, ln.Coordinates[i].Longitude, 100);
            }
            MapPoint.Shape shp = thisMap.Shapes.AddPolyline(arr);
            // The name becomes the shape name, or the ID is used when the name is empty, unless it
            // begins with "MPSS", in which case no name is set. "MPSS7" is not applied but "MPS"
            // is, since it is shorter than four characters. A non-empty name starting with "MPSS"
            // does not fall back to the ID.
            if (ln.Name.Length > 0) {
                if (ln.Name.Length < 4 || ln.Name.Substring(0, 4) != "MPSS") {
                    shp.Name = ln.Name;
                }
            } else if (ln.ID.Length > 0) {
                if (ln.ID.Length < 4 || ln.ID.Substring(0, 4) != "MPSS") {
                    shp.Name = ln.ID;
                }
            }
            // Only style values flagged as set are copied, and colours are converted to OLE colour
            // values for the map.
            if (ln.Style != null) {
                if (ln.Style.Line.ColorSet) {
                    shp.Line.ForeColor = System.Drawing.ColorTranslator.ToOle(ln.Style.Line.ColorLine);
                }
                if (ln.Style.Line.WidthSet) {
                    shp.Line.Weight = (int)ln.Style.Line.Width;
                }
            }
            // A line never shows a fill, whatever its style says.
            shp.Fill.Visible = false;
            return 1;
        }

        /// <summary>
        /// Draws only the outer ring and needs at least three points. It returns 1 when it draws
        /// and 0 otherwise.
        /// </summary>
        private int AddPolygon(KMLLib.KMLPolygon pg)
        {
            int nNum = pg.OuterRing.Length;
            if (nNum < 3) {
                return 0;           // cannot produce a polygon from two or fewer points
            }
            MapPoint.Location[] arr = new Location[nNum];
            for (int i = 0; i < nNum; i++)
            {
                arr[i] = thisMap.GetLocation(pg.OuterRing[i].Latitude, pg.OuterRing[i].Longitude, 100);
            }
            // The polygon is added as a polyline like a line, and its look as an area comes only
            // from the fill and outline settings below.
            MapPoint.Shape shp = thisMap.Shapes.AddPolyline(arr);
            if (pg.Name.Length > 0) {
                if (pg.Name.Length < 4 || pg.Name.Substring(0, 4) != "MPSS") {
                    shp.Name = pg.Name;
                }
            } else if (pg.ID.Length > 0) {
                if (pg.ID.Length < 4 || pg.ID.Substring(0, 4) != "MPSS") {
                    shp.Name = pg.ID;
                }
            }
            if (pg.Style != null) {
                if (pg.Style.Line.ColorSet) {
                    shp.Line.ForeColor = System.Drawing.ColorTranslator.ToOle(pg.Style.Line.ColorLine);
                }
                if (pg.Style.Line.WidthSet) {
                    shp.Line.Weight = (int)pg.Style.Line.Width;
                }
                // Fill colour, fill visibility and outline visibility are each applied only when
                // the style marks them as set; unset ones are left as the new shape has them.
                if (pg.Style.Poly.ColorSet) {
                    shp.Fill.ForeColor = System.Drawing.ColorTranslator.ToOle(pg.Style.Poly.ColorPoly);
                }
                if (pg.Style.Poly.FillSet) {
                    shp.Fill.Visible = pg.Style.Poly.Fill;
                }
                if (pg.Style.Poly.OutlineSet) {
                    shp.Line.Visible = pg.Style.Poly.Outline;
                }
            }
            return 1;
        }

        /// <summary>
        /// Draws each child point, line or polygon and adds each result to the caller's counter;
        /// nested multi-geometries and other kinds are skipped. The progress range grows by the
        /// child count minus one because the multi-geometry already has one slot, so three children
        /// add two. A stop only breaks this inner loop, and Import's own check then ends the outer
        /// one.
        /// </summary>
        private void AddMultiGeometry(KMLLib.KMLMultiGeometry mg, ref int nTotalShapesRead)
        {
            myProgressForm.ExpandProgressSize(mg.Shapes.Count - 1);
            foreach(KMLLib.KMLShape shp in mg.Shapes) {
                if (shp is KMLLib.KMLPoint) {
                    nTotalShapesRead += AddPin(shp as KMLLib.KMLPoint);
                } else if (shp is KMLLib.KMLLine) {
                    nTotalShapesRead += AddLine(shp as KMLLib.KMLLine);
                } else if (shp is KMLLib.KMLPolygon) {
                    nTotalShapesRead += AddPolygon(shp as KMLLib.KMLPolygon);
                }
                if (myProgressForm.Stopped()) {
                    break;
                }
                myProgressForm.SetLabel("Number of pushpins and shapes imported: " + nTotalShapesRead.ToString());
                myProgressForm.SetProgress(nTotalShapesRead);
            }
        }

        public void Export(string sFile, Hashtable myShapes, MapPoint.Map myMap)
        {
            ExportInterface export;
            string pp;
            // Any other export type returns before any file or progress form is created.
            if (_type == ExportType.KML) {
                export = new KMLLib.KMLExporter();
                pp = "KML";
            } else if (_type == ExportType.VirtualEarth) {
                export = new KMLLib.VirtualEarthExporter();
                pp = "web (Bing/Virtual Earth)";
            } else if (_type == ExportType.GoogleMaps) {
                export = new KMLLib.GoogleMapExporter(myPM.GoogleAPI_ID);
                pp = "web (Google Maps)";
            } else {
                return;
            }
            export.CreateFile(sFile, myPM.ExportHTMLFragment);
            ImportExportByteProgressForm pf = new ImportExportByteProgressForm(false, pp, myShapes.Count);
            if (_type == ExportType.GoogleMaps) {
                // Only Google Maps output gets a camera, centred on the map's current location.
                export.SetCamera(myMap.Location.Latitude, myMap.Location.Longitude);
            }
            // The alpha fraction is scaled to a byte and truncated, so 0.5 gives 127.
            int nAlphaByte = (int)(myPM.ExportAlpha * 255);
            try
            {
                int nCtr = 0;
                int style = 1;
                int nNum = myShapes.Count;
                // styles[k] holds the style of the k-th shape in the order of myShapes.Values. The
                // second loop reads it with the same counter, so both loops must walk the table in
                // the same order and the table must not change in between.
                KMLLib.KMLStyle[] styles = new KMLStyle[nNum];
                ArrayList uniq = new ArrayList();
                foreach (MPShape shp in myShapes.Values)
                {
                    // A negative saved colour means no fill or no line. Black, and a width of 1,
                    // are then used so that such shapes compare equal when styles are shared.
                    bool fill = (shp.SavedFillColour >= 0);
                    System.Drawing.Color fillColour = fill ? System.Drawing.ColorTranslator.FromOle(shp.SavedFillColour) : System.Drawing.Color.Black;
                    bool line = (shp.SavedLineColour >= 0);
                    System.Drawing.Color lineColour = line ? System.Drawing.ColorTranslator.FromOle(shp.SavedLineColour) : System.Drawing.Color.Black;
                    uint lineWidth = (uint)(line ? shp.SavedLineThickness : 1);
                    KMLStyle mystyle = null;
                    // This is a linear search for a style with the same fill and line settings.
                    // With no match, a new numbered style (Style1, Style2 and so on) is made,
                    // registered with the exporter and remembered.
                    foreach (KMLStyle ln in uniq)
                    {
                        if (ln.Poly.ColorPoly == fillColour && ln.Poly.Fill == fill &&
                            ln.Line.ColorLine == lineColour && ln.Poly.Outline == line &&
                            ln.Line.Width == lineWidth) {
                            mystyle = ln;
                            break;
                        }
                    }
                    if (mystyle == null) {
                        string name = "Style" + Convert.ToString(style++);
                        mystyle = new KMLStyle(name);
                        // The export alpha is applied to both the fill and the line colour.
                        mystyle.Poly.ColorPoly = System.Drawing.Color.FromArgb(nAlphaByte, fillColour);
                        mystyle.Poly.Fill = fill;
                        mystyle.Poly.Outline = line;
                        mystyle.Line.ColorLine = System.Drawing.Color.FromArgb(nAlphaByte, lineColour);
                        mystyle.Line.Width = lineWidth;
                        uniq.Add(mystyle);
                        export.AddStyle(mystyle);
                    }
                    styles[nCtr++] = mystyle;
                }
                nCtr = 0;
                foreach (MPShape shp in myShapes.Values)
                {
                    // A shape that yields no points writes nothing but still advances the counter
                    // so that styles stay aligned.
                    List<MPCoord> lst = shp.DigitizePointsOnly(thisMap);
                    if (lst != null) {
                        KMLCoord[] kmlcoords = new KMLCoord[lst.Count];
                        for (int i = 0; i < kmlcoords.Length; i++) {
                            MPCoord pt = lst[i];
                            kmlcoords[i] = new KMLCoord(pt.Longitude, pt.Latitude);
                        }
                        // Lines are always written as lines, and other shapes become polygons only
                        // when ExportCloseAllShapes is on.
                        if (shp.IsALine) {
                            export.WriteLine(shp.Name, kmlcoords, shp.Name, styles[nCtr], "", AltitudeModeEnum.RelativeToGround, false, true);
                        } else if (!myPM.ExportCloseAllShapes) {
                            export.WriteLine(shp.Name, kmlcoords, shp.Name, styles[nCtr], "", AltitudeModeEnum.RelativeToGround, false, true);
                        } else {
                            export.WritePolygon(shp.Name, kmlcoords, shp.Name, styles[nCtr], "", AltitudeModeEnum.RelativeToGround, false, true);
                        }
                        nCtr++;
                        // A cancel is checked after each written shape, and progress reports how
                        // many have been written.
                        if (pf.Stopped()) {
                            break;
                        }
                        pf.SetStatus(nCtr, 0);
                    }
                    else nCtr++;
                }
                // After a cancel no success message is shown.
                if (!pf.Stopped()) {
                    pf.Stop();
                    export.CloseFile();
                    MessageBox.Show("The selected shapes have been successfully exported.", "PriroMex: Export KML", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                try {
                    export.CloseFile();
                } catch {
                }
                pf.Stop();
                MessageBox.Show("There was an error during the export process:\n" + e.Message, "PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // This block runs on every path. After a cancel it is the only CloseFile call, and
            // after success or an error it repeats the earlier stop and close.
            pf.Stop();
            export.CloseFile();
            pf.WaitUntilThreadHasStopped();
            pf = null;
        }

        /// <summary>
        /// Exports every usable shape or line on the given map rather than a chosen set. myShapes
        /// supplies saved colours for shapes whose names it holds, and bPushpins adds the pushpins
        /// of the map's pushpin datasets.
        /// </summary>
        public void ExportAllShapes(string sFile, Hashtable myShapes, MapPoint.Map myMap, bool bPushpins)
        {
            ExportInterface export;
            string pp;
            if (_type == ExportType.KML) {
                export = new KMLLib.KMLExporter();
                pp = "KML";
            } else if (_type == ExportType.VirtualEarth) {
                export = new KMLLib.VirtualEarthExporter();
                pp = "web (Bing/Virtual Earth)";
            } else if (_type == ExportType.GoogleMaps) {
                export = new KMLLib.GoogleMapExporter(myPM.GoogleAPI_ID);
                pp = "web (Google Maps)";
            } else {
                return;
            }
            export.CreateFile(sFile, myPM.ExportHTMLFragment);
            ImportExportByteProgressForm pf = new ImportExportByteProgressForm(false, pp, myMap.Shapes.Count + 1);
            if (_type == ExportType.GoogleMaps) {
                export.SetCamera(myMap.Location.Latitude, myMap.Location.Longitude);
            }
            int nAlphaByte = (int)(myPM.ExportAlpha * 255);
            try
            {
                MapPoint.Shapes shps = myMap.Shapes;
                int nCtr = 0;
                int style = 1;
                ArrayList uniq = new ArrayList();
                foreach (MapPoint.Shape sh in shps)
                {
                    // A shape is taken when ShapeController.IsShapeUsable accepts it or when it is
                    // a line.
                    if (ShapeController.IsShapeUsable(sh) || sh.Type == GeoShapeType.geoLine) {
                        string thisShapeName = sh.Name;
                        bool fill, line;
                        System.Drawing.Color fillColour, lineColour;
                        uint lineWidth;
                        // Saved colours from the matching MPShape take precedence; otherwise the
                        // shape's current fill and line settings on the map are read.
                        if (thisShapeName != null && myShapes.ContainsKey(thisShapeName))
                        {
                            MPShape mpshp = myShapes[thisShapeName] as MPShape;
                            fill = (mpshp.SavedFillColour >= 0);
                            fillColour = fill ? System.Drawing.ColorTranslator.FromOle(mpshp.SavedFillColour) : System.Drawing.Color.Black;
                            line = (mpshp.SavedLineColour >= 0);
                            lineColour = line ? System.Drawing.ColorTranslator.FromOle(mpshp.SavedLineColour) : System.Drawing.Color.Black;
                            lineWidth = (uint)(line ? mpshp.SavedLineThickness : 1);
                        }
                        else {
                            fill = sh.Fill.Visible;
                            fillColour = fill ? System.Drawing.ColorTranslator.FromOle(sh.Fill.ForeColor) : System.Drawing.Color.Black;
                            line = sh.Line.Visible;
                            lineColour = line ? System.Drawing.ColorTranslator.FromOle(sh.Line.ForeColor) : System.Drawing.Color.Black;
                            lineWidth = (uint)(line ? sh.Line.Weight : 1);
                        }
                        KMLLib.KMLStyle mystyle = null;
                        foreach (KMLLib.KMLStyle ln in uniq)
                        {
                            if (ln.Poly.ColorPoly == fillColour && ln.Poly.Fill == fill &&
                                ln.Line.ColorLine == lineColour && ln.Poly.Outline == line &&
                                ln.Line.Width == lineWidth) {
                                mystyle = ln;
                                break;
                            }
                        }
                        if (mystyle == null) {
                            string name = "Style" + Convert.ToString(style++);
                            mystyle = new KMLStyle(name);
                            // An unfilled style gets a fully transparent fill colour, whereas
                            // Export applies the alpha to every fill.
                            mystyle.Poly.ColorPoly = System.Drawing.Color.FromArgb(fill ? nAlphaByte : 0, fillColour);
                            mystyle.Poly.Fill = fill;
                            mystyle.Poly.Outline = line;
                            mystyle.Line.ColorLine = System.Drawing.Color.FromArgb(nAlphaByte, lineColour);
                            mystyle.Line.Width = lineWidth;
                            uniq.Add(mystyle);
                            export.AddStyle(mystyle);
                        }

                        // An empty point list writes nothing and leaves nCtr unchanged, so nCtr
                        // counts only written shapes.
                        List<MPCoord> lst = MPShape.DigitizeMPPoints(sh, myMap, myPM);
                        if (lst.Count > 0) {
                            KMLCoord[] kmlcoords = new KMLCoord[lst.Count];
                            for (int i = 0; i < lst.Count; i++) {
                                MPCoord pt = lst[i];
                                kmlcoords[i] = new KMLCoord(pt.Longitude, pt.Latitude);
                            }
                            // A null or blank name becomes "SHP" followed by the written count
                            // plus one, so an unnamed shape written third is SHP3.
                            string exportName;
                            if (sh.Name == null) {
                                exportName = "SHP" + Convert.ToString(nCtr + 1);
                            } else {
                                exportName = sh.Name.Trim();
                                if (exportName.Length == 0) {
                                    exportName = "SHP" + Convert.ToString(nCtr + 1);
                                }
                            }
                            if (sh.Type == GeoShapeType.geoLine) {
                                export.WriteLine(exportName, kmlcoords, exportName, mystyle, "", AltitudeModeEnum.RelativeToGround, false, true);
                            } else if (!myPM.ExportCloseAllShapes) {
                                export.WriteLine(exportName, kmlcoords, exportName, mystyle, "", AltitudeModeEnum.RelativeToGround, false, true);
                            } else {
                                export.WritePolygon(exportName, kmlcoords, exportName, mystyle, "", AltitudeModeEnum.RelativeToGround, false, true);
                            }
                            nCtr++;
                        }
                    }
                    // A cancel is checked after every map shape, written or not, and progress
                    // shows the written count.
                    if (pf.Stopped()) {
                        break;
                    }
                    pf.SetStatus(nCtr, 0);
                }
                // add pushpins
                if (bPushpins && !pf.Stopped()) {
                    // Pushpins come from datasets of the pushpin or pushpin-icon type, skipping
                    // those created as pushpin-placer clones.
                    foreach (MapPoint.DataSet dSet in myMap.DataSets)
                    {
                        if (dSet.DataMapType == GeoDataMapType.geoDataMapTypePushpin ||
                            dSet.DataMapType == GeoDataMapType.geoDataMapTypePushpinIcon) {
                            if (dSet.HowCreated != GeoDataSetHowCreated.geoDataSetHowCreatedPushpinPlacerClone) {
                                MapPoint.Recordset rs = dSet.QueryAllRecords();
                                rs.MoveFirst();
                                // Only matched records carry a pushpin to write, and a cancel also
                                // stops the loop partway through a dataset.
                                while (!rs.EOF && !pf.Stopped())
                                {
                                    if (rs.IsMatched) {
                                        Pushpin pin = rs.Pushpin;
                                        string text = "";
                                        // The balloon text joins each balloon-visible field as
                                        // "name: value" with <br/> between them and then appends
                                        // the note. Fields City=Rome and Pop=5 with the note "x"
                                        // give "City: Rome<br/>Pop: 5<br/>x".
                                        foreach (MapPoint.Field fd in rs.Fields)
                                        {
                                            if (fd.VisibleInBalloon) {
                                                if (text.Length > 0) {
                                                    text += "<br/>";
                                                }
                                                // An empty (null) field value gives an empty text.
                                                text += fd.Name + ": " + Convert.ToString(fd.Value);
                                            }
                                        }
                                        if (text.Length > 0 && pin.Note.Length > 0) {
                                            text += "<br/>";
                                        }
                                        text += pin.Note;
                                        KMLCoord cd = new KMLCoord(pin.Location.Longitude, pin.Location.Latitude);
                                        // Pushpins are written without a style.
                                        export.WritePoint(pin.Name, cd, pin.Name, null, text);
                                    }
                                    rs.MoveNext();
                                }
                                rs = null;
                            }
                        }
                        if (pf.Stopped()) {
                            break;
                        }
                        System.GC.Collect();
                    }
                }
                if (!pf.Stopped()) {
                    pf.Stop();
                    export.CloseFile();
                    MessageBox.Show("The shapes have been successfully exported.", "PriroMex: Export KML", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                pf.Stop();
                try {
                    export.CloseFile();
                }
                catch { }
                MessageBox.Show("There was an error during the export process:\n" + e.Message, "PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // As in Export, this runs on every path and is the only close after a cancel.
            pf.Stop();
            export.CloseFile();
            pf.WaitUntilThreadHasStopped();
            pf = null;
        }
        #endregion
    }
}
