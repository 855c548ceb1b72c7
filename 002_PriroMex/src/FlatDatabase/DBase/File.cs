/*
 * Tables are built by calling Create, then for each record AppendRecord, WriteField per column and
 * SaveRecord, and finally Close. Create writes the header with a record count of zero, and Close
 * seeks back and writes it again with the real count. A record is built in a space-filled buffer
 * and reaches the file only when SaveRecord is called. Every column is stored as a character
 * field, whatever its DataType. DBFReader parses the same header and field structs through
 * ReadStruct and decodes the text with Ansi.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FlatDatabase.DBase
{
    /// <summary>
    /// Writes a dBASE III table: header, field descriptors, 0x0D, records each led by a deletion
    /// flag, and 0x1A at the end. The record count is written on Close.
    /// </summary>
    public class File
    {
        /// <summary>
        /// Shared with DBFReader so field bytes are written and read with the same single-byte code
        /// page; one byte per character keeps a field's width in bytes equal to its width in
        /// characters.
        /// </summary>
        internal static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        /// <summary>
        /// Null whenever no table is open; AppendRecord, SaveRecord and Close do nothing and return
        /// false (or just return) in that state.
        /// </summary>
        private FileStream _stream;
        private ColumnInfo[] _columns;
        /// <summary>
        /// The record being built; null between SaveRecord and the next AppendRecord, so WriteField
        /// fails outside that window.
        /// </summary>
        private byte[] _record;
        /// <summary>
        /// Counted by SaveRecord and stored in the file only when Close rewrites the header.
        /// </summary>
        private uint _recordCount;

        public File()
        {
        }

        public bool Create(string filename, ColumnInfo[] columns)
        {
            // Finishes any table already open, with its end marker and final header, before this
            // one replaces it.
            Close();
            try
            {
                _columns = columns;
                _recordCount = 0;
                _stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                // _columns must already be set, because the header length and record length are
                // derived from it.
                WriteHeader();
                foreach (ColumnInfo col in columns)
                {
                    DBF_FILEFIELD_3 field = new DBF_FILEFIELD_3();
                    field.title = col.Name;
                    field.type = 'C';
                    field.unused0 = new byte[4];
                    // The width is stored as one byte, so a Length above 255 keeps only its low
                    // byte.
                    field.length = (byte)col.Length;
                    field.unused1 = new byte[14];
                    WriteStruct(field);
                }
                // Marks the end of the field descriptors; DBFReader stops reading descriptors at
                // this byte.
                _stream.WriteByte(0x0D);
                return true;
            }
            catch
            {
                // On failure the stream is closed without the end marker or a header rewrite, and
                // Close will then do nothing because _stream is null.
                if (_stream != null)
                    _stream.Close();
                _stream = null;
                return false;
            }
        }

        public bool AppendRecord()
        {
            if (_stream == null)
                return false;
            // One deletion-flag byte plus every column width: widths 10 and 5 give 16 bytes.
            // Filling with spaces leaves the flag as "not deleted" and pads every unwritten field.
            _record = new byte[RecordLength];
            for (int i = 0; i < _record.Length; i++)
                _record[i] = (byte)' ';
            return true;
        }

        public bool WriteField(ColumnInfo field, string value)
        {
            if (_record == null)
                return false;
            // Offset 0 holds the deletion flag, so the fields start at 1 and follow in column
            // order: with widths 10 and 5 the second field starts at 11.
            int offset = 1;
            foreach (ColumnInfo col in _columns)
            {
                // Compared by reference: the argument must be the same ColumnInfo object given to
                // Create, or nothing is written and false is returned.
                if (col == field)
                {
                    byte[] text = Ansi.GetBytes(value ?? "");
                    // Longer text is cut at the column width and shorter text is padded with
                    // spaces; null gives an all-space field.
                    for (int i = 0; i < col.Length; i++)
                        _record[offset + i] = i < text.Length ? text[i] : (byte)' ';
                    return true;
                }
                offset += col.Length;
            }
            return false;
        }

        public bool SaveRecord()
        {
            if (_stream == null || _record == null)
                return false;
            _stream.Write(_record, 0, _record.Length);
            _record = null;
            _recordCount++;
            return true;
        }

        /// <summary>
        /// Appends 0x1A after the last record, then overwrites the header in place; its size does
        /// not depend on the count, so nothing else moves. The finally block closes the stream even
        /// when these writes fail.
        /// </summary>
        public void Close()
        {
            if (_stream == null)
                return;
            try
            {
                _stream.WriteByte(0x1A);
                _stream.Seek(0, SeekOrigin.Begin);
                WriteHeader();
            }
            finally
            {
                _stream.Close();
                _stream = null;
                _record = null;
            }
        }

        private int RecordLength
        {
            get
            {
                // Starts at 1 for the deletion flag.
                int length = 1;
                foreach (ColumnInfo col in _columns)
                    length += col.Length;
                return length;
            }
        }

        private void WriteHeader()
        {
            DateTime now = DateTime.Now;
            DBF_FILEHEADER_3 header = new DBF_FILEHEADER_3();
            header.version = 3;
            header.lastupdate.yy = (byte)(now.Year - 1900);
            header.lastupdate.mm = (byte)now.Month;
            header.lastupdate.dd = (byte)now.Day;
            header.recordcount = _recordCount;
            // 32 header bytes, 32 per field descriptor and the 0x0D terminator: two columns give
            // 97.
            header.headerlength = (ushort)(32 + 32 * _columns.Length + 1);
            header.recordlength = (ushort)RecordLength;
            header.unused = new byte[16];
            WriteStruct(header);
        }

        private void WriteStruct(object data)
        {
            // Marshal.SizeOf takes the byte count from the struct's marshalling layout, and the
            // buffer is pinned so that StructureToPtr can write into it.
            byte[] bytes = new byte[Marshal.SizeOf(data)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(data, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            _stream.Write(bytes, 0, bytes.Length);
        }

        // the struct laid out at offset in data, as WriteStruct writes it
        internal static T ReadStruct<T>(byte[] data, int offset)
        {
            // Throws rather than reading past the array, so DBFReader's catch turns a short file
            // into an early stop.
            if (offset < 0 || offset + Marshal.SizeOf(typeof(T)) > data.Length)
                throw new EndOfStreamException();
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
