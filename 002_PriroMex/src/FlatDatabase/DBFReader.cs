using System;
using System.Collections.Generic;
using System.IO;

namespace FlatDatabase
{
    /// <summary>
    /// Reads the dBASE table beside a shapefile and gives each record's fields as text,
    /// one "NAME: value" line per field.
    /// </summary>
    public class DBFReader
    {
        private List<string> _memos = new List<string>();

        public DBFReader()
        {
        }

        /// <summary>
        /// Reads the .dbf beside the given .shp and releases the file. A missing or unreadable
        /// table leaves no records.
        /// </summary>
        public void OpenSHP(string shpFileName)
        {
            _memos = new List<string>();
            try
            {
                byte[] data = System.IO.File.ReadAllBytes(Path.ChangeExtension(shpFileName, ".dbf"));
                DBase.DBF_FILEHEADER_3 header = DBase.File.ReadStruct<DBase.DBF_FILEHEADER_3>(data, 0);

                List<DBase.DBF_FILEFIELD_3> fields = new List<DBase.DBF_FILEFIELD_3>();
                for (int pos = 32; pos + 32 <= header.headerlength && data[pos] != 0x0D; pos += 32)
                    fields.Add(DBase.File.ReadStruct<DBase.DBF_FILEFIELD_3>(data, pos));

                for (uint rec = 0; rec < header.recordcount; rec++)
                {
                    int offset = header.headerlength + (int)rec * header.recordlength + 1;
                    List<string> lines = new List<string>();
                    foreach (DBase.DBF_FILEFIELD_3 field in fields)
                    {
                        lines.Add(field.title + ": " + DBase.File.Ansi.GetString(data, offset, field.length).Trim());
                        offset += field.length;
                    }
                    _memos.Add(string.Join("\r\n", lines.ToArray()));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The zero-based record's fields, or "" when there is no such record.
        /// </summary>
        public string FetchMemo(uint recordIndex)
        {
            if (recordIndex >= _memos.Count)
                return "";
            return _memos[(int)recordIndex];
        }
    }
}
