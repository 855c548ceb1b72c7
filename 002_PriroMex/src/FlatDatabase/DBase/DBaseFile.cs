using System;
using System.Runtime.InteropServices;

namespace FlatDatabase.DBase
{
    /// <summary>
    /// Pack = 1 with fixed sizes makes each field record 32 bytes when marshalled, matching the
    /// file layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBF_FILEFIELD_3
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]// Name of the field
        public string     title;

        /// <summary>
        /// A marshalled char defaults to one byte here, which keeps the record at 32 bytes.
        /// </summary>
        public char     type;       // Type (C,N,F(N),D,L,M)

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[]   unused0;
        public byte     length;
        public byte     deccount;   // Number of decimals

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public byte[]   unused1;
    }

    /// <summary>
    /// Field record in the level 4 layout: 48 bytes, with the type after 21 reserved bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBF_FILEFIELD_4
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]// Name of the field
        public string     title;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public byte[]   unused0;
        public char type;                           // Type (C,N,F(N),D,L,M)
        public byte length;
        public byte deccount;                       // Number of decimals
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[]   unused1;
    }

    /// <summary>
    /// 32-byte file header; the three date bytes follow the version byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBF_FILEHEADER_3
    {
        public byte     version;                    // b, 130, 131, 139 for .DBT file
        public DBF_FILEHEADER_TIME lastupdate;
        public uint     recordcount;                // Number of records
        public ushort   headerlength;               // Number of bytes in the header
        public ushort   recordlength;               // Number of bytes in each record
        public ushort   unused_0;                   // reserved (fill with 0)

        public byte incomplete;                     // Flag if file is incomplete (ongoing updated on .DBT)
        public byte crypt;                          // Flag if data is encrypted

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] unused;           // dBASE III+ unused (zero)
    }

    /// <summary>
    /// 68-byte header, the 32 bytes of the level 3 layout plus 36 reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBF_FILEHEADER_4
    {
        public byte     version;                    // b, 130, 131, 139 for .DBT file
        public DBF_FILEHEADER_TIME lastupdate;
        public uint     recordcount;                // Number of records
        public ushort   headerlength;               // Number of bytes in the header
        public ushort   recordlength;               // Number of bytes in each record
        public ushort   unused_0;                   // reserved (fill with 0)

        public byte incomplete;                     // Flag if file is incomplete (ongoing updated on .DBT)
        public byte crypt;                          // Flag if data is encrypted
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] unused_1;           // network (zero)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] unused_2;           // MDX (zero)
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBF_FILEHEADER_TIME
    {
        /// <summary>
        /// Three single-byte date parts with no padding.
        /// </summary>
        public byte yy, mm, dd;
    }

    /// <summary>
    /// Header of the memo file, filling 512 bytes when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DBT_FILEHEADER
    {
        public uint     next;                       // Pointer to the Next Free Block
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[]   unused0;                    // Unused
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[]   title;                      // Some text title

        public byte flag;                           // 0x01: in the process of adding blocks

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[]   unused1;                    // more unused

        public ushort   blocksize;      // Block size (usually 512)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 490)]
        public byte[]   unused2;
    }
}
