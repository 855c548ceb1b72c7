using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using OGRWrapper;
using KMLLib;

using Interop.MapPoint;
// This code supports export of pushpin data to
// Excel.
// - Pushpins in each shape will appear on their own worksheets

namespace PriroMex
{
    /// <summary>
    /// Export only: CanImport returns false and Import does nothing. One instance handles one
    /// workbook at a time through _book and _app.
    /// </summary>
    class ImportExportExcel : IImportExport, IDisposable
    {
        // Pushpin column constants
        const Int32 COLUMN_PUSHPIN_SHAPE = 1;
        const Int32 COLUMN_PUSHPIN_NAME = 2;
        const Int32 COLUMN_PUSHPIN_LONGITUDE = 3;
        const Int32 COLUMN_PUSHPIN_LATITUDE = 4;
        const Int32 COLUMN_PUSHPIN_DSNAME = 5;
        const Int32 COLUMN_PUSHPIN_SYMBOL = 6;
        const Int32 COLUMN_PUSHPIN_NOTE = 7;
        /// <summary>
        /// The last fixed column number equals the count of fixed columns, because numbering starts
        /// at 1.
        /// </summary>
        const Int32 COLUMN_PUSHPIN_MAX = 7;

        // =================================================
        // Member data
        // =================================================
        Map myMap;
        ParameterModel myPM;

        // Excel references
        Workbook _book;
        Microsoft.Office.Interop.Excel.Application _app;
        CultureInfo _oldCI;

        // Working data
        private System.Collections.Hashtable htKeyList;
        int nNextNewColumn;

        bool is_disposed;

        // =================================================
        // CONSTRUCTION
        // =================================================
        public ImportExportExcel(ParameterModel pm)
        {
            myPM = pm;
            _book = null;
            _app = null;
        }

