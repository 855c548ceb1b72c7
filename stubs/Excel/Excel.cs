// Stand-in for Microsoft Excel's interop assembly (Microsoft.Office.Interop.Excel), which cannot be had
// on these machines. It keeps workbooks, sheets and cell values in memory and, once the application
// is visible, prints each value it receives (sheet, cell, value) as Excel would show it to the user.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    public enum XlSheetType { xlWorksheet = -4167 }

    public interface Application
    {
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
    }

    public class ApplicationClass : Application
    {
        private readonly Workbooks _workbooks;

        public ApplicationClass()
        {
            _workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }

        public Workbooks Workbooks { get { return _workbooks; } }
    }

    public class Workbooks
    {
        private readonly Application _app;

        internal Workbooks(Application app)
        {
            _app = app;
        }

        public Workbook Add(object Template)
        {
            // Template is ignored here, whereas Excel builds the new workbook from it.
            return new Workbook(_app);
        }
    }

    public class Workbook
    {
        private readonly Sheets _sheets;

        internal Workbook(Application app)
        {
            _sheets = new Sheets(app);
        }

        public Sheets Worksheets { get { return _sheets; } }
    }

    public class Sheets
    {
        private readonly Application _app;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal Sheets(Application app)
        {
            _app = app;
            _sheets.Add(new Worksheet(app, "Sheet1"));
        }

        public int Count { get { return _sheets.Count; } }

        public object this[object Index] { get { return _sheets[Convert.ToInt32(Index) - 1]; } }

        public object Add(object Before, object After, object Count, object Type)
        {
            Worksheet sheet = new Worksheet(_app, "Sheet" + (_sheets.Count + 1));
            // Before, Count and Type are ignored, and exactly one sheet is added, at the end
            // unless After names a sheet; Excel adds Count sheets and, when neither Before nor
            // After is given, puts them before the active sheet.
            int at = After is Worksheet ? _sheets.IndexOf((Worksheet)After) + 1 : _sheets.Count;
            _sheets.Insert(at, sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        private readonly Application _app;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal Worksheet(Application app, string name)
        {
            _app = app;
            Name = name;
        }

        private string _name;

        // Excel refuses a sheet name longer than 31 characters or holding one of : \ / ? * [ ]
        public string Name
        {
            get { return _name; }
            set
            {
                // An empty name, or one that another sheet already has, passes here, though Excel
                // refuses both.
                if (value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0)
                    throw new COMException("The sheet name is not valid.", unchecked((int)0x800A03EC));
                _name = value;
            }
        }

        public Range Cells { get { return new Range(this, 1, 1, 1, 1); } }

        public Range Rows { get { return new Range(this, 1, 1, 1, 1); } }

        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = (Range)Cell1, last = (Range)Cell2;
            return new Range(this, Math.Min(first.Row, last.Row), Math.Min(first.Column, last.Column),
                Math.Max(first.Row, last.Row), Math.Max(first.Column, last.Column));
        }

        /// <summary>
        /// The value of a cell, e.g. Value(2, 1) for A2; null when empty.
        /// </summary>
        public object Value(int row, int column)
        {
            object value;
            Values.TryGetValue(Address(row, column), out value);
            return value;
        }

        internal void SetValue(int row, int column, object value)
        {
            string address = Address(row, column);
            Values[address] = value;
            if (_app.Visible)
                Console.WriteLine("{0}!{1} = {2}", Name, address, value);
        }

        private static string Address(int row, int column)
        {
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row;
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _lastRow, _lastColumn;
        private readonly Font _font = new Font();

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        internal int Row { get; private set; }

        internal int Column { get; private set; }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1;
                if (ColumnIndex == Missing.Value)
                    return new Range(_sheet, row, 1, row, 16384);
                int column = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(_sheet, row, column, row, column);
            }
        }

        public object Value
        {
            // Only the range's first cell is read, even for a larger range, where Excel returns a
            // two-dimensional array.
            get { return _sheet.Value(Row, Column); }
            set
            {
                // A block fills the whole range; cells beyond the block get #N/A, as in Excel.
                object[,] block = value as object[,];
                for (int r = 0; r <= _lastRow - Row; r++)
                    for (int c = 0; c <= _lastColumn - Column; c++)
                        _sheet.SetValue(Row + r, Column + c, block == null ? value
                            : r < block.GetLength(0) && c < block.GetLength(1) ? block[r, c] : "#N/A");
            }
        }

        public Font Font { get { return _font; } }
    }

    public class Font
    {
        /// <summary>
        /// Only stored here; unlike Excel, it formats nothing.
        /// </summary>
        public object Bold { get; set; }
    }
}
