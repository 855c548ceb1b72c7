using System;

namespace PriroMex
{
    /// <summary>
    /// Progress window of the SHP and MIF imports and of every export. An import follows the
    /// position in its input, out of total; an export follows the items written, out of total,
    /// or the lines written once UseLines is called.
    /// </summary>
    internal class ImportExportByteProgressForm : ImportExportProgressForm
    {
        private readonly bool _import;
        private bool _lines;

        internal ImportExportByteProgressForm(bool bImport, string formatName, int total)
            : base(total)
        {
            _import = bImport;
            if (bImport)
                SetTitle("PriroMex: Import " + formatName, "Importing the " + formatName + " file...");
            else
                SetTitle("PriroMex: Export " + formatName, "Exporting to the " + formatName + " file...");
        }

        // positions now count lines, n of them in all
        internal void UseLines(int n)
        {
            _lines = true;
            SetProgressSize(n);
        }

        internal void SetStatus(int items, int position)
        {
            SetLabel((_import ? "Shapes read: " : "Items written: ") + items);
            SetProgress((_import || _lines) ? position : items);
        }
    }
}
