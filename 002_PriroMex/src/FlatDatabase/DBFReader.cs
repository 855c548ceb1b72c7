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
                uint recordCount = BitConverter.ToUInt32(data, 4);
                int headerLength = BitConverter.ToUInt16(data, 8);
                int recordLength = BitConverter.ToUInt16(data, 10);

                List<string> names = new List<string>();
                List<int> lengths = new List<int>();
                for (int pos = 32; pos + 32 <= headerLength && data[pos] != 0x0D; pos += 32)
                {
                    names.Add(DBase.File.Ansi.GetString(data, pos, 11).TrimEnd('\0'));
                    lengths.Add(data[pos + 16]);
                }

                for (uint rec = 0; rec < recordCount; rec++)
                {
                    int offset = headerLength + (int)rec * recordLength + 1;
                    List<string> lines = new List<string>();
                    for (int i = 0; i < names.Count; i++)
                    {
                        lines.Add(names[i] + ": " + DBase.File.Ansi.GetString(data, offset, lengths[i]).Trim());
                        offset += lengths[i];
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
