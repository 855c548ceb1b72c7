/*
 * Declares the contract for a record-based flat table file. A caller opens an existing file or
 * creates one from column descriptions, moves between records with Position, fills fields through
 * the typed WriteField overloads and stores them with AppendRecord or SaveRecord, then calls
 * Flush. Fields are read back as text through GetString, and the file is shut through the
 * inherited Close.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FlatDatabase
{
    public interface Interface
        : IOpenClose
    {
        string Filename { get; }

        string Fileext { get; }

        bool Open(string filename, FileMode mode);

        bool Create(string filename, ColumnInfo[] array);

        /// <summary>
        /// Seek to record in table
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Sets all fields to zero
        /// </summary>
        void Clear();

        bool AppendRecord();

        bool SaveRecord();

        void Flush();

        long RecordCount { get; }

        string GetString(ColumnInfo field);

        List<ColumnInfo> Columns { get; }

        bool WriteField(ColumnInfo field, string str);
        bool WriteField(ColumnInfo field, char ch);

        bool WriteField(ColumnInfo field, int n);
        bool WriteField(ColumnInfo field, DateTimeOffset datetime);
        bool WriteField(ColumnInfo field, bool b);
        bool WriteField(ColumnInfo field, double n);
        System.Text.Encoding TextEncoding { get; set; }
    }
}
