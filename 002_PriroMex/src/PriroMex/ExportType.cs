namespace PriroMex
{
    /// <summary>
    /// Picks the exporter that ImportExportKML builds; any other value makes the export return
    /// without writing.
    /// </summary>
    public enum ExportType
    {
        KML,
        VirtualEarth,
        GoogleMaps
    }

}
