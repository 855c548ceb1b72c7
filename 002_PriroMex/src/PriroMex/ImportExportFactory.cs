using System;
using Interop.MapPoint;

// Any additional filters / formats should be added to
// the switch case in the create method.

namespace PriroMex
{
	/// <summary>
	/// Creates importers/exporters for the supported file formats.
	/// </summary>
    internal class ImportExportFactory
    {
        #region Factory instance method

        /// <summary>
        /// Gets the import file spec for OpenFileDialogs
        /// </summary>
        static public string ImportFileSpec
        {
            get
            {
                // Filter order sets the dialog's FilterIndex values. HTML appears only in the
                // export list.
                return "GML Files (*.gml)|*.gml|KML Files (*.kml)|*.kml|ESRI Shape Files (*.shp)|*.shp|MapInfo Files (*.mif)|*.mif|All files (*.*)|*.*";
            }
        }

        /// <summary>
        /// Gets the export file spec for SaveFileDialogs
        /// </summary>
        static public string ExportFileSpec
        {
            get
            {
                return "GML Files (*.gml)|*.gml|KML Files (*.kml)|*.kml|HTML Files (*.html)|*.html|ESRI Shape Files (*.shp)|*.shp|MapInfo Files (*.mif)|*.mif|All files (*.*)|*.*";
            }
        }

        
        /// <summary>
        /// Used to create importer/exporter based on file extension
        /// </summary>
        /// <param name="sExt">File extension</param>
        /// <returns>Desired IImportExport object if valid; Otherwise ImportExportNull.</returns>
        static public IImportExport Create(string sExt, Map oMap, ParameterModel pm)
        {
            // Matching ignores case, so ".GML" and ".gml" give the same importer. sExt must
            // include the dot and must not be null.
            IImportExport newie;

            switch (sExt.ToLower())        // make lower case for matching
            {
                case ".gml":
                    newie = new ImportExportGML(pm);
                    break;
                case ".shp":
                    newie = new ImportExportESRI(pm);
                    break;
                case ".mif":
                    newie = new ImportExportMapInfo(pm);
                    break;
                case ".kml":
                    newie = new ImportExportKML(pm);
                    break;
 
                // Unknown extensions, including ".html", fall back to the null object instead of
                // returning null. This is why Map can be set below without a null check.
                default:
                    newie = new ImportExportNull();
                    break;
            }

            // Setup common parameters
            newie.Map = oMap;

            return newie;
        }

        /// <summary>
        /// Unlike Create, this selects the format by an enum. The VirtualEarth, GoogleMaps and
        /// ExcelPushpin types can only be created here.
        /// </summary>
        static public IImportExport CreateExport(ExportType idx, Map oMap, ParameterModel pm)
        {
            IImportExport newie;
            switch (idx)        
            {
                case ExportType.GML:
                    newie = new ImportExportGML(pm);
                    break;
                case ExportType.KML:
                    newie = new ImportExportKML(pm);
                    break;
                case ExportType.VirtualEarth:
                    newie = new ImportExportVE(pm);
                    break;
                case ExportType.GoogleMaps:
                    newie = new ImportExportGM(pm);
                    break;
                case ExportType.SHP:
                    newie = new ImportExportESRI(pm);
                    break;
                case ExportType.MIF:
                    newie = new ImportExportMapInfo(pm);
                    break;
                case ExportType.ExcelPushpin:
                    newie = new ImportExportExcel(pm);
                    break;
                // Enum values without a case get the null handler, whose CanExport is false.
                default:
                    newie = new ImportExportNull();
                    break;
            }

            // Setup common parameters
            newie.Map = oMap;

            return newie;
        }

        #endregion
    }
}