        // Dispose
        protected virtual void Dispose(bool disposing)
        {
            // Only references are cleared. The Excel instance and its workbook stay open for the
            // user.
            if (!is_disposed)
            {
                _book = null;
                _app = null;
                myMap = null;
                myPM = null;
            }

            is_disposed = true;
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(Boolean disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // finaliser
        ~ImportExportExcel()
        {
            Dispose(false);
        }

        // =================================================
        // PROPERTIES
        // =================================================
        public Map Map
        {
            set { myMap = value; }
        }
        public string FormatName
        {
            get { return " the Excel workbook"; }
        }

        public bool CanImport() { return false; }
        public bool CanExport() { return true; }


        // Look up the specified column in the
        //  hashtable. If not found, add a new column header
        //  to the specified sheed and add a mapping entry
        // for next time
        private int FindColumn(string sKey, Microsoft.Office.Interop.Excel.Worksheet osheet)
        {
            // Lookup is by exact field name. A new name takes the next free column and gets its
            // header written in row 1 at once. Data rows are only written later in one block.
            if (htKeyList.ContainsKey(sKey))
            {
                // key found in the list -return mapped column
                return (int)htKeyList[sKey];
            }

            // Key not found in the list:
            // Add it to the list and return
            // next free (mapped) column
            int nColumn = nNextNewColumn++;

            // Mapping entry
            htKeyList[sKey] = nColumn;

            // Write new column heading
            WriteExcelText(osheet, 1, nColumn, sKey);

            return nColumn;
        }


        // INTERFACE IMPLEMENTATION:
        // =================================================
        // IMPORT
        // =================================================

        public void Import(string sFile)
        {
        }

        // =================================================
        // EXPORT
        // =================================================
        public void Export(string sFile, Hashtable myShapes, Map myMap)
        {
            ImportExportByteProgressForm fTemp =
                new ImportExportByteProgressForm(false, "Excel", myShapes.Count);

            // Not by region
            // start a new workbook for this task
            StartNewWorkbook();
            // If StartNewWorkbook failed, _book is null and ExportShapePins returns false for each
            // shape without touching Excel.
            try
            {
                int nProgress = 0;
                Interop.MapPoint.Shape oshp;

                foreach (MPShape ss in myShapes.Values)
                {
                    // Shapes that cannot be found on the map are skipped but still advance the
                    // progress count.
                    oshp = ss.Find_MapPointShape(myMap);
                    if (oshp != null)
                        ExportShapePins(ss.Name, oshp);

                    nProgress++;
                    // Cancellation is checked after each shape has been written. A cancelled run
                    // shows no success message but still reaches FinishWorkbook.
                    if (fTemp.Stopped()) break;
                    fTemp.SetStatus(nProgress, 0);
                }

                if (!fTemp.Stopped())
                {
                    fTemp.Stop();
                    System.Windows.Forms.MessageBox.Show(null, "The selected pushpins have been successfully exported.",
                        "PriroMex: Excel Pushpin Export", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                fTemp.Stop();
                System.Windows.Forms.MessageBox.Show(null, "There was an error during the pushpin export process:\n"
                    + e.Message, "PriroMex: Export Error", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);

            }
            // This runs after success, cancellation and errors alike. It drops the Excel
            // references and restores the culture, and the visible Excel window keeps the
            // workbook.
            FinishWorkbook();

            fTemp.Stop();
            fTemp.WaitUntilThreadHasStopped();
            fTemp = null;
        }

        // Export the pushpins of all usable shapes on the map,
        // each shape on its own worksheet
        public void ExportAllShapes(string sFile, Hashtable myShapes, Map myMap, bool bPushpins)
        {
            ImportExportByteProgressForm fTemp =
                new ImportExportByteProgressForm(false, "Excel", myMap.Shapes.Count + 1);

            // Not by region
            // start a new workbook for this task
            StartNewWorkbook();
            try
            {
                int nProgress = 0;
                string sName;

                foreach (Interop.MapPoint.Shape oshp in myMap.Shapes)
                {
                    if ((oshp != null) && (ShapeController.IsShapeUsable(oshp)))
                    {
                        // Determine a name
                        if (oshp.Name == null)
                            sName = "SHP" + System.Convert.ToString(nProgress + 1);
                        else
                        {
                            sName = oshp.Name.Trim();
                            // Names shorter than three characters, measured before trimming, are
                            // replaced. The replacement is SHP plus the 1-based position in
                            // myMap.Shapes, and unusable shapes also advance that count. Example:
                            // the third shape becomes "SHP3".
                            if (oshp.Name.Length < 3)
                                sName = "SHP" + System.Convert.ToString(nProgress + 1);
                        }

                        // Add a worksheet for this shape's pushpins
                        ExportShapePins(sName, oshp);
                    }

                    nProgress++;
                    if (fTemp.Stopped()) break;
                    fTemp.SetStatus(nProgress, 0);
                }

                if (!fTemp.Stopped())
                {
                    fTemp.Stop();
                    System.Windows.Forms.MessageBox.Show(null, "The selected pushpins have been successfully exported.",
                        "PriroMex: Excel Pushpin Export", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                fTemp.Stop();
                System.Windows.Forms.MessageBox.Show(null, "There was an error during the pushpin export process:\n"
                    + e.Message, "PriroMex: Export Error", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);

            }
            FinishWorkbook();

            fTemp.Stop();
            fTemp.WaitUntilThreadHasStopped();
            fTemp = null;
        }

        private bool StartNewWorkbook()
        {
            //   - open Excel
            // - select a new workbook
            // - select a new worksheet
            _oldCI = Thread.CurrentThread.CurrentCulture; ;
            // Every Excel call in this export runs under en-US. The previous culture is kept in
            // _oldCI and must be restored on each exit path: here on failure, otherwise in
            // FinishWorkbook.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            _book = null;

            // get Excel
            if (_app == null)
            {
                try
                {
                    _app = new ApplicationClass();
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(null, "Could not open Excel\n" +
                        "Is it installed properly?", "PriroMex: Excel Start Error",
                            System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Error);
                    Thread.CurrentThread.CurrentCulture = _oldCI;
                    return false;
                }
                // Excel is made visible so the user can see and save the new workbook. Nothing
                // here saves it to a file.
                _app.Visible = true;
            }

            // Create new workbook
            _book = CreateNewWorkBook(_app);
            if (_book == null)
            {
                Thread.CurrentThread.CurrentCulture = _oldCI;
                return false;
            }

            return true;
        }

        // Export Pushpin data for the specified shape
        //  in a worksheet with the specified shape name
        // Any new columns are added to the header row
        // as they are encountered.
        private bool ExportShapePins(string sName, Interop.MapPoint.Shape oshp)
        {
            // This count must match the seven header cells written below and the seven fixed cells
            // added to each data row.
            const int NUM_DEFAULT_COLS = COLUMN_PUSHPIN_MAX; //Shape, Pushpin, Longitude, Latitude, Dataset, Symbol, Note
            // Both references are set only by a successful StartNewWorkbook.
            if (_app == null || _book == null)
                return false;

            // Get new or default sheet for the pushpins
            Worksheet pushpins = GetNewWorksheet(_book, sName);
            // Excel refused the sheet, e.g. its name, and the user has been told: on to the next shape
            if (pushpins == null)
                return false;

            // Initialise for current export
            int nRow_Pushpin = 2; // Row 1 has the headers
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_SHAPE, "Shape");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_NAME, "Pushpin");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_LONGITUDE, "Longitude");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_LATITUDE, "Latitude");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_DSNAME, "Dataset");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_SYMBOL, "Symbol");
            WriteExcelText(pushpins, 1, COLUMN_PUSHPIN_NOTE, "Note");
            WriteBoldRow(pushpins, 1, true);
            // These are the fixed columns, extras will be added
            // as needed
            nNextNewColumn = NUM_DEFAULT_COLS + 1;
            htKeyList = new Hashtable();


            List<List<object>> excelData = new List<List<object>>();
            int iDataRows = 0;
            int iDataCols = NUM_DEFAULT_COLS;

            // Iterate through DataSets
            foreach (DataSet ds in myMap.DataSets) {
                // Newly created datasets are never queried. Among the others, only KML and
                // shapefile layers contribute pins.
                if (ds.HowCreated != GeoDataSetHowCreated.geoDSNewlyCreated) {

                    if (ds.DataMapType == GeoDataMapType.geoDataMapTypeKML ||
                        ds.DataMapType == GeoDataMapType.geoDataMapTypeShapeFile) {
                            // Only imported shape files and KML layers are
                            // queried for the pushpins inside the shape
                            Recordset rs = ds.QueryShape(oshp);

                            // Iterate through Recordset
                            rs.MoveFirst();
                            while (!rs.EOF) {
                                if (rs.IsMatched) {
                                    Pushpin oPin = rs.Pushpin;
                                    string sPinName = oPin.Name.Trim();
                                    Location l = oPin.Location;

                                    // The fixed cells must be added in header order, Shape through
                                    // Note. Recordset fields are appended only for pins whose
                                    // trimmed name is not empty; unnamed pins get just the fixed
                                    // columns.
                                    List<object> tempRow = new List<object>();
                                    // Write the default cells
                                    tempRow.Add(sName);
                                    tempRow.Add(sPinName);
                                    // Longitude comes before latitude, matching header columns 3
                                    // and 4.
                                    tempRow.Add(l.Longitude);
                                    tempRow.Add(l.Latitude);
                                    tempRow.Add(ds.Name);
                                    tempRow.Add(oPin.Symbol);
                                    tempRow.Add(oPin.Note);

                                    // These extra cells are based upon the fields
                                    // present in the recordset dbase file.

                                    if (sPinName.Length > 0)
                                    {
                                        // Iterate each field in the recordset, writing
                                        //  to the excel worksheet. Create a new column for
                                        // each recordset field that is not yet mapped.
                                        foreach (Field oField in rs.Fields)
                                        {
                                            if (oField != null)
                                            {
                                                // A field whose name or value cannot be read leaves
                                                // its cell empty, and the remaining fields of the
                                                // record are still written.
                                                try
                                                {
                                                    string sFieldName = oField.Name;
                                                    int nColumn = FindColumn(sFieldName, pushpins);

                                                    //prepend the Shape Data to the data rows
                                                    while (tempRow.Count < nColumn)
                                                    {
                                                        tempRow.Add(null);
                                                    }
                                                    // iDataCols tracks the widest row seen so the final
                                                    // range covers every mapped field column. Shorter
                                                    // rows are padded with null when the array is built.
                                                    if (nColumn > iDataCols) { iDataCols = nColumn; }
                                                    tempRow[nColumn - 1] = oField.Value;

                                                }
                                                catch { }
                                            }
                                        } // field iterator
                                    }

                                    excelData.Add(tempRow);

                                    // clear the references to the pushpin for the next field
                                    l = null;
                                    oPin = null;
                                    nRow_Pushpin++;
                                    iDataRows++;

                                }
                                // MoveNext sits outside the IsMatched test, so unmatched records
                                // are stepped over rather than read again.
                                rs.MoveNext();
                            }
                        // clear the recordset for the next iteration
                        rs = null;

                        // Workaround for MPSS problems with dbase file pushpin data
                        // Garbage Collection must be explicitly called here to ensure the
                        // clean up of all intermediate recordsets
                        GC.Collect();

                    }
                }
            } // dataset iterator
               // All pushpins done!
            if (iDataRows > 0)
                WriteExcelArray(pushpins, 2, 1, iDataRows + 1, iDataCols, excelData);
            pushpins = null;
            return true;
        }


