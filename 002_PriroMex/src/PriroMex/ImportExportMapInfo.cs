/*
 * Reads and writes MIF text files and their companion .mid attribute files. On import, MIF shapes
 * become map polylines and pushpins; on export, map shapes are written as REGION or PLINE records.
 * Import first loads every trimmed, non-blank line into a list. GetNameFieldID then walks the
 * header for the delimiter, COORDSYS and COLUMNS entries, and ReadShapeNames can pull one name per
 * row from the .mid file. Each DATA record is then handed to a Get* parser, which advances the
 * shared cursor m_lLineIndex past the lines it consumed. When a COORDSYS projection parses,
 * CreateLocation transforms coordinates to geographic WGS84, while export drives the same
 * projection fields in the opposite direction. Map must be set before Import, and the progress
 * form that the parsers poll exists only during a public operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Interop.MapPoint;

namespace PriroMex
{
    /// <summary>
    /// Class to perform import/exports from/to MapInfo MIF
    /// </summary>
    class ImportExportMapInfo : IImportExport
    {
        const uint INTERVAL_COORD_UPDATE = 20;
        /// <summary>
        /// Splitting with this array and RemoveEmptyEntries collapses runs of spaces, so "PEN
        /// (1,2,0)" still yields two words.
        /// </summary>
        static char[] sepSP = { ' ' };
        /// <summary>
        /// Static, so the delimiter found by one header scan is seen by every instance until
        /// GetNameFieldID resets it at the start of the next import.
        /// </summary>
        static char[] sepMID = { '\t' };
        /// <summary>
        /// Used only when writing coordinates, so exported numbers always use '.' as the decimal
        /// separator whatever the user's culture is.
        /// </summary>
        static System.Globalization.CultureInfo ciFormat = new System.Globalization.CultureInfo("en-US");

        Map thisMap;
        /// <summary>
        /// Configured at the start of Import so that coordinate text such as "12.5" parses with a
        /// '.' decimal separator independent of the current culture.
        /// </summary>
        private NumberFormatInfo nfiProvider = new NumberFormatInfo();
        ParameterModel myPM;
        /// <summary>
        /// Import fills these from a COORDSYS header (external to WGS84), Export fills them from
        /// the parameter model (WGS84 to external); they are reset to null after a successful
        /// import.
        /// </summary>
        OGRWrapper.Projection projMapPoint = null;
        OGRWrapper.Projection projExternal = null;
        OGRWrapper.Transformer m_Transformer = null;
        /// <summary>
        /// Gates transformation in CreateLocation only; export always transforms through
        /// m_Transformer regardless of this flag.
        /// </summary>
        bool m_bTransformCoords;

        /// <summary>
        /// Holds the trimmed, non-blank MIF lines, so indices here are not physical file line
        /// numbers.
        /// </summary>
        ArrayList m_asTextLines;
        /// <summary>
        /// Shared cursor into m_asTextLines. Each parser is entered with it on its record's first
        /// line and leaves it on the last line it consumed.
        /// </summary>
        int m_lLineIndex;
        int m_lNumLines;
        int numShapesRead = 0;
        /// <summary>
        /// One entry per .mid line, indexed by the record number counted in Import; null when no
        /// NAME column or no .mid file exists.
        /// </summary>
        List<string> m_sShapeNames = null;

        public ImportExportMapInfo(ParameterModel p)
        {
            myPM = p;
            m_bTransformCoords = false;
        }

        /// <summary>
        /// Must be assigned before Import, because CreateLocation and the parsers add locations,
        /// shapes and pushpins to this map.
        /// </summary>
        public Map Map
        {
            set { thisMap = value; }
        }

        #region IImportExport Members

        public string FormatName
        {
            get { return " the MapInfo (mif) file format"; }
        }

        public bool CanImport()
        {
            return true;
        }

        public bool CanExport()
        {
            return true;
        }

        /// <summary>
        /// Created at the start of Import, Export and ExportAllShapes and set back to null at their
        /// end; parsers call Stopped() on it, so they only work during an import.
        /// </summary>
        ImportExportByteProgressForm myProgressForm;

        /// <summary>
        /// Reads the whole MIF into memory, scans the header, then walks the DATA section record by
        /// record. Any exception from parsing, such as a malformed number or running past the last
        /// line, is caught once here, reported with the current cursor position, and ends the
        /// import.
        /// </summary>
        public void Import(string sFile)
        {
            nfiProvider.NumberDecimalSeparator = ".";
            nfiProvider.NumberGroupSeparator = ",";
            nfiProvider.NumberGroupSizes = new Int32[] { 3 };
            // Reset per import because the parsers add to this count and the progress form
            // displays it.
            numShapesRead = 0;

            myProgressForm = new ImportExportByteProgressForm(true, "MapInfo (MIF)", 100);
            myProgressForm.SetTitle("MIF Import Progress", "Importing MIF file: This may take some time.");
            myProgressForm.SetLabel("Number of shapes read: " + numShapesRead.ToString());

            // Called outside the try: if the file cannot be opened, ReadFile shows its own message
            // and leaves m_lNumLines at zero, so the block below is skipped and the form is just
            // stopped.
            ReadFile(sFile);
            try
            {
                if (m_lNumLines > 0)
                {
                    // read in the header information
                    //
                    int iNameField = GetNameFieldID();
                    // Must follow GetNameFieldID, which supplies the column index and may change
                    // the .mid delimiter in sepMID.
                    m_sShapeNames = ReadShapeNames(sFile, iNameField);

                    // locate the 'DATA' line
                    //
                    bool bFoundData = false;
                    // GetNameFieldID left the cursor just past the column definitions; this scan
                    // advances to the DATA line, comparing case-insensitively.
                    while (m_lLineIndex < m_lNumLines)
                    {
                        string s = (m_asTextLines[m_lLineIndex] as String).ToUpper();
                        if (s == "DATA")
                        {
                            bFoundData = true;
                            break;
                        }
                        m_lLineIndex++;
                    }
                    if (bFoundData)
                    {
                        // Steps past the DATA line itself to the first record.
                        m_lLineIndex++;
                        // Record counter used as the index into m_sShapeNames, so the n-th
                        // recognised MIF object takes the name in the n-th .mid row.
                        int sn = 0;
                        // The loop condition stops before the last stored line, and it also ends
                        // as soon as the user or CreateLocation stops the progress form.
                        while ((m_lLineIndex < m_lNumLines - 1) && (!myProgressForm.Stopped()))
                        {
                            String buff = m_asTextLines[m_lLineIndex] as String;
                            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                            // Uppercased so that "Pline" and "PLINE" dispatch the same way.
                            words[0] = words[0].ToUpper();
                            switch (words[0])
                            {
                                case "LINE":
                                    GetLine(sn++);
                                    break;
                                // Pushpin records receive no name, but sn is still incremented so
                                // that later shapes stay aligned with their .mid rows.
                                case "MULTIPOINT":
                                    GetMultiPoint();
                                    sn++;
                                    break;
                                case "PLINE":
                                    GetPLine(sn++);
                                    break;
                                case "POINT":
                                    GetDataPoint();
                                    sn++;
                                    break;
                                case "RECT":
                                // A rounded rectangle is read with the same four-corner parsing as
                                // RECT.
                                case "ROUNDRECT":
                                    GetRectangle(sn++);
                                    break;
                                case "REGION":
                                    GetRegion(sn++);
                                    break;
                                // Other keywords, and any lines of skipped objects, only advance
                                // the cursor below; sn is not incremented for them.
                                default:
                                    break;	// ignore the other shapes
                            } // switch
                            // Parsers leave the cursor on their last consumed line, so this step
                            // moves to the next record's first line.
                            m_lLineIndex++;
                            myProgressForm.SetStatus(numShapesRead, m_lLineIndex);
                        } // while 
                    } // read
                } // something to read
            }
            catch (Exception e)
            {
                // The reported number is the cursor index into the non-blank line list, counting
                // from zero, not the physical line in the file.
                myProgressForm.Stop();
                MessageBox.Show(null, "Error whilst reading the MapInfo file:" + e.Message + "\nLine Number: " + m_lLineIndex.ToString(),
                    "PriroMex: Import MapInfo MIF File", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Because an exception occured, the thread is probably not done. We should
                // still stop it.
                m_asTextLines = null;
                myProgressForm.WaitUntilThreadHasStopped();
                myProgressForm = null;
                // Cleared so that a later import of a file without COORDSYS does not reuse this
                // file's transformation.
                m_bTransformCoords = false;
                return;
            }
            myProgressForm.Stop();
            // tell the garbage collector to clean us up!
            m_asTextLines = null;
            projExternal = null;
            projMapPoint = null;
            m_Transformer = null;
            m_bTransformCoords = false;
            myProgressForm.WaitUntilThreadHasStopped();
            myProgressForm = null;
        }

        /// <summary>
        /// Removes one matching pair of surrounding double or single quotes: "\"abc\"" becomes
        /// "abc", while "\"abc" comes back unchanged. An empty argument makes st[0] throw
        /// IndexOutOfRangeException.
        /// </summary>
        String StripQuotes(String st)
        {
            if (st[0] == '"')
            {
                if (st[st.Length - 1] == '"')
                {
                    return st.Substring(1, st.Length - 2);
                }
            }
            else if (st[0] == '\'')
            {
                if (st[st.Length - 1] == '\'')
                {
                    return st.Substring(1, st.Length - 2);
                }
            }
            return st;
        }

        /// <summary>
        /// Scans header lines from the cursor to the first line containing COLUMNS, picking up
        /// DELIMITER and a COORDSYS Earth projection on the way. It returns the zero-based index of
        /// the column whose name is NAME, or -1. Example: "COLUMNS 2", "ID Integer", "Name
        /// Char(40)" returns 1 and moves the cursor three lines, past the last column definition.
        /// </summary>
        int GetNameFieldID()
        {
            int iNumFields = 0;
            int iNameField = -1;
            bool bFoundColumns = false;
            // Reset because sepMID is static and an earlier file may have set a different
            // delimiter.
            sepMID[0] = '\t';   // the delimiter unless the file gives one
            while (m_lLineIndex < m_lNumLines)
            {
                String buff = (m_asTextLines[m_lLineIndex] as String).ToUpper();
                // Any uppercased line containing the substring COLUMNS ends the scan, and the
                // cursor stays on that line for the parsing below.
                if (buff.Contains("COLUMNS"))
                {
                    bFoundColumns = true;
                    break;
                }
                String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2)
                {
                    if (words[0] == "DELIMITER")
                    {
                        // The delimiter word arrives with its quotes, e.g. "\",\""; only the first
                        // character inside them is kept.
                        String s = StripQuotes(words[1]);
                        if (s.Length >= 1)
                        {
                            sepMID[0] = s[0];	// get the character
                        }
                    }
                }
                else if (words.Length >= 4)
                {
                    // Only the "COORDSYS Earth Projection ..." form is handled; other coordinate
                    // system lines leave coordinates untransformed.
                    if (words[0] == "COORDSYS" && words[1] == "EARTH" && words[2] == "PROJECTION")
                    {
                        try
                        {
                            // The text from EARTH onward is passed to the projection parser; buff
                            // was uppercased above, so it receives uppercase text.
                            string sEarth = buff.Substring(buff.IndexOf("EARTH", 0));
                            projExternal = new OGRWrapper.Projection();
                            // will result in an exception if invalid
                            // if the line was in the incorrect format
                            // as well
                            projExternal.CreateProjectionFromCoordSys(sEarth);
                            projMapPoint = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
                            // Direction is file projection to WGS84, the reverse of the
                            // transformer built by the export methods.
                            m_Transformer = new OGRWrapper.Transformer(projExternal, projMapPoint);
                            m_bTransformCoords = true;
                        }
                        catch
                        {
                            // Any failure to parse or build the projection falls back to treating
                            // coordinates as plain latitude/longitude.
                            projExternal = null;
                            projMapPoint = null;
                            m_Transformer = null;
                            m_bTransformCoords = false;
                        }
                    }

                }
                m_lLineIndex++;
            }
            if (bFoundColumns)
            {
                String buff = m_asTextLines[m_lLineIndex] as String;
                String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2)
                {
                    // "COLUMNS n" gives the number of column-definition lines that follow.
                    iNumFields = System.Convert.ToInt32(words[1]);

                    // try to find a field called 'name' -- MapInfo is not case sensitive so neither
                    // are we.
                    //
                    for (int i = 0; i < iNumFields; i++)
                    {
                        // Column i is defined on the (i+1)-th line after COLUMNS; its first word
                        // is the column name.
                        buff = m_asTextLines[m_lLineIndex + (i + 1)] as String;
                        words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                        // A definition needs at least a name and a type word to be considered.
                        if (words.Length > 1)
                        {
                            String s = words[0];
                            if (s.ToUpper() == "NAME")
                            {
                                iNameField = i;
                                break;
                            }
                        }
                    }
                }
            }
            // Skips the COLUMNS line and its n definitions. Without a COLUMNS line the cursor is
            // already at the end, so this moves it one past and the DATA search finds nothing.
            m_lLineIndex += (iNumFields + 1);
            return iNameField;
        }

        /// <summary>
        /// Loads the file into m_asTextLines, trimming each line and dropping empty ones, and
        /// resets the cursor and line count. If the file cannot be opened it reports the problem
        /// and leaves the list empty.
        /// </summary>
        void ReadFile(String sFile)
        {
            m_asTextLines = new ArrayList();
            m_lLineIndex = 0;
            m_lNumLines = 0;

            FileInfo fi = new FileInfo(sFile);
            System.IO.StreamReader sr;
            try
            {
                sr = fi.OpenText();
            }
            catch { 
                MessageBox.Show(null, "Could not open the MapInfo mif file: Does it exist?",
                    "PriroMex: Import MapInfo mif File",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            String buff;
            do
            {
                buff = sr.ReadLine();
                if (buff != null)
                {
                    buff = buff.Trim();
                    if (buff.Length > 0)
                    {
                        m_asTextLines.Add(buff);
                    }
                }
            }
            while (buff != null);
            sr.Close();

            m_lNumLines = m_asTextLines.Count;
        }

        /// <summary>
        /// Reads the .mid file beside the .mif, returning the idx-th field of every line with
        /// quotes stripped. A line with too few fields contributes "" so that later indices stay
        /// aligned. Returns null when there is no NAME column or the .mid cannot be opened, in
        /// which case shapes keep their default names.
        /// </summary>
        List<string> ReadShapeNames(String sFile, int idx)
        {
            // if there was not a field called 'name'
            //
            if (idx < 0)
            {
                return null;
            }
            // else
            //
            String sMid = System.IO.Path.ChangeExtension(sFile, ".mid");
            FileInfo fi = new FileInfo(sMid);
            System.IO.StreamReader sr;
            try
            {
                sr = fi.OpenText();
            }
            catch
            {
                return null;
            }
            String buff;
            List<string> ls = new List<string>();
            do
            {
                buff = sr.ReadLine();
                String s = "";
                if (buff != null)
                {
                    buff = buff.Trim();
                    // Uses the delimiter found in the MIF header, or a tab when none was given.
                    String[] items = buff.Split(sepMID);
                    if (idx < items.Length)
                    {
                        s = StripQuotes(items[idx]);
                    }
                }
                // Also runs once for the final null read, so the list ends with one extra ""
                // entry.
                ls.Add(s);
            }
            while (buff != null);
            sr.Close();

            return ls;
        }

        /// <summary>
        /// Names the shape from the record's .mid value; nothing happens when there are no names,
        /// the index is beyond the list, or the value is empty.
        /// </summary>
        void ApplyShapeName(Shape oshp, int iShapeNum)
        {
            if (m_sShapeNames == null)
            {
                return;
            }
            if (iShapeNum >= m_sShapeNames.Count)
            {
                return;
            }
            if (m_sShapeNames[iShapeNum].Length > 0)
            {
                oshp.Name = m_sShapeNames[iShapeNum];
            }
        }

        /// <summary>
        /// Builds a map Location from file coordinates, transforming them first when a projection
        /// was read. A transformed result outside longitude -180 to just under 360, or latitude -90
        /// to 90, is reported, the progress form is stopped and null is returned; callers abandon
        /// the record and their loops end because Stopped() is now true.
        /// </summary>
        internal Location CreateLocation(double lat, double lng)
        {
            if (m_bTransformCoords)
            {
                double latNew, lonNew;
                // The transformer takes x (longitude) before y (latitude), the reverse of this
                // method's parameter order.
                m_Transformer.Transform(lng, lat, out lonNew, out latNew);
                if ((lonNew < -180.0) || (lonNew >= 359.9999) || (latNew < -90.0) || (latNew > 90.0))
                {
                    MessageBox.Show(null, "Transformed coordinate was out of range!\nCheck the shape file's coordinates and projection.", 
                        "PriroMex: Error importing MIF file",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    myProgressForm.Stop();
                    return null;
                }
                else {
                    return thisMap.GetLocation(latNew, lonNew);
                }
            }
            else {
                // Without a projection the file's x and y are used directly as longitude and
                // latitude in degrees.
                return thisMap.GetLocation(lat, lng);
            }
        }

        /// <summary>
        /// Parses "REGION n" followed by n polygons, each a count line and that many "x y" lines,
        /// and then optional PEN and BRUSH lines. Each polygon becomes a closed polyline. Example:
        /// "REGION 2", "4" plus four points, "3" plus three points gives polylines of 5 and 4
        /// locations. The style is applied to the first polyline and copied to the others.
        /// </summary>
        void GetRegion(int iShapeNumber)
        {
            int i;
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 2)
            {
                int iPolylines = System.Convert.ToInt32(words[1]);
                Shape[] s1 = new Shape[iPolylines];
                for (i = 0; (i < iPolylines) && (!myProgressForm.Stopped()); i++)
                {
                    m_lLineIndex++;
                    buff = m_asTextLines[m_lLineIndex] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    int iNumCoords = System.Convert.ToInt32(words[0]);
                    // One extra slot holds a copy of the first point, closing the ring.
                    Location[] ls = new Location[iNumCoords + 1];
                    for (int j = 0; (j < iNumCoords) && (!myProgressForm.Stopped()); j++)
                    {
                        m_lLineIndex++;
                        buff = m_asTextLines[m_lLineIndex] as String;
                        words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);

                        double longd = System.Convert.ToDouble(words[0], nfiProvider);
                        double latd = System.Convert.ToDouble(words[1], nfiProvider);
                        ls[j] = CreateLocation(latd, longd);
                    }
                    ls[iNumCoords] = ls[0];		// set to the first coord
                    s1[i] = thisMap.Shapes.AddPolyline(ls);
                    // Every polygon of one region receives the same record name.
                    ApplyShapeName(s1[i], iShapeNumber);
                }
                // A stop during the polygons skips styling and counting; polylines already added
                // remain on the map.
                if (myProgressForm.Stopped())
                {
                    return;                      
                }
                String sPen = "";
                String sBrush = "";
                // Looks one line ahead and consumes it only if it is PEN; then looks again for
                // BRUSH, so a brush is recognised only after the pen position.
                if ((m_lLineIndex + 1) < m_asTextLines.Count)
                {
                    // look for a pen
                    buff = m_asTextLines[m_lLineIndex + 1] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 2)
                    {
                        if (words[0].ToUpper() == "PEN")
                        {
                            // Only the second space-separated word is kept, so the parenthesised
                            // value is read whole only when it has no spaces inside.
                            sPen = words[1];
                            m_lLineIndex++;
                        }
                    }
                    if ((m_lLineIndex + 1) < m_asTextLines.Count)
                    {
                        // look for a brush
                        buff = m_asTextLines[m_lLineIndex + 1] as String;
                        words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length >= 2)
                        {
                            if (words[0].ToUpper() == "BRUSH")
                            {
                                sBrush = words[1];
                                m_lLineIndex++;
                            }
                        }
                    }
                }
                ApplyPenBrush(s1[0], sPen, sBrush);
                // remove brush and pen from the rest of the shapes
                bool bFill = s1[0].Fill.Visible;
                int iFillColour = s1[0].Fill.ForeColor;
                bool bLine = s1[0].Line.Visible;
                int iLineColour = s1[0].Line.ForeColor;
                int iStroke = s1[0].Line.Weight;
                for (i = 1; i < s1.Length; i++)
                {
                    s1[i].Fill.Visible = bFill;
                    s1[i].Fill.ForeColor = iFillColour;
                    s1[i].Line.Visible = bLine;
                    s1[i].Line.ForeColor = iLineColour ;
                    s1[i].Line.Weight = iStroke;
                }

                // Each polygon counts as a shape in the progress display.
                numShapesRead += s1.Length;
            }
        }

        /// <summary>
        /// If the line at the cursor is "SYMBOL (code,colour,size)", this returns the code minus 32
        /// and advances the cursor one line. Example: "SYMBOL (35,0,12)" gives 3. For any other
        /// line, or any parse error, it returns 0 and leaves the cursor unchanged, since the
        /// increment is the last step.
        /// </summary>
        short ParseSymbolName()
        {
            int iSym = 0;
            try
            {
                String buff = m_asTextLines[m_lLineIndex] as String;
                String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                if ((words[0].ToUpper() == "SYMBOL") && (words[1].Length > 0))
                {
                    String s = words[1];	// look for (num, colour, size)
                    if (s[0] == '(')
                    {
                        s = s.Substring(1);
                    }
                    if (s[s.Length - 1] == ')')
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    String[] ss = s.Split(new char[] { ',' });
                    // The offset of 32 is the inverse of the +32 that ExportAllShapes adds when
                    // writing pushpin symbols.
                    iSym = System.Convert.ToInt32(ss[0]) - 32;
                    m_lLineIndex++;
                }
            }
            catch {
            }
            return (short) iSym;
        }

        /// <summary>
        /// Parses "POINT x y" and adds a pushpin whose info text is the file's own latitude and
        /// longitude, not the transformed values. An optional SYMBOL on the next line sets the pin
        /// symbol.
        /// </summary>
        void GetDataPoint()
        {
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            if (words[0].ToUpper() == "POINT")
            {
                double dLongitude = System.Convert.ToDouble(words[1], nfiProvider);
                double dLatitude = System.Convert.ToDouble(words[2], nfiProvider);
                // ToString here uses the current culture, so the decimal separator in this text
                // may differ from the file's.
                String sInfo = dLatitude.ToString() + "," + dLongitude.ToString();

                // The cursor is moved onto the candidate SYMBOL line and then back one. If a
                // symbol was found it ends on the SYMBOL line, otherwise back on the POINT line,
                // and Import's increment moves past either.
                m_lLineIndex++;
                short sSym = ParseSymbolName();
                m_lLineIndex--;

                Location f = CreateLocation(dLatitude, dLongitude);
                // An out-of-range transformed point adds no pin and is not counted.
                if (f == null)
                {
                    return;
                }
                Pushpin pin = thisMap.AddPushpin(f, sInfo);
                pin.Symbol = sSym;

                numShapesRead++;
            }
            else
            {
                m_lLineIndex++;
            }
        }

        /// <summary>
        /// Parses "MULTIPOINT n", then n coordinate lines and an optional SYMBOL, into n pushpins
        /// that share one symbol. All locations are built first, so a transform failure adds none
        /// of the pins.
        /// </summary>
        void GetMultiPoint()
        {
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 2)
            {
                int numPts = System.Convert.ToInt32(words[1]);
                Location[] loc = new Location[numPts];
                String[] sInfo = new String[numPts];

                // Moves from the MULTIPOINT header to the first coordinate line.
                m_lLineIndex++;

                for (int i = 0; (i < numPts) && (!myProgressForm.Stopped()); i++)
                {
                    buff = m_asTextLines[m_lLineIndex] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    double dLongitude = System.Convert.ToDouble(words[0], nfiProvider);
                    double dLatitude = System.Convert.ToDouble(words[1], nfiProvider);
                    loc[i] = CreateLocation(dLatitude, dLongitude);
                    if (loc[i] == null)
                    {
                        return;
                    }
                    sInfo[i] = dLatitude.ToString() + "," + dLongitude.ToString();
                    // After the loop the cursor sits on the line following the last coordinate,
                    // where a SYMBOL line may be.
                    m_lLineIndex++;
                }

                short sSym = ParseSymbolName();
                // Leaves the cursor on the SYMBOL line if one was consumed, otherwise on the last
                // coordinate line, ready for Import's increment.
                m_lLineIndex--;

                for (int j = 0; (j < numPts) && (!myProgressForm.Stopped()); j++)
                {
                    Pushpin pin = thisMap.AddPushpin(loc[j], sInfo[j]);
                    pin.Symbol = sSym;
                }

                numShapesRead += numPts;
            }
            else
            {
                m_lLineIndex++;
            }
        }

        /// <summary>
        /// Parses the single-line "LINE x1 y1 x2 y2" into a two-point polyline, with an optional
        /// PEN on the following line and the fill hidden. A header with fewer than five words is
        /// skipped.
        /// </summary>
        void GetLine(int iShapeNumber)
        {
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 5)
            {
                Location[] f = new Location[2];
                double longd = System.Convert.ToDouble(words[1], nfiProvider);
                double latd = System.Convert.ToDouble(words[2], nfiProvider);
                double longdd = System.Convert.ToDouble(words[3], nfiProvider);
                double latdd = System.Convert.ToDouble(words[4], nfiProvider);
                f[0] = CreateLocation(latd, longd);
                if (f[0] == null)
                {
                    return;
                }
                f[1] = CreateLocation(latdd, longdd);
                if (f[1] == null)
                {
                    return;
                }
                Shape ps = thisMap.Shapes.AddPolyline(f);
                ApplyShapeName(ps, iShapeNumber);
                String sPen = "";
                if ((m_lLineIndex + 1) < m_asTextLines.Count)
                {
                    // look for a pen
                    buff = m_asTextLines[m_lLineIndex + 1] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 2)
                    {
                        if (words[0].ToUpper() == "PEN")
                        {
                            sPen = words[1];
                            m_lLineIndex++;
                        }
                    }
                }
                ApplyPenBrush(ps, sPen, "");
                // An open two-point line should show no fill, so the fill is hidden whatever
                // ApplyPenBrush set.
                ps.Fill.Visible = false;

                numShapesRead++;
            }
            else
            {
                m_lLineIndex++;
            }
        }

        /// <summary>
        /// Handles three header forms. "PLINE n" is one section of n points. "PLINE w k [c]" has k
        /// sections, each with its own count line unless the optional fourth word gives the first
        /// section's count. A bare "PLINE" has its count on the next line. Example: "PLINE MULTIPLE
        /// 2", "3" plus three points, "2" plus two points gives two polylines. A PEN line may
        /// follow the last section.
        /// </summary>
        void GetPLine(int iShapeNumber)
        {
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            int iNumCoords, iPolylines = 1;
            // first line has the number of coordinates on it if it is the only
            // polygon in the polygon.
            if (words.Length >= 3)
            {
                // The third word is taken as the section count; the second word is not examined.
                iPolylines = System.Convert.ToInt32(words[2]);
                // if the third value is 0, then the polyline will have
                // an extra 'flag' value. (we are assuming that a
                // point number of 0 doesn't make sense).
                //
                iNumCoords = 0;
                if (words.Length >= 4)
                {
                    // When present, this count applies to the first section, so no count line is
                    // read for k == 0.
                    iNumCoords = System.Convert.ToInt32(words[3]);
                }
            }
            else if (words.Length == 2)
            {
                iNumCoords = System.Convert.ToInt32(words[1]);
            }
            else
            {
                m_lLineIndex++;
                buff = m_asTextLines[m_lLineIndex] as String;
                words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                iNumCoords = System.Convert.ToInt32(words[0]);
                // A count of zero on the line after a bare PLINE means no sections are read.
                if (iNumCoords == 0)
                {
                    iPolylines = 0;
                }
            }

            ArrayList a1 = new ArrayList();
            for (int k = 0; (k < iPolylines) && (!myProgressForm.Stopped()); k++)
            {
                // a multiple-section polyline, even of one section, gives each section's count on its own line
                if (iPolylines > 1 || iNumCoords == 0)
                {
                    // A count line is read for every section after the first, and for the first
                    // only when no count has been supplied yet.
                    if ((iNumCoords == 0) || (k > 0))
                    {
                        m_lLineIndex++;
                        buff = m_asTextLines[m_lLineIndex] as String;
                        words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                        iNumCoords = System.Convert.ToInt32(words[0]);
                    }
                }
                Location[] ls = new Location[iNumCoords];
                for (int i = 0; i < iNumCoords; i++)
                {
                    m_lLineIndex++; // move to the next line to read
                    buff = m_asTextLines[m_lLineIndex] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    double longd = System.Convert.ToDouble(words[0], nfiProvider);
                    double latd = System.Convert.ToDouble(words[1], nfiProvider);
                    ls[i] = CreateLocation(latd, longd);
                    if (ls[i] == null)
                    {
                        // Stops the whole record: sections parsed so far are discarded and no PEN
                        // line is consumed; the progress form is already stopped.
                        return;
                    }
                }
                a1.Add(ls);
            }
            String sPen = "";
            // The optional PEN applies to every section of this record.
            if ((m_lLineIndex + 1) < m_asTextLines.Count)
            {
                // look for a pen
                buff = m_asTextLines[m_lLineIndex + 1] as String;
                words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2)
                {
                    if (words[0].ToUpper() == "PEN")
                    {
                        sPen = words[1];
                        m_lLineIndex++;
                    }
                }
            }
            if (a1.Count > 0)
            {
                foreach (Location[] l1 in a1)
                {
                    // A section with fewer than two points is not drawn.
                    if (l1.Length >= 2)
                    {
                        Shape s1 = thisMap.Shapes.AddPolyline(l1);
                        ApplyPenBrush(s1, sPen, "");
                        s1.Fill.Visible = false;
                        // All sections of one record share the record's name from the .mid file.
                        ApplyShapeName(s1, iShapeNumber);
                    }
                }
                a1.Clear();
            }
            // Counts sections, including any that were too short to draw.
            numShapesRead += iPolylines;
        }

        /// <summary>
        /// Parses "RECT x1 y1 x2 y2" into a closed five-point polyline. The corners are visited as
        /// (x1,y1), (x1,y2), (x2,y2), (x2,y1) and back to (x1,y1). Optional PEN and BRUSH lines
        /// follow, checked in that order.
        /// </summary>
        void GetRectangle(int iShapeNumber)
        {
            String buff = m_asTextLines[m_lLineIndex] as String;
            String[] words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 5)
            {
                Location[] f = new Location[5];
                double longd = System.Convert.ToDouble(words[1], nfiProvider);
                double latd = System.Convert.ToDouble(words[2], nfiProvider);
                double longdd = System.Convert.ToDouble(words[3], nfiProvider);
                double latdd = System.Convert.ToDouble(words[4], nfiProvider);
                f[0] = CreateLocation(latd, longd);
                if (f[0] == null)
                {
                    return;
                }
                // The closing point copies the first corner, so the ring ends where it starts.
                f[4] = f[0];
                f[1] = CreateLocation(latdd, longd);
                if (f[1] == null)
                {
                    return;
                }
                f[2] = CreateLocation(latdd, longdd);
                if (f[2] == null)
                {
                    return;
                }
                f[3] = CreateLocation(latd, longdd);
                if (f[3] == null)
                {
                    return;
                }
                Shape ps = thisMap.Shapes.AddPolyline(f);
                ApplyShapeName(ps, iShapeNumber);
                String sPen = "";
                String sBrush = "";
                if ((m_lLineIndex + 1) < m_asTextLines.Count)
                {
                    buff = m_asTextLines[m_lLineIndex + 1] as String;
                    words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 2)
                    {
                        if (words[0].ToUpper() == "PEN")
                        {
                            sPen = words[1];
                            m_lLineIndex++;
                        }
                    }
                    if ((m_lLineIndex + 1) < m_asTextLines.Count)
                    {
                        buff = m_asTextLines[m_lLineIndex + 1] as String;
                        words = buff.Split(sepSP, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length >= 2)
                        {
                            if (words[0].ToUpper() == "BRUSH")
                            {
                                sBrush = words[1];
                                m_lLineIndex++;
                            }
                        }
                    }
                }
                ApplyPenBrush(ps, sPen, sBrush);
                numShapesRead++;
            }
        }
        #endregion

        /// <summary>
        /// Swaps the low and high bytes of a 24-bit colour and keeps the middle byte; bits above
        /// the third byte are dropped. Example: 0x0000FF (255) becomes 0xFF0000 (16711680).
        /// Applying it twice returns the original 24-bit value, which is why import and export can
        /// both use it.
        /// </summary>
        int SwapColourByteOrder(int col)
        {
            int bl = col & 0xff;
            int gr = col & 0xff00;
            int re = (col >> 16) & 0xff;
            return (bl << 16) + gr + re;
        }



        /// <summary>
        /// Parses pen text "(width,pattern,colour)" and brush text "(pattern,colour,...)" onto the
        /// shape. A pattern above 1 makes the line or fill visible and pattern 1 hides it. Each
        /// part has its own try, so a malformed pen leaves the line unchanged without affecting the
        /// brush, and an empty string leaves that part untouched.
        /// </summary>
        void ApplyPenBrush(Shape oShape, string sPenData, string sBrushData)
        {
            if (oShape == null)
            {
                return;
            }
            try
            {
                if (sPenData.Length > 0)
                {
                    String s = sPenData;
                    if (s[0] == '(')
                    {
                        s = s.Substring(1);
                    }
                    if (s[s.Length - 1] == ')')
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    string[] cols = s.Split(new char[] { ',' });
                    int iSize = System.Convert.ToInt32(cols[0]);
                    int iTrans = System.Convert.ToInt32(cols[1]);
                    int bgr = SwapColourByteOrder(System.Convert.ToInt32(cols[2]));
                    if (iSize >= 11)
                    {
                        // convert from 72ths points
                        iSize = (8 * (iSize - 10)) / 60;
                    }
                    oShape.Line.Weight = iSize;
                    oShape.Line.Visible = (iTrans > 1);
                    oShape.Line.ForeColor = bgr;
                }
            }
            catch
            {
                // ignore
            }
            try
            {
                if (sBrushData.Length > 0)
                {
                    String s = sBrushData;
                    if (s[0] == '(')
                    {
                        s = s.Substring(1);
                    }
                    if (s[s.Length - 1] == ')')
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    String[] cols = s.Split(new char[] { ',' });
                    int styl = System.Convert.ToInt32(cols[0]);
                    int bgr = SwapColourByteOrder(System.Convert.ToInt32(cols[1]));
                    oShape.Fill.Visible = (styl > 1);
                    oShape.Fill.ForeColor = bgr;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Truncates the text to maxlen characters and, if it contains sep, doubles every single
        /// quote and wraps it in single quotes. Example: "a,b's" becomes "'a,b''s'". Quoting is
        /// applied after truncation, so a quoted result can be longer than maxlen.
        /// </summary>
        private string ConvertForOutput(string sbuff, int maxlen, char sep)
        {
            // trim if too long
            string s;
            if (sbuff.Length > maxlen)
            {
                s = sbuff.Substring(0, maxlen);
            }
            else
            {
                s = sbuff;
            }
            // fix up ','
            if (s.IndexOf(sep) >= 0)
            {
                s = s.Replace("'", "''");
                s = "'" + s + "'";
            }
            return s;
        }

        /// <summary>
        /// Rejects coordinates outside the target projection's extents, checked in the map's
        /// latitude/longitude before transforming. The exception aborts the whole export through
        /// the caller's catch. Otherwise it writes "  x y" with '.' decimals, using the export
        /// transformer.
        /// </summary>
        void WriteCoord(System.IO.StreamWriter wr, MPCoord cd)
        {
            if ((cd.Longitude < projExternal.WestExtent) || (cd.Longitude > projExternal.EastExtent) ||
                (cd.Latitude > projExternal.NorthExtent) || (cd.Latitude < projExternal.SouthExtent))
            {
                throw new Exception("Shape coordinate(s) were outside of the area supported by the selected map projection.");
            }

            double latNew, lonNew;
            m_Transformer.Transform(cd.Longitude, cd.Latitude, out lonNew, out latNew);

            wr.WriteLine("  {0} {1}", lonNew.ToString(ciFormat), latNew.ToString(ciFormat));
        }

        /// <summary>
        /// Writes each MPShape from the hashtable as "REGION 1" or "PLINE", depending on
        /// ExportCloseAllShapes, with one NAME column in the .mid. A shape is written only when it
        /// has enough points, and then it writes exactly one .mid line, so MIF objects and MID rows
        /// stay paired. iProgress counts lines written, for the progress display.
        /// </summary>
        public void Export(string sFile, System.Collections.Hashtable myShapes, Map myMap)
        {
            // display the progress form
            myProgressForm = new ImportExportByteProgressForm(false, "MapInfo (MIF)", myShapes.Count);
            myProgressForm.UseLines(myShapes.Count);

            // Both writers overwrite any existing files, and they are created before the try, so a
            // failure to create them is not caught here.
            System.IO.StreamWriter wr_mif = new System.IO.StreamWriter(sFile, false);
            String sMid = System.IO.Path.ChangeExtension(sFile, ".mid");
            System.IO.StreamWriter wr_mid = new System.IO.StreamWriter(sMid, false);
            int iProgress = 0;
            try
            {
                projMapPoint = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
                projExternal = myPM.CreateProjection();
                // The opposite direction to import: map WGS84 coordinates into the user-chosen
                // projection used by WriteCoord.
                m_Transformer = new OGRWrapper.Transformer(projMapPoint, projExternal);
                // note: 'DELIMITER' is what it says it is, must be a single character
                //       but the ',' characters in the MID file *must* be ',' if no
                //       other separator works...
                //
                wr_mif.WriteLine("VERSION 400");
                wr_mif.WriteLine("Charset \"WindowsLatin1\"");
                wr_mif.WriteLine("DELIMITER \",\"");
                wr_mif.WriteLine("COORDSYS " + projExternal.SaveProjectionToCoordSys());
                wr_mif.WriteLine("COLUMNS 1");
                wr_mif.WriteLine("NAME char(40)");
                wr_mif.WriteLine("DATA");
                // Seven header lines have been written at this point.
                iProgress += 7;

                // output all the shapes
                ICollection ic = myShapes.Values;
                int iCnt = 0;
                foreach (MPShape ms in ic)
                {
                    if (myPM.ExportCloseAllShapes)
                    {
                        ms.Digitize(myMap);
                        // A closed region needs at least three corners; shapes with fewer are
                        // skipped entirely, writing nothing to either file.
                        if (ms.NumberOfCoords >= 3)
                        {
                            wr_mif.WriteLine("REGION 1");
                            // note: we add an extra point to close the shape
                            //       it's always safe to close a shape, so we do it.
                            // 
                            wr_mif.WriteLine(" {0}", ms.NumberOfCoords + 1);
                            iProgress += 2;
                            int n;
                            // One first coordinate plus NumberOfCoords clockwise steps gives the
                            // NumberOfCoords + 1 coordinate lines announced above.
                            MPCoord csa = ms.GetFirstCoordinate(out n);
                            WriteCoord(wr_mif, csa);
                            for (int i = 0; i < ms.NumberOfCoords; i++)
                            {
                                MPCoord cs1 = ms.MoveClockwise(ref n);
                                WriteCoord(wr_mif, cs1);
                                if (myProgressForm.Stopped())
                                {
                                    break;
                                }
                            }
                            // close the polygon
                            iProgress += ms.NumberOfCoords + 1;

                            // A saved colour of -1 means no line: pen pattern 1 is written, which
                            // import reads back as an invisible line.
                            if (ms.SavedLineColour == -1)
                            {
                                wr_mif.WriteLine(" PEN ({0},1,1)", ms.SavedLineThickness);
                            }
                            else
                            {
                                wr_mif.WriteLine(" PEN ({0},2,{1})", ms.SavedLineThickness, SwapColourByteOrder(ms.SavedLineColour));
                            }
                            // BRUSH pattern 1 reads back as no fill and pattern 2 as a visible
                            // fill, matching the styl > 1 test in ApplyPenBrush.
                            if (ms.SavedFillColour == -1)
                            {
                                wr_mif.WriteLine(" BRUSH (1,0)");
                            }
                            else
                            {
                                wr_mif.WriteLine(" BRUSH (2,{0})", SwapColourByteOrder(ms.SavedFillColour));
                            }
                            iProgress += 2;

                            // The name is written as the single MID column without quoting or
                            // truncation.
                            wr_mid.WriteLine(ms.Name);
                            myProgressForm.SetStatus(++iCnt, iProgress);
                        }
                    }
                    else
                    {
                        // test for just connecting the dots
                        List<MPCoord> csd = ms.DigitizePointsOnly(myMap);
                        // An open polyline needs at least two points to be written.
                        if ((csd != null) && (csd.Count >= 2))
                        {
                            // Uses the one-line "PLINE n" form, where n coordinate lines follow
                            // directly.
                            wr_mif.WriteLine("PLINE {0}", csd.Count);
                            foreach (MPCoord cs1 in csd)
                            {
                                WriteCoord(wr_mif, cs1);
                                if (myProgressForm.Stopped())
                                {
                                    break;
                                }
                            }
                            wr_mif.WriteLine(" PEN ({0},2,{1})", ms.SavedLineThickness, SwapColourByteOrder(ms.SavedLineColour));
                            iProgress += 3 + csd.Count;
                            wr_mid.WriteLine(ms.Name);
                            myProgressForm.SetStatus(++iCnt, iProgress);
                        }
                    } // myPM.ExportCloseAllShapes
                    if (myProgressForm.Stopped())
                    {
                        break;
                    }
                } // foreach shape
                if (!myProgressForm.Stopped())
                {
                    myProgressForm.Stop();
                    MessageBox.Show(null, "The selected shapes have been successfully exported.", 
                        "PriroMex: Export MapInfo", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception e)
            {
                // Errors such as an out-of-extent coordinate from WriteCoord land here, leaving
                // partly written files on disk.
                myProgressForm.Stop();
                MessageBox.Show(null, "There was an error during the export process:\n" + e.Message,
                    "PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on success, failure and cancellation alike: the writers are closed and the
                // method waits for the progress thread before dropping the form.
                myProgressForm.Stop();
                wr_mif.Close();
                wr_mid.Close();
                myProgressForm.WaitUntilThreadHasStopped();
                myProgressForm = null;
            }
        }

        // unlike Export, this exports all shapes in the entire map, and optionally
        // the pushpins with their data fields. Shapes without a name are given a
        // name prefixed with 'SHP'.
        //
        public void ExportAllShapes(string sFile, System.Collections.Hashtable myShapes, Map myMap, bool bPushpins)
        {
            // display the progress form
            myProgressForm = new ImportExportByteProgressForm(false, "MapInfo (MIF)",
                myMap.Shapes.Count + 1);
            // The form is sized from the map's shape count plus one, while UseLines is given the
            // hashtable's count.
            myProgressForm.UseLines(myShapes.Count);

            System.IO.StreamWriter wr_mif = new System.IO.StreamWriter(sFile, false);
            String sMid = System.IO.Path.ChangeExtension(sFile, ".mid");
            System.IO.StreamWriter wr_mid = new System.IO.StreamWriter(sMid, false);
            int iProgress = 0;
            try
            {
                projMapPoint = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
                projExternal = myPM.CreateProjection(); 
                m_Transformer = new OGRWrapper.Transformer(projMapPoint, projExternal);
                // note: 'DELIMITER' is what it says it is, must be a single character
                //       but the ',' characters in the MID file *must* be ',' if no
                //       other separator works...
                //
                wr_mif.WriteLine("VERSION 400");
                wr_mif.WriteLine("Charset \"WindowsLatin1\"");
                wr_mif.WriteLine("DELIMITER \",\"");
                wr_mif.WriteLine("COORDSYS " + projExternal.SaveProjectionToCoordSys());
                // Four header lines have been written; COLUMNS follows once the field list is
                // known.
                iProgress += 4;

                // first time through the list of shapes we are looking for
                // the number of fields to output. The field 'Name' is
                // explicit since pins need it, as does the 'Note' field
                //
                ArrayList fields = new ArrayList();
                // NAME is always column 0 and NOTE column 1 when pushpins are included; the
                // pushpin rows below depend on these two positions.
                fields.Add("NAME");
                if (bPushpins)
                {
                    fields.Add("NOTE");
                    // First pass: for every non-predefined pushpin dataset, the field names of its
                    // first matched record are collected, uppercased and added once. A dataset
                    // with no matched record contributes no columns.
                    foreach (DataSet ds in myMap.DataSets)
                    {
                        if ((ds.DataMapType == GeoDataMapType.geoDataMapPushpin) 
                            || (ds.DataMapType == GeoDataMapType.geoDataMapPushpinNative))
                        {
                            if (ds.HowCreated != GeoDataSetHowCreated.geoDataSetPredefined)
                            {
                                Recordset ros1 = ds.QueryAllRecords();
                                ros1.MoveFirst();
                                while (!ros1.EOF)
                                {
                                    if (ros1.IsMatched)
                                    {
                                        break;
                                    }
                                    ros1.MoveNext();
                                }
                                if (!ros1.EOF)
                                {
                                    // MapPoint reports if there are duplicate fields
                                    // so we needn't worry about collisions.
                                    //
                                    foreach (Field ofld in ros1.Fields)
                                    {
                                        string name = ofld.Name.ToUpper();
                                        bool bFound = false;
                                        // Linear search for an existing column, so a field name
                                        // repeated across datasets becomes a single column.
                                        for (int i = 0; ((i < fields.Count) && (!bFound)); i++)
                                        {
                                            if (name == (fields[i] as string))
                                            {
                                                bFound = true;
                                            }
                                        }
                                        if (!bFound)
                                        {
                                            fields.Add(name);
                                        }
                                    }
                                }
                                ros1 = null;
                            }
                        }
                    }
                    System.GC.Collect();
                }

                // Every column is declared char(40); values go through ConvertForOutput with a
                // 39-character limit.
                wr_mif.WriteLine("COLUMNS {0}", fields.Count);
                // Built as fields.Count - 1 copies of ", " for padding shape rows to the full
                // column count. Example: three fields give ", , ", so a shape row reads "SHP1, ,
                // ".
                string sBufCommas = "";
                for (int i = 0; i < fields.Count; i++)
                {
                    wr_mif.WriteLine("{0} char(40)", fields[i] as string); // hard coded is bad...
                    if (i > 0)
                    {
                        sBufCommas += ", ";
                    }
                }
                wr_mif.WriteLine("DATA");
                // Counts the COLUMNS line, the DATA line and one line per field.
                iProgress += (2 + fields.Count);
                myProgressForm.SetStatus(0, iProgress);

                // output all the shapes
                Shapes oShapes = myMap.Shapes;
                int iCntShape = 0;
                int iCntPoint = 0;       // need to track shape number separately
                // Walks every shape on the map, not only those in myShapes; the hashtable only
                // supplies saved styles and coordinates for shapes it names.
                foreach (Shape os in oShapes)
                {
                    // we accept any shape that has a usable format
                    //              NEW: or is a Circle.
                    if (ShapeController.IsShapeUsable(os) || (os.Type == GeoShapeType.geoShapeCircle))
                    {
                        string sName = os.Name; // if there is a name then use it as the label
                        bool bClockwise = false;
                        List<MPCoord> cs = null;
                        int iBrush, iPen;
                        uint iStroke;
                        bool bFill, bLine;
                        // Shapes known by name use the saved MPShape colours, where a negative
                        // value means none, and its digitised coordinates. Other shapes take their
                        // style from the map shape itself. Either way a hidden line gets stroke 1
                        // and colour 0.
                        if ((os.Name != null) && myShapes.ContainsKey(os.Name))
                        {
                            MPShape ms = myShapes[os.Name] as MPShape;
                            bFill = (ms.SavedFillColour >= 0);
                            iBrush = bFill ? ms.SavedFillColour : 0;
                            bLine = (ms.SavedLineColour >= 0);
                            iPen =  bLine ? ms.SavedLineColour: 0;
                            iStroke = (uint) (bLine? ms.SavedLineThickness : 1);
                            ms.Digitize(myMap);
                            cs = ms.CopyCoords();
                            bClockwise = ms.Clockwise;
                        }
                        else
                        {
                            bFill = os.Fill.Visible;
                            iBrush = bFill ? os.Fill.ForeColor : 0;
                            bLine = os.Line.Visible;
                            iPen = bLine ? os.Line.ForeColor : 0;
                            iStroke =  ((uint) (bLine? os.Line.Weight : 1));
                            cs = MPShape.DigitizeMPPoints(os, myMap, myPM);
                            // Orientation is only computed when regions will be written, since
                            // open polylines are output in stored order.
                            if ((cs != null) && myPM.ExportCloseAllShapes)
                            {
                                bClockwise = MPShape.IsClockwise(cs);
                            }
                        }
                        // add this here so that it appears in case above
                        if ((cs != null) && (cs.Count >= 2)) // 2 or more points in region that has been digitized
                        {
                            // ensure the name is set
                            if (os.Name == null)
                            {
                                // Unnamed or blank-named shapes are numbered SHP1, SHP2 and so on
                                // in the order they are written.
                                sName = "SHP" + System.Convert.ToString(++iCntPoint);
                            }
                            else
                            {
                                sName = os.Name.Trim();
                                if (sName.Length == 0)
                                {
                                    sName = "SHP" + System.Convert.ToString(++iCntPoint);
                                }
                            }

                            iProgress++;
                            if (myPM.ExportCloseAllShapes)
                            {
                                wr_mif.WriteLine("REGION 1");
                                // note: extra point to close the shape
                                //       it's always safe to close a shape, so we do it.
                                // 
                                wr_mif.WriteLine(" {0}", cs.Count + 1);
                                iProgress += 2;
                                MPCoord cs1 = cs[0];
                                // Clockwise shapes are written in stored order. Otherwise (n - i)
                                // % n reverses the order while still starting at index 0, for
                                // example 0, 3, 2, 1 for four points, so both directions start at
                                // cs[0] and the closing point written after the loop matches the
                                // first.
                                for (int i = 0; i < cs.Count; i++)
                                {
                                    MPCoord cs2;
                                    if (bClockwise)
                                    {
                                        cs2 = cs[i];
                                    }
                                    else
                                    {
                                        int x = (cs.Count - i) % cs.Count;
                                        cs2 = cs[x];
                                    }
                                    WriteCoord(wr_mif, cs2);
                                }
                                // close the region
                                WriteCoord(wr_mif, cs1);
                                iProgress += cs.Count + 1;

                                // Same pen and brush conventions as in Export: pattern 2 when
                                // visible, pattern 1 when hidden.
                                if (bLine)
                                {
                                    wr_mif.WriteLine(" PEN ({0},2,{1})", iStroke, SwapColourByteOrder(iPen));
                                }
                                else
                                {
                                    wr_mif.WriteLine(" PEN ({0},1,1)", iStroke);
                                }
                                if (bFill)
                                {
                                    wr_mif.WriteLine(" BRUSH (2,{0})", SwapColourByteOrder(iBrush));
                                }
                                else
                                {
                                    wr_mif.WriteLine(" BRUSH (1,0)");
                                }
                                iProgress += 2;
                              }
                            else
                            {
                                // Open polylines are written with the pen as pattern 2 even when
                                // bLine is false, in which case the colour is 0.
                                wr_mif.WriteLine("PLINE {0}", cs.Count);
                                foreach (MPCoord cs1 in cs)
                                {
                                    WriteCoord(wr_mif, cs1);
                                }
                                wr_mif.WriteLine(" PEN ({0},2,{1})", iStroke, SwapColourByteOrder(iPen));
                                iProgress += 3 + cs.Count;
                            }
                            // Padding commas give the shape row the same column count as pushpin
                            // rows, with only the name filled in.
                            wr_mid.WriteLine(sName + sBufCommas);
                        }
                        myProgressForm.SetStatus(++iCntShape, iProgress);
                    }
                    if (myProgressForm.Stopped())
                    {
                        break;
                    }
                } // foreach shape
                // Pushpins are only written if the shape pass was not cancelled.
                if (!myProgressForm.Stopped())
                {
                    if (bPushpins)
                    {
                        foreach (DataSet ds in myMap.DataSets)
                        {
                            if ((ds.DataMapType == GeoDataMapType.geoDataMapPushpin)
                                || (ds.DataMapType == GeoDataMapType.geoDataMapPushpinNative))
                            {
                                if (ds.HowCreated != GeoDataSetHowCreated.geoDataSetPredefined)
                                {
                                    // Second pass over the same datasets: each matched record
                                    // becomes one POINT object and one MID row.
                                    Recordset ros2 = ds.QueryAllRecords();
                                    ros2.MoveFirst();
                                    while (!ros2.EOF)
                                    {
                                        if (ros2.IsMatched)
                                        {
                                            Pushpin pp = ros2.Pushpin;
                                            MPCoord cd = new MPCoord(pp.Location);
                                            // WriteCoord supplies the leading spaces and the line
                                            // end, so the record reads "POINT  x y" on one line.
                                            wr_mif.Write("POINT");
                                            WriteCoord(wr_mif, cd);
                                            // Adding 32 is undone by ParseSymbolName on import;
                                            // colour 0 and size 10 are fixed.
                                            wr_mif.WriteLine(" SYMBOL ({0},0,10 )", pp.Symbol + 32);
                                            iProgress += 2;
                                            // assuming name and note are mapped to first two column values
                                            // and that all other values in note are to be strings
                                            string[] sVals = new string[fields.Count];
                                            sVals[0] = pp.Name;
                                            sVals[1] = ConvertForOutput(pp.Note, 39, ',');
                                            // Each record field fills the column with the same
                                            // uppercase name; a field called NAME or NOTE replaces
                                            // the values placed at positions 0 and 1.
                                            foreach (Field ofld in ros2.Fields)
                                            {
                                                string name = ofld.Name.ToUpper();
                                                bool bFound = false;
                                                for (int i = 0; ((i < fields.Count) && (!bFound)); i++)
                                                {
                                                    if (name == (fields[i] as string))
                                                    {
                                                        // Convert.ToString turns a null field value into an
                                                        // empty string before truncation and quoting.
                                                        sVals[i] = ConvertForOutput(Convert.ToString(ofld.Value), 39, ',');
                                                        bFound = true;
                                                    }
                                                }
                                            }
                                            // write them all out, separated by commas
                                            for (int i = 0; i < sVals.Length - 1; i++)
                                            {
                                                // Fields are joined with ',', matching the DELIMITER
                                                // declared in the MIF header.
                                                wr_mid.Write("{0},", sVals[i]);
                                            }
                                            wr_mid.WriteLine("{0}", sVals[sVals.Length - 1]);
                                            pp = null;

                                            iProgress++;
                                            myProgressForm.SetStatus(iCntPoint, iProgress);
                                        }
                                        ros2.MoveNext();
                                        // Checked after every record so that cancelling stops the
                                        // dataset loop promptly; the outer loop checks again
                                        // below.
                                        if (myProgressForm.Stopped())
                                        {
                                            break;
                                        }
                                    }
                                    ros2 = null;
                                }
                            }
                            if (myProgressForm.Stopped())
                            {
                                break;
                            }
                            System.GC.Collect();
                        }
                    }
                    // The success message appears only when nothing was cancelled; a cancel just
                    // ends the export with the files as written so far.
                    if (!myProgressForm.Stopped())
                    {
                        myProgressForm.Stop();
                        MessageBox.Show(null, "The selected shapes have been successfully exported.", 
                            "PriroMex: Export MapInfo", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception e)
            {
                myProgressForm.Stop();
                MessageBox.Show(null, "There was an error during the export process:\n" + e.Message,
                    "PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                myProgressForm.Stop();
                wr_mif.Close();
                wr_mid.Close();
                myProgressForm.WaitUntilThreadHasStopped();
                myProgressForm = null;
            }
        }
    }
}
