/*
 * Defines the map formats that can be chosen for export, and the contract for a format handler: it
 * is given a MapPoint map, names its format, reports whether it can import or export, and reads
 * from or writes shapes to a file.
 */
using MapPointLib = Interop.MapPoint; 
using System.Collections;


namespace PriroMex
{
      internal enum ExportType
         {
            GML,
            KML,
            VirtualEarth,
            GoogleMaps,
            SHP,
            MIF,
            ExcelPushpin,
            /// <summary>
            /// UpperLimit sits after every format, so its value, 7, equals the count of members
            /// before it.
            /// </summary>
            UpperLimit
         }

    
    internal interface IImportExport
    {
        MapPointLib.Map Map
        {
            set;
        }


        /// <summary>
                /// Format name gives format information to the user based on the type of object.
                /// </summary>
       string FormatName
        {
            get;
        }


        bool CanImport();
        bool CanExport();

        void Import(string sFile);

        void Export(string sFile, Hashtable myShapes, MapPointLib.Map myMap);

        void ExportAllShapes(string sFile, Hashtable myShapes, MapPointLib.Map myMap, bool bPushpins);
    }
}