        internal void FinishWorkbook()
        {

            _book = null;
            // With _app cleared, the next export starts a new Excel instance.
            _app = null;
            // reset
            Thread.CurrentThread.CurrentCulture = _oldCI;
        }

        private Workbook CreateNewWorkBook(Microsoft.Office.Interop.Excel.Application app)
        {
            // Create new workbook
            Workbook book = null;

            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    book = app.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                    // Done!
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    // Only the low 16 bits of the HRESULT are compared, so the busy code matches
                    // whatever the upper bits hold. A busy Excel is retried every 500 ms with no
                    // limit. The loop ends only on success or on a different COM error.
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(null, "Error whilst trying to create a new workbook in Excel.\n" +
                            "Error Message: " + ce.Message, "MPCluster: Excel Error",
                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }

            }
            return book;
        }

        private Worksheet CreateNewWorksheet(Workbook book, string name)
        {
            // Create new sheet in the book
            Worksheet sheet = null;
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    // New sheets are added after the current last sheet, so worksheet order
                    // follows export order. A non-busy error, such as Excel rejecting the name,
                    // shows a message and returns null.
                    sheet = (book.Worksheets.Add(System.Reflection.Missing.Value,
                        book.Worksheets[book.Worksheets.Count], 1,
                            XlSheetType.xlWorksheet)) as Worksheet;
                    sheet.Name = name;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(null, "Error whilst trying to create a new worksheet in Excel.\n" +
                            "Error Message: " + ce.Message, "MPCluster: Excel Error",
                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }

            }
            return sheet;
        }
        private Worksheet GetNewWorksheet(Workbook book, string name)
        {
            bool bNotDone = true;
            Worksheet sheet = null;
            while (bNotDone)
            {
                // Expecting a brand-new file, but if for
                // some reason there is a worksheet called Sheet1
                // use that one.
                try
                {
                    // The default sheet is reused only when the book has exactly one sheet and its
                    // name is "sheet1" in any case. Once it is renamed, later shapes always get a
                    // new sheet.
                    if (book.Worksheets.Count == 1)
                    {
                        object index = 1;
                        sheet = book.Worksheets[index] as Worksheet;
                        if (sheet.Name.ToLower() == "sheet1")
                        {
                            sheet.Name = name;
                            return sheet;
                        }
                    }
                    // Otherwise add a new worksheet
                    sheet = CreateNewWorksheet(book, name);
                    return sheet;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(null, "Error whilst trying to create a new worksheet in Excel.\n" +
                            "Error Message: " + ce.Message, "MPCluster: Excel Error",
                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }
            }
            return sheet;
        }
        //***************************************
        // Excel writing methods
        // The following will write an item of data with the type conversions 
        // required by Excel.
        //
        //**************************************

        // Make the specified row bold or not bold
        internal void WriteBoldRow(Worksheet sh, int row, bool bBold)
        {
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    ((Range)sh.Rows[row, System.Reflection.Missing.Value]).Font.Bold = bBold;
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        // Non-busy errors propagate to the export loop's catch, which stops the
                        // progress window and shows the message.
                        throw ce;
                    }
                }
            }
        }

        // Method to write a rectangular 2d array to Excel
        internal void WriteExcelArray(Worksheet sh, int r1, int c1, int r2, int c2, List<List<object>> data) {
            int width = c2 - c1 + 1;

            // Rows come from data.Count and columns from the requested range width. The caller
            // must pass r2 and c2 so the range has the same shape.
            object[,] odata = new object[data.Count, width];
            for (int i = 0; i < data.Count; i++) {
                for (int j = 0; j < width; j++) {
                    if (data[i].Count > j) {
                        odata[i, j] = data[i][j];
                    } else {
                        odata[i, j] = null;
                    }
                }
            }

            bool bNotDone = true;
            while (bNotDone) {
                try {
                    // The whole block goes to Excel in one Range assignment instead of one COM
                    // call per cell. Cells beyond a row's length are already null in odata.
                    sh.get_Range(sh.Cells[r1, c1], sh.Cells[r2, c2]).Value = odata;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else {
                        throw ce;
                    }
                }
            }
        }

        // Method to write a single text value to Excel
        internal void WriteExcelText(Worksheet sh, int r, int c, string sval)
        {
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    ((Range)sh.Cells[r, c]).Value = sval;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        throw ce;
                    }
                }
            }
        }

        // Method to write a single floating point value to Excel
        internal void WriteExcelDouble(Worksheet sh, int r, int c, double lfval)
        {
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    ((Range)sh.Cells[r, c]).Value = lfval;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        throw ce;
                    }
                }
            }
        }
        internal void WriteExcelInt(Worksheet sh, int r, int c, int ival)
        {
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    ((Range)sh.Cells[r, c]).Value = ival;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        throw ce;
                    }
                }
            }
        }

        // Method to write a single value of any type to Excel
        internal void WriteExcelValue(Worksheet sh, int r, int c, object obj)
        {
            bool bNotDone = true;
            while (bNotDone)
            {
                try
                {
                    ((Range)sh.Cells[r, c]).Value = obj;
                    // Done
                    bNotDone = false;
                }
                catch (System.Runtime.InteropServices.COMException ce) // COM Error
                {
                    if ((ce.ErrorCode & 0xFFFF) == 0xC472) // C472 means excel is busy
                    {
                        Thread.Sleep(500);
                        bNotDone = true;
                    }
                    else
                    {
                        throw ce;
                    }
                }
            }
        }
    }

}
