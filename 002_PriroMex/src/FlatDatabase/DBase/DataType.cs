/*
 * Field kinds for dBase columns; Logical is another name for Boolean, and EnumCount comes after
 * the last kind.
 */
using System;

namespace FlatDatabase.DBase
{
    public enum DataType
    {
        Unknown = -1,

        Any = -2,

        Char = 0,
        Integer = 1,
        Float = 2,
        Date = 3,
        Time = 4,
        DateTime = 5,
        Memo = 6,

        Boolean = 7,
        Logical = Boolean,   

        EnumCount,
    }
}
