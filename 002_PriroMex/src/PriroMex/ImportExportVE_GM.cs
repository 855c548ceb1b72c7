/*
 * Two exporters reuse the KML class with fixed web-map export types and hide CanImport and Import
 * with new members. Calls made through ImportExportKML or IImportExport still reach the base
 * versions.
 */
using Interop.MapPoint;
using KMLLib;

namespace PriroMex
{
    class ImportExportVE : ImportExportKML
    {
        internal ImportExportVE(ParameterModel pm)
            : base(pm, ExportType.VirtualEarth)
        { }

        new internal bool CanImport()
        {
            return false;
        }

        new internal void Import(string sFile)
        { }
    }

    class ImportExportGM : ImportExportKML
    {
        internal ImportExportGM(ParameterModel pm)
            : base(pm, ExportType.GoogleMaps)
        { }

        new internal bool CanImport()
        {
            return false;
        }

        new internal void Import(string sFile)
        { }
    }

}
