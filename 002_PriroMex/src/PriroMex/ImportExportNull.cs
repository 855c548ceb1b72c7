/*
 * Supplies an IImportExport that does nothing: the Map setter discards its value, both capability
 * checks return false, and the import and export methods return without reading or writing
 * anything.
 */
using System.Collections;

using Interop.MapPoint;

namespace PriroMex
{
	/// <summary>
	/// Importer/exporter used for unrecognised file formats; does nothing.
	/// </summary>
	internal class ImportExportNull : IImportExport
	{
		#region IImportExport Members

		public Interop.MapPoint.Map Map
		{
			// Both factory methods assign Map on every object they create, including this one, so
			// the setter must exist even though it keeps nothing.
			set
			{
				
			}
		}

		public string FormatName
		{
			get
			{
				return " this unknown file format";
			}
		}

		public bool CanImport()
		{
			return false;
		}

		public bool CanExport()
		{
			return false;
		}

		public void Import(string sFile)
		{
			// do nothing
		}

		public void Export(string sFile, Hashtable myShapes, Map myMap)
		{
		}


		public void ExportAllShapes(string sFile, Hashtable myShapes, Map myMap, bool bPushpins)
		{
		}

		#endregion
	}
}
