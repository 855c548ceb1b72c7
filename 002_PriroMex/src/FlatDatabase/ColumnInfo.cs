using System;

namespace FlatDatabase
{
    /// <summary>
    /// One column of a flat table: its name, the .NET type of its values and its width.
    /// </summary>
    public class ColumnInfo
    {
        public string Name { get; set; }

        public Type DataType { get; set; }

        public int Length { get; set; }
    }
}
