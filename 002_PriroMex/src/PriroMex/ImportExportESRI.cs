/*
 * Imports ESRI shapefiles into a MapPoint map, and exports map shapes and pushpins back out as
 * .shp, .shx, .dbf and .prj files. On import, OpenShapeFile checks the 100-byte header and may set
 * up a projection transform from the .prj file. Import then walks the records and sends each to
 * ReadPoint, ReadMultiPoint, ReadPolygon or ReadPatch, which build map objects through
 * CreateLocation. Export and ExportAllShapes write placeholder headers and append one single-part
 * record per shape, then seek back to patch each record's box, the file lengths and the overall
 * extent. ExportAllShapes can also hand pushpins to ExportPushpins, which writes a separate point
 * shapefile. The projections, transformer and progress window are instance fields that each
 * operation replaces, and the map must be set through Map before Import.
 */
namespace PriroMex
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.IO;
	using System.Globalization;
	using Interop.MapPoint;
	using FlatDatabase;

	/// <summary>
	/// Holds per-operation state in fields. Import fills the read fields and transform from
	/// OpenShapeFile. The export methods replace the projections and transformer with a
	/// WGS84-to-external direction, so WriteCoord and CreateBoundingBox only work after an export
	/// method has set them.
	/// </summary>
	internal class ImportExportESRI : IImportExport
	{
		/// <summary>
		/// The import loops update the progress window once every this many coordinates.
		/// </summary>
		private const uint INTERVAL_COORD_UPDATE = 20;
		/// <summary>
		/// Compared against the first four bytes of a .shp file, read big-endian, and written as
		/// the first field of every exported .shp and .shx header.
		/// </summary>
		private const uint SHAPE_FILE_CODE = (0x0000270a);
		private const uint MAIN_HEADER_SIZE = 100;  // 50 16 bit ints = 100 8 bit bytes
		private const uint INDEX_REC_SIZE = 8;  // 2 32 bit ints = 8 8 bit bytes

		/// <summary>
		/// Shape type codes as stored little-endian in the file header and at the start of each
		/// record; the Z and M variants carry extra per-point values after the X/Y data, which the
		/// readers skip.
		/// </summary>
		enum ESRI_SHAPETYPE
		{
			SHAPETYPE_NULL = 0,
			SHAPETYPE_POINT = 1,
			SHAPETYPE_POLYLINE = 3,
			SHAPETYPE_POLYGON = 5,
			SHAPETYPE_MULTIPOINT = 8,
			SHAPETYPE_POINT_Z = 11,
			SHAPETYPE_POLYLINE_Z = 13,
			SHAPETYPE_POLYGON_Z = 15,
			SHAPETYPE_MULTIPOINT_Z = 18,
			SHAPETYPE_POINT_M = 21,
			SHAPETYPE_POLYLINE_M = 23,
			SHAPETYPE_POLYGON_M = 25,
			SHAPETYPE_MULTIPOINT_M = 28,
			SHAPETYPE_MULTIPATCH = 31
		}
		/// <summary>
		/// Part types of a multipatch record; ReadPatch turns strips and fans into three-point
		/// polylines, turns each ring kind into one polyline, and skips any other type by its point
		/// count.
		/// </summary>
		enum ESRI_PARTTYPE
		{
			TRIANGLE_STRIP = 0,
			TRIANGLE_FAN = 1,
			OUTER_RING = 2,
			INNER_RING = 3,
			FIRST_RING = 4,
			RING = 5
		}

		private Interop.MapPoint.Map thisMap;
		/// <summary>
		/// Counts the map objects added during Import for the progress window: every point, every
		/// polyline part and every patch triangle adds one, so a multipoint or multi-part polygon
		/// adds several.
		/// </summary>
		private int numShapesRead;
		private ImportExportByteProgressForm myProgressForm;
		private ParameterModel myPM;
		/// <summary>
		/// File length from the header, in 16-bit words; the import loop runs to the stream's own
		/// length instead.
		/// </summary>
		private uint nFileLength;
		/// <summary>
		/// Header bounding box; only the X/Y values are checked, and only when no projection
		/// transform is active, to reject files whose coordinates cannot be WGS84 degrees.
		/// </summary>
		private double lfBoundingBoxXMin, lfBoundingBoxYMin, lfBoundingBoxXMax, lfBoundingBoxYMax, lfBoundingBoxZmin, lfBoundingBoxZmax, lfBoundingBoxMmin, lfBoundingBoxMmax;
		private Stream m_SHPFileStream = null;
		private BinaryReader m_SHPFileHandle = null;
		// where the record being read ends: the Z and M blocks are optional
		private long m_lRecordEnd;
		/// <summary>
		/// Created anew by each Import and opened only for point and multipoint files; ReadPoint
		/// takes each pushpin's note from it by record number.
		/// </summary>
		DBFReader m_dbfReader = null;
		ESRI_SHAPETYPE m_eShapeType;
		OGRWrapper.Projection projMapPoint = null;
		OGRWrapper.Projection projExternal = null;
		/// <summary>
		/// Import builds it from the .prj projection to WGS84; the export methods build it the
		/// other way, from WGS84 to the chosen projection.
		/// </summary>
		OGRWrapper.Transformer m_Transformer = null;
		static CultureInfo ciFormat = new CultureInfo("en-US");
		/// <summary>
		/// Set only when the .prj load succeeds in OpenShapeFile, and cleared when Import ends or
		/// the load fails; while false, CreateLocation passes coordinates through unchanged.
		/// </summary>
		bool m_bTransformCoords = false;

		// ------------------------------------------------------------------------------------------------------------
		public ImportExportESRI(ParameterModel pm)
		{
			myPM = pm;
		}

		// ------------------------------------------------------------------------------------------------------------
		public Interop.MapPoint.Map Map
		{
			// Import and CreateLocation place every location and pushpin on this map, so it must
			// be set before Import; the export methods take their map as a parameter instead.
			set
			{
				thisMap = value;
			}
		}

		// ------------------------------------------------------------------------------------------------------------
		public string FormatName
		{
			get 
			{ 
				return " the ESRI Shape (shp) file format";
			}
		}

		// ------------------------------------------------------------------------------------------------------------
		public bool CanImport()
		{
			return true;
		}

		// ------------------------------------------------------------------------------------------------------------
		public bool CanExport()
		{
			return true;
		}

		// ------------------------------------------------------------------------------------------------------------
		private static bool IsPushpin(ESRI_SHAPETYPE sh)
		{
			return sh == ESRI_SHAPETYPE.SHAPETYPE_POINT ||
				sh == ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT ||
				sh == ESRI_SHAPETYPE.SHAPETYPE_POINT_Z ||
				sh == ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT_Z ||
				sh == ESRI_SHAPETYPE.SHAPETYPE_POINT_M ||
				sh == ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT_M;
		}

		/// <summary>
		/// Turns a file coordinate into a map location. With a .prj transform, the file's X/Y
		/// (passed as lng, lat) is projected to WGS84 and range-checked: longitude must lie in
		/// [-180, 359.9999) and latitude in [-90, 90]. An out-of-range result shows an error, stops
		/// the progress window so every read loop ends, and returns null.
		/// </summary>
		internal Interop.MapPoint.Location CreateLocation(double lat, double lng)
		{
			if (m_bTransformCoords)
			{
				double y, x;

				// The transformer takes X before Y, so longitude goes in first and x comes back as
				// the longitude.
				m_Transformer.Transform(lng, lat, out x, out y);

				if (x < -180.0 ||
					x >= 359.9999 ||
					y < -90.0 ||
					y > 90.0)
				{
					MessageBox.Show(null, "Transformed coordinate was out of range!\nCheck the shape file's coordinates and projection.","PriroMex: Error importing SHP file", MessageBoxButtons.OK, MessageBoxIcon.Error);
					myProgressForm.Stop();
					return null;
				}

				return thisMap.GetLocation(y, x, 100);
			}
			else
				return thisMap.GetLocation(lat, lng, 100);
		}

		// ------------------------------------------------------------------------------------------------------------
		public void Import(string sFile)
		{
			// OpenShapeFile leaves the stream just past the 100-byte header, at the first record
			// header, with any transform already set up.
			bool bFileOpened = OpenShapeFile(sFile);

			// A failed open has already shown its message; no progress window exists yet, so
			// nothing needs closing here.
			if (!bFileOpened)
				return;

			numShapesRead = 0;
			// The progress window measures bytes, so its range is the stream length and its
			// position is the stream position.
			myProgressForm = new ImportExportByteProgressForm(true, "Shape (SHP)", (int)m_SHPFileStream.Length);

			m_dbfReader = new DBFReader();


			// Load dbf if point only
			if (IsPushpin(m_eShapeType))
			{
				m_dbfReader.OpenSHP(sFile);
			}

			uint intValue;
			int numberOfBytesToTravel;
			uint rec_no;

			// A read past the end of a truncated file throws: the file and the progress window are
			// still closed.
			try
			{
				// Starting reading shape stream
				while (m_SHPFileStream.Position < m_SHPFileStream.Length && !myProgressForm.Stopped())
				{
					// Read header portion
					rec_no = ReadBigEndianInt(m_SHPFileHandle);

					// Read record header
					intValue = ReadBigEndianInt(m_SHPFileHandle);
					// Each record header holds the record number and the content length in 16-bit
					// words, both big-endian; the content starts with the shape type,
					// little-endian. The length includes the type's two words, so (length - 2) * 2
					// bytes follow it: a point record of length 10 leaves 16 bytes, its X and Y
					// doubles.
					ESRI_SHAPETYPE type = (ESRI_SHAPETYPE)m_SHPFileHandle.ReadInt32();


					// This specifies how many bytes to travel (record length - one word)
					numberOfBytesToTravel = ((int)intValue - 2) * 2;

					// A length below two words would give a negative skip, so it is clamped to
					// zero and the record ends right after its type.
					if (numberOfBytesToTravel < 0)
						numberOfBytesToTravel = 0;
					// Readers for Z and M types seek here to skip the optional trailing blocks,
					// and ReadPoint reads extra values only up to it.
					m_lRecordEnd = m_SHPFileStream.Position + numberOfBytesToTravel;

					// The number passed to each reader counts the extra doubles per point: 0 for
					// plain types, 1 for M types, 2 for Z types (Z, then an optional M). Null and
					// unknown types are skipped by their length.
					switch (type)
					{
						// Now read type specific data
						case ESRI_SHAPETYPE.SHAPETYPE_NULL:
							// Read to next record
							m_SHPFileStream.Seek(numberOfBytesToTravel, SeekOrigin.Current);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POINT:
							ReadPoint(0, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYLINE:
							// Polylines and polygons are both imported as open MapPoint polylines,
							// one per part.
							ReadPolygon(0);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYGON:
							ReadPolygon(0);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT:
							ReadMultiPoint(0, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POINT_Z:
							ReadPoint(2, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYLINE_Z:
							ReadPolygon(2);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYGON_Z:
							ReadPolygon(2);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT_Z:
							ReadMultiPoint(2, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POINT_M:
							ReadPoint(1, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYLINE_M:
							ReadPolygon(1);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_POLYGON_M:
							ReadPolygon(1);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_MULTIPOINT_M:
							ReadMultiPoint(1, rec_no);
							break;
						case ESRI_SHAPETYPE.SHAPETYPE_MULTIPATCH:
							// A multipatch always carries Z data, so ReadPatch always seeks to the
							// record end itself.
							ReadPatch();
							break;
						default:
							m_SHPFileStream.Seek(numberOfBytesToTravel, SeekOrigin.Current);
							break;
					} // switch

					// After a stop the status is no longer updated, so a stopped window is left
					// alone.
					if (!myProgressForm.Stopped())
						myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
				} 
			}
			finally
			{
				// Close file
				myProgressForm.Stop();
				// Clearing the projections and the transform flag here keeps one import's .prj
				// from applying to a later operation on this instance.
				m_SHPFileHandle.Close();
				m_dbfReader = null;
				m_Transformer = null;
				projExternal = null;
				projMapPoint = null;
				m_bTransformCoords = false;
				myProgressForm.WaitUntilThreadHasStopped();
				myProgressForm = null;
			}
			return;      
		}


		// ------------------------------------------------------------------------------------------------------------
		private void ReadPoint(int numExtraData, uint rec_no)
		{
			// Create new pushpin
		
			// read the x,y coordinates of the point
			double lng = m_SHPFileHandle.ReadDouble();
			double lat = m_SHPFileHandle.ReadDouble();
			// Shape files store X (longitude) before Y (latitude), so the two reads are swapped
			// into CreateLocation's (lat, lng) order.
			Interop.MapPoint.Location loc = CreateLocation(lat, lng);

			// A null location means the transform failed and the progress window is already
			// stopped, so the pushpin is skipped and the main loop ends.
			if (loc == null)
				return;

			// Z types pass 2 and M types 1, but the loop also stops at the record end, so a Z
			// point with no M value reads only its Z.
			for (int i=0; i < numExtraData && m_SHPFileStream.Position < m_lRecordEnd; i++)
				m_SHPFileHandle.ReadDouble();

			// Record numbers start at 1 while .dbf rows are fetched from 0, so record 1 takes row
			// 0. An empty memo leaves the pushpin's note unset.
			string note = m_dbfReader.FetchMemo(rec_no - 1);
			Interop.MapPoint.Pushpin pin = thisMap.AddPushpin(loc, "ESRI Point");

			if (note.Length > 0)
				pin.Note = note;

			pin = null;

			numShapesRead++;
		}

		// ------------------------------------------------------------------------------------------------------------
		private void ReadMultiPoint(int numExtraData, uint rec_no)
		{
			// Create new pushpin
			// Read box first
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			// The four box doubles are skipped; numPoints then drives the loop, and each point is
			// read as a plain X/Y pair through ReadPoint.
			int numPoints = m_SHPFileHandle.ReadInt32();

			for (int i=0; i < numPoints && !myProgressForm.Stopped(); i++)
			{
				// Every point becomes its own pushpin carrying the note of the same record, and
				// each counts as one shape.
				ReadPoint(0, rec_no);

				// Updates the status on every twentieth point, at i = 1, 21, 41 and so on.
				if ((i % INTERVAL_COORD_UPDATE) == 1)
					myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
			}

			// Skips the Z and M blocks, each a min/max pair plus one value per point, to the end of
			// the record, as the M block is optional.
			if (numExtraData > 0)
				m_SHPFileStream.Seek(m_lRecordEnd, SeekOrigin.Begin);
		}

		// ------------------------------------------------------------------------------------------------------------
		private void ReadPolygon(int numExtraData)
		{
			// Create new polyline
			// Read box first
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			int numParts = m_SHPFileHandle.ReadInt32();
			int numPoints = m_SHPFileHandle.ReadInt32();

			// Each part offset takes 4 bytes and each point 16. A record claiming more than the
			// rest of the file holds is rejected before any array is sized, with the progress
			// window stopped.
			if (!AreRecordCountsValid(numParts, numPoints, sizeof(int)))
				return;

			int [] pParts = new int[numParts + 1];

			for (int i=0; i < numParts; i++)
				pParts[i] = m_SHPFileHandle.ReadInt32();

			// The extra slot holds numPoints as an end marker, so part j always spans pParts[j] to
			// pParts[j + 1]: offsets [0, 5] with 12 points give parts of 5 and 7 points.
			pParts[numParts] = numPoints;

			// Rejecting offsets that run backwards or past numPoints keeps every part count
			// between 0 and numPoints, so the arrays below cannot get a negative size.
			if (!ArePartOffsetsValid(pParts, numParts, numPoints))
				return;

			for (int j=0; j < numParts && !myProgressForm.Stopped(); j++)
			{
				// Calc points
				int numPartCoords = pParts[j + 1] - pParts[j];
				// Points are stored part after part in file order, so each part's points are read
				// straight on with no seeking between parts.
				Interop.MapPoint.Location [] pLocList = new Interop.MapPoint.Location[numPartCoords];

				for (int i = 0; i < numPartCoords; i++)
				{
					double lng = m_SHPFileHandle.ReadDouble();
					double lat = m_SHPFileHandle.ReadDouble();

					pLocList[i] = CreateLocation(lat, lng);

					// A stop, including one raised by CreateLocation on a bad transform, abandons
					// the record before the half-filled array reaches the map.
					if (myProgressForm.Stopped())
						return;

					if ((i % INTERVAL_COORD_UPDATE) == 1)
						myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
				}

				// Add to map
				thisMap.Shapes.AddPolyline(pLocList);
				numShapesRead++;
				myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
			}

			// For Z and M variants the Z and M ranges and arrays follow the X/Y points, so jumping
			// to the record end skips them whatever they hold.
			if (numExtraData > 0)
				m_SHPFileStream.Seek(m_lRecordEnd, SeekOrigin.Begin);
		}

		// ------------------------------------------------------------------------------------------------------------
		private void ReadPatch()
		{
			// Create new polyline
			// Read box first
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			m_SHPFileHandle.ReadDouble();
			int numParts = m_SHPFileHandle.ReadInt32();
			int numPoints = m_SHPFileHandle.ReadInt32();

			// A multipatch part has both a 4-byte offset and a 4-byte type, so 8 bytes per part
			// are checked against what remains.
			if (!AreRecordCountsValid(numParts, numPoints, 2 * sizeof(int)))
				return;

			int [] pParts = new int[numParts + 1];
			ESRI_PARTTYPE [] pParttype = new ESRI_PARTTYPE[numParts];

			// Load the parts
			for (int i=0; i < numParts; i++)
				pParts[i] = m_SHPFileHandle.ReadInt32();

			pParts[numParts] = numPoints;

			if (!ArePartOffsetsValid(pParts, numParts, numPoints))
				return;

			// Load the type
			for (int i=0; i < numParts; i++)
				pParttype[i] = (ESRI_PARTTYPE)m_SHPFileHandle.ReadInt32();

			// The part types follow all the offsets and all points follow the types, so the reads
			// here run straight through the record.
			for (int j=0; j < numParts && !myProgressForm.Stopped(); j++)
			{
				ESRI_PARTTYPE pt = pParttype[j];
				int count = pParts[j + 1] - pParts[j];
				
				// A strip makes one triangle per point after the second, each from the last three
				// points: A, B, C, D give triangles ABC and BCD, each added as an open three-point
				// polyline.
				if (pt == ESRI_PARTTYPE.TRIANGLE_STRIP)
				{
					Interop.MapPoint.Location [] pLocList = new Interop.MapPoint.Location[3];
					// Read initial two points
					double lng = m_SHPFileHandle.ReadDouble();
					double lat = m_SHPFileHandle.ReadDouble();

					pLocList[0] = CreateLocation(lat, lng);

					lng = m_SHPFileHandle.ReadDouble();
					lat = m_SHPFileHandle.ReadDouble();

					pLocList[1] = CreateLocation(lat, lng);

					// Loop through the rest
					for (int i=2; i < count && !myProgressForm.Stopped(); i++)
					{
						// Read points
						lng = m_SHPFileHandle.ReadDouble();
						lat = m_SHPFileHandle.ReadDouble();
						pLocList[2] = CreateLocation(lat, lng);

						if (myProgressForm.Stopped())
							return;

						// Add to map
						thisMap.Shapes.AddPolyline(pLocList);
						numShapesRead++;

						if ((i % INTERVAL_COORD_UPDATE) == 1)
							myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);

						// Sliding the window forward keeps the two newest points as the base of
						// the next triangle.
						pLocList[0] = pLocList[1];
						pLocList[1] = pLocList[2];
					} // for i
				}
				else if (pt == ESRI_PARTTYPE.TRIANGLE_FAN)
				{
					// A fan keeps its first point as a hub: A, B, C, D give ABC and ACD, so only
					// the second slot moves on.
					Interop.MapPoint.Location [] pLocList = new Interop.MapPoint.Location[3];
					// Read initial two points
					double lng = m_SHPFileHandle.ReadDouble();
					double lat = m_SHPFileHandle.ReadDouble();

					pLocList[0] = CreateLocation(lat, lng);

					lng = m_SHPFileHandle.ReadDouble();
					lat = m_SHPFileHandle.ReadDouble();
					pLocList[1] = CreateLocation(lat, lng);

					// Loop through the rest
					for (int i=2; i < count && !myProgressForm.Stopped(); i++)
					{
						// Read points
						lng = m_SHPFileHandle.ReadDouble();
						lat = m_SHPFileHandle.ReadDouble();
						pLocList[2] = CreateLocation(lat, lng);

						if (myProgressForm.Stopped())
							return;
	
						// Add to map
						thisMap.Shapes.AddPolyline(pLocList);
						numShapesRead++;

						if ((i % INTERVAL_COORD_UPDATE) == 1)
							myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);

						pLocList[1] = pLocList[2];
					} // for i
				}
				else if (pt == ESRI_PARTTYPE.OUTER_RING ||
					pt == ESRI_PARTTYPE.INNER_RING ||
					pt == ESRI_PARTTYPE.FIRST_RING ||
					pt == ESRI_PARTTYPE.RING)
				{
					// Create new line
					Interop.MapPoint.Location [] pLocList = new Interop.MapPoint.Location[count];

					// Loop through the rest
					for (int i=0; i < count && !myProgressForm.Stopped(); i++)
					{
						// Read points
						double lng = m_SHPFileHandle.ReadDouble();
						double lat = m_SHPFileHandle.ReadDouble();
						pLocList[i] = CreateLocation(lat, lng);

						if ((i % INTERVAL_COORD_UPDATE) == 1)
							myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
					} // for i

					// Each ring of any of the four ring kinds becomes one polyline; a stop during
					// its point loop leaves it off the map.
					if (myProgressForm.Stopped())
						return;

					// Add to map
					thisMap.Shapes.AddPolyline(pLocList);
					numShapesRead++;
				}
				else
					m_SHPFileStream.Seek(count * 2 * sizeof(double), SeekOrigin.Current);

				// Update progress
				myProgressForm.SetStatus(numShapesRead, (int)m_SHPFileStream.Position);
			} // for j

			// Skips the Z range and Z values, and the M range and values where the record holds them.
			m_SHPFileStream.Seek(m_lRecordEnd, SeekOrigin.Begin);
		}

		// ------------------------------------------------------------------------------------------------------------
		private bool AreRecordCountsValid(int numParts, int numPoints, int bytesPerPart)
		{
			// Both products are computed in long so large counts cannot wrap: 200,000,000 points
			// need 3.2 billion bytes, past the int range, and that total is compared with the
			// bytes left from the current position.
			long remaining = m_SHPFileStream.Length - m_SHPFileStream.Position;

			if (numParts < 0 || numPoints < 0 ||
				(long)numParts * bytesPerPart > remaining ||
				(long)numPoints * 2 * sizeof(double) > remaining)
			{
				ReportInvalidRecord();
				return false;
			}

			return true;
		}

		// ------------------------------------------------------------------------------------------------------------
		private bool ArePartOffsetsValid(int [] pParts, int numParts, int numPoints)
		{
			// Checks offset i against the range 0 to numPoints and against offset i + 1, which for
			// the last part is the end marker. With 10 points, offsets [0, 12] fail on the 12 and
			// [0, 7, 3] fail because 3 is below 7.
			for (int i=0; i < numParts; i++)
			{
				if (pParts[i] < 0 || pParts[i] > numPoints || pParts[i + 1] < pParts[i])
				{
					ReportInvalidRecord();
					return false;
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------------------------------------------
		private void ReportInvalidRecord()
		{
			// Stopping the progress window is what ends Import's loop, as the reader returns
			// without consuming the rest of the record.
			MessageBox.Show(null, "The shape file contains a record with invalid part or point counts.","PriroMex: Error importing SHP file", MessageBoxButtons.OK, MessageBoxIcon.Error);
			myProgressForm.Stop();
		}

		// ------------------------------------------------------------------------------------------------------------
		private bool OpenShapeFile(string sSHPFilename)
		{
			// Open file
			try
			{
				// Any failure to open, not only a missing file, gets the same message and returns
				// false before anything else is set.
				m_SHPFileStream = File.OpenRead(sSHPFilename);
				m_SHPFileHandle = new BinaryReader(m_SHPFileStream);
			}
			catch
			{
				MessageBox.Show(null, "Could not open the ESRI shape file: Does it exist?","PriroMex: Import ESRI Shape File", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Check file code
			uint fc = ReadBigEndianInt(m_SHPFileHandle);

			// A mismatch closes the reader, which also closes the underlying stream.
			if (fc != SHAPE_FILE_CODE)
			{
				MessageBox.Show(null, "The file is not a valid ESRI shape file.", "PriroMex: Import ESRI Shape File", MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_SHPFileHandle.Close();
				return false;
			}

			// Look for a .prj file
			try
			{
				// The .prj must sit next to the .shp with the same base name. Reading it does not
				// move the .shp stream, so the header reads below carry on from byte 4.
				string strPrjFilename = Path.ChangeExtension(sSHPFilename, ".prj");
				projExternal = new OGRWrapper.Projection();
				projExternal.CreateProjectionFromESRI(strPrjFilename);
				projMapPoint =  new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
				// The import transformer runs from the file's projection to WGS84, the reverse of
				// the export direction.
				m_Transformer = new OGRWrapper.Transformer(projExternal, projMapPoint);
				m_bTransformCoords = true;
			}
			catch(Exception ex)
			{
				// Any failure here shows its message and falls back to reading coordinates as
				// WGS84 degrees; the bounding box check below then guards that case.
				System.Windows.Forms.MessageBox.Show("Error opening projection file, msg: " + ex.Message);
				// Ignore transformers
				m_Transformer = null;
				projExternal = null;
				projMapPoint = null;
				m_bTransformCoords = false;
			}

			// Unused
			ReadBigEndianInt(m_SHPFileHandle);
			ReadBigEndianInt(m_SHPFileHandle);
			ReadBigEndianInt(m_SHPFileHandle);
			ReadBigEndianInt(m_SHPFileHandle);
			ReadBigEndianInt(m_SHPFileHandle);

			// Remaining length in 16 bit ints
			nFileLength = ReadBigEndianInt(m_SHPFileHandle);

			// Version 
			m_SHPFileHandle.ReadInt32();
			// After the five unused ints and the length, which are big-endian, the version and
			// shape type are little-endian, like every field from byte 28 on.
			m_eShapeType = (ESRI_SHAPETYPE)m_SHPFileHandle.ReadInt32();

			// Eight doubles finish the 100-byte header and leave the stream at the first record:
			// X/Y minimum and maximum, then the Z and M ranges.
			lfBoundingBoxXMin = (double)m_SHPFileHandle.ReadDouble();
			lfBoundingBoxYMin = (double)m_SHPFileHandle.ReadDouble();
			lfBoundingBoxXMax = (double)m_SHPFileHandle.ReadDouble();
			lfBoundingBoxYMax = (double)m_SHPFileHandle.ReadDouble();

			lfBoundingBoxZmin = (double)m_SHPFileHandle.ReadDouble();
			lfBoundingBoxZmax = (double)m_SHPFileHandle.ReadDouble();

			lfBoundingBoxMmin = (double)m_SHPFileHandle.ReadDouble();
			lfBoundingBoxMmax = (double)m_SHPFileHandle.ReadDouble();

			// Run a sanity check on the bounding box - look to see if it's choking on the wrong coordinate system?
			if (!this.m_bTransformCoords)
			{
				// X may reach 360 either way but Y only 90, so a box with an X of 500000 is
				// rejected and the import never starts.
				if (Math.Abs(lfBoundingBoxXMin) > 360.0 ||
					Math.Abs(lfBoundingBoxXMax) > 360.0 ||
					Math.Abs(lfBoundingBoxYMin) > 90.0 ||
					Math.Abs(lfBoundingBoxYMax) > 90.0)
				{
					MessageBox.Show(null, "The file's bounding box is out of range: Does it use the correct projection and coordinate system?\nPriroMex only supports decimal degrees using the WGS84 geoid.", "PriroMex: Import ESRI Shape File", MessageBoxButtons.OK, MessageBoxIcon.Error);
					m_SHPFileHandle.Close();
					return false;
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------------------------------------------
		internal uint ReadBigEndianInt(BinaryReader rd)
		{
			// Combines four bytes most significant first, the reverse of BinaryReader's own
			// little-endian reads: bytes 00 00 01 02 give 258. A stream with fewer than four bytes
			// left throws EndOfStreamException.
			uint w = (uint)rd.ReadByte();
			uint x = (uint)rd.ReadByte();
			uint y = (uint)rd.ReadByte();
			uint z = (uint)rd.ReadByte();

			return (((w << 24) + (x << 16)) + (y << 8)) + z;
		}

		// ------------------------------------------------------------------------------------------------------------
		internal void WriteBigEndian(BinaryWriter writer, uint val)
		{
			// Writes the most significant byte first, so 258 becomes 00 00 01 02; the file code,
			// lengths, record numbers and offsets in both files use this order.
			writer.Write((byte)((val >> 24) & 255));
			writer.Write((byte)((val >> 16) & 255));
			writer.Write((byte)((val >> 8) & 255));
			writer.Write((byte)(val & 255));
		}

		// ------------------------------------------------------------------------------------------------------------
		internal void WriteCoord(BinaryWriter wr, MPCoord cd, ref BoundingBox bbox)
		{
			// Throws when a WGS84 coordinate lies outside the export projection's extents,
			// compared as longitude and latitude; the export methods catch and report this.
			// Otherwise it projects the point, writes X then Y as little-endian doubles and widens
			// the record's box, so it needs the export transformer set first.
			if (cd.Longitude < projExternal.WestExtent ||
				cd.Longitude > projExternal.EastExtent ||
				cd.Latitude > projExternal.NorthExtent ||
				cd.Latitude < projExternal.SouthExtent)
				throw new Exception("Shape coordinate(s) were outside of the area supported by the selected map projection.");


			double xOut, yOut;

			this.m_Transformer.Transform(cd.Longitude, cd.Latitude, out xOut, out yOut);
			wr.Write(xOut);
			wr.Write(yOut);
			bbox.Add(xOut, yOut);
		}

		internal BoundingBox CreateBoundingBox(MPCoord cd)
		{
			// Seeds a record's box with the projected first coordinate, using the same transform
			// as WriteCoord, so the box starts at a real point of the record.
			double xOut, yOut;

			this.m_Transformer.Transform(cd.Longitude, cd.Latitude, out xOut, out yOut);
			return new BoundingBox(xOut, yOut);
		}

		public void Export(string sFile, Hashtable myShapes, Interop.MapPoint.Map myMap)
		{
			// An empty selection returns before any file or progress window is created.
			if (myShapes.Count == 0)
			{
				MessageBox.Show(null,"There were no shapes selected for output.","PriroMex: Export SHP",MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			myProgressForm = new ImportExportByteProgressForm(false, "Shape (SHP)", myShapes.Count);

			// Open file
			Stream stream = File.Create(sFile);
			// The .shx, .dbf and .prj all take the .shp's base name with their own extensions.
			BinaryWriter writer = new BinaryWriter(stream);

			// Index file
			string sIndexFile = Path.ChangeExtension(sFile, ".shx");
			Stream idxStream = File.Create(sIndexFile);
			BinaryWriter idxWriter = new BinaryWriter(idxStream);

			// DBF file
			string sDBFile = Path.ChangeExtension(sFile, ".dbf");
			FlatDatabase.DBase.File dbFile = new FlatDatabase.DBase.File();

			try
			{
				// Set up the projections
				this.projMapPoint = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
				this.projExternal = myPM.CreateProjection();
				// Export projects from WGS84 to the user's chosen projection, the reverse of
				// import, and WriteCoord depends on these fields.
				this.m_Transformer = new OGRWrapper.Transformer(this.projMapPoint, this.projExternal);

				// Write .prj file
				string strProjFile = Path.ChangeExtension(sFile, ".prj");
				this.projExternal.SaveProjectionToESRI(strProjFile);

				// Create the DBF file
				ColumnInfo [] dbFields = new ColumnInfo[1];
				dbFields[0] = new ColumnInfo { Name = "NAME", DataType = typeof(System.String), Length = 40 };
				// The .dbf gets one 40-character NAME column, with one row per record written, in
				// the same order as the .shp records.
				dbFile.Create(sDBFile, dbFields);

				// Write header
				WriteBigEndian(writer, SHAPE_FILE_CODE);
				// The header is 100 bytes. First come the file code and six zero ints, big-endian;
				// the sixth, at byte 24, is the length patched later. Version 1000 and the shape
				// type follow little-endian at bytes 28 and 32, then eight zero doubles from byte
				// 36, whose first four are patched with the overall box.
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				writer.Write((uint)1000);
				// Closing all shapes makes every record a polygon, otherwise all are polylines,
				// and the header type matches the records.
				writer.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE));
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);

				WriteBigEndian(idxWriter, SHAPE_FILE_CODE);
				// The .shx starts with an identical header, and its length and box are patched the
				// same way.
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				idxWriter.Write((uint)1000);
				idxWriter.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE));
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);

				uint numRecordsWritten = 0;
				BoundingBox shpBounds = null;
				ICollection values = myShapes.Values;
				foreach (MPShape shp in values)
				{
					// Digitize fills the shape's coordinates from the map before they are counted;
					// a shape with none writes no record, no index entry and no .dbf row.
					shp.Digitize(myMap);

					if (shp.NumberOfCoords > 0)
					{
						// Apply record header
						uint indexOffset = (uint)(stream.Length >> 1);
						// The index offset is taken before the record header is written, so it
						// points at the record number, counted in 16-bit words: a first record at
						// byte 100 has offset 50.
						WriteBigEndian(writer, ++numRecordsWritten);
						// A closed shape repeats its first point at the end, so its point count is
						// one more than its coordinates.
						uint noOfWords = myPM.ExportCloseAllShapes ? (uint)(shp.NumberOfCoords + 1) : (uint)(shp.NumberOfCoords); // One extra point - apparently... 
						// The content length counts the type, box, part count, point count and one
						// part offset, 48 bytes or 24 words, plus 8 words per point: five points
						// give 24 + 40 = 64 words, or 128 bytes.
						uint wrdLength = 24 + (noOfWords * 8); // 12 64 bit words + 2 32 bit ints = 24 32 bit words1
						WriteBigEndian(writer, wrdLength);
						writer.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE)); // Polygon shape type

						// Each index entry is 8 bytes, the record offset and the content length,
						// both in words and big-endian.
						WriteBigEndian(idxWriter, indexOffset);
						WriteBigEndian(idxWriter, wrdLength);

						// Write header
						long bounds = writer.Seek(0, SeekOrigin.Current);
						// The box is zeroed now and overwritten once the points are known; bounds
						// remembers where it starts.
						writer.Write((double)0); // Xmin
						writer.Write((double)0); // Ymin
						writer.Write((double)0); // Xmax
						writer.Write((double)0); // Ymax
						writer.Write((uint)1); // Parts
						// The value written is noOfWords, the point count of the record's single
						// part, which starts at point 0.
						writer.Write(noOfWords); // Total number of parts
						writer.Write((uint)0); // First part offset

						// Write coordinates
						int ptr;
						MPCoord first = shp.GetFirstCoordinate(out ptr);
						BoundingBox bbox = this.CreateBoundingBox(first);

						// The first coordinate is written at the start of the ring. The loop then
						// walks the shape's coordinates clockwise from it; an open line is written
						// in its stored order.
						if (myPM.ExportCloseAllShapes)
						{
							this.WriteCoord(writer, first, ref bbox);
						}

						for (int i=0; i < shp.NumberOfCoords; i++)
						{
							MPCoord coord = myPM.ExportCloseAllShapes ? shp.MoveClockwise(ref ptr) : shp.GetCoord(i);
							this.WriteCoord(writer, coord, ref bbox);
						}

						dbFile.AppendRecord();

						// Names of 40 or more characters are cut to their first 39.
						if (shp.Name.Length >= 40)
							dbFile.WriteField(dbFields[0], shp.Name.Substring(0, 39));
						else
							dbFile.WriteField(dbFields[0], shp.Name);

						dbFile.SaveRecord();

						// Update header
						long seek = writer.Seek(0, SeekOrigin.Current);
						// After the points, the writer jumps back to the zeroed box, fills it,
						// then returns to the end so the next record follows. seek is also the
						// byte position shown in the progress window.
						writer.Seek((int)bounds, SeekOrigin.Begin);
						writer.Write(bbox.MinX); // Xmin
						writer.Write(bbox.MinY); // Ymin
						writer.Write(bbox.MaxX); // Xmax
						writer.Write(bbox.MaxY); // Ymax
						writer.Seek((int)seek, SeekOrigin.Begin);
						this.myProgressForm.SetStatus((int)numRecordsWritten, (int)seek);

						// Adjust7 exterma
						if (shpBounds == null)
							shpBounds = new BoundingBox(bbox);
						else
							shpBounds.Add(bbox);
					}

					// A stop is checked after each shape, so the current record is complete before
					// the loop ends.
					if (this.myProgressForm.Stopped())
						break;

				} // foreach

				// When stopped, the header length and box stay zero and no success message is
				// shown, while the records already written stay in the files.
				if (!this.myProgressForm.Stopped())
				{
					writer.Flush();
					// Flush makes the stream length include everything written, then byte 24 gets
					// the file length in words: a header, one 8-byte record header and a 128-byte
					// record make 236 bytes, written as 118.
					writer.Seek(24, SeekOrigin.Begin);
					WriteBigEndian(writer, (uint)(stream.Length >> 1));

					// shpBounds stays null when no shape had coordinates, which leaves the header
					// box at zero.
					if (shpBounds != null)
					{
						writer.Seek(36, SeekOrigin.Begin);
						writer.Write(shpBounds.MinX);
						writer.Write(shpBounds.MinY);
						writer.Write(shpBounds.MaxX);
						writer.Write(shpBounds.MaxY);
					}
	
					idxWriter.Flush();
					idxWriter.Seek(24, SeekOrigin.Begin);
					// The .shx length is 100 bytes plus 8 per record, halved: two records give 58.
					WriteBigEndian(idxWriter, (uint)(idxStream.Length >> 1));

					if (shpBounds != null)
					{
						idxWriter.Seek(36, SeekOrigin.Begin);
						idxWriter.Write(shpBounds.MinX);
						idxWriter.Write(shpBounds.MinY);
						idxWriter.Write(shpBounds.MaxX);
						idxWriter.Write(shpBounds.MaxY);
					}
				}

				if (!this.myProgressForm.Stopped())
				{
					// The files are closed here, before the message, and the finally closes them
					// again, each Close wrapped so a repeat or a failure is ignored.
					writer.Close();
					idxWriter.Close();
					dbFile.Close();
					myProgressForm.Stop();
					MessageBox.Show(null,"The selected shapes have been successfully exported.","PriroMex: Export ESRI Shape", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} // try
			catch (Exception ex)
			{
				// Any exception, including WriteCoord's out-of-extent one, stops the window and
				// reports its message; the finally still closes all three files.
				myProgressForm.Stop();
				MessageBox.Show(null,"There was an error during the export process:\n" + ex.Message,"PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} // catch
			finally
			{
				myProgressForm.Stop();

				// Clean up
				try
				{
					writer.Close();
				}
				catch
				{

				}

				try
				{
					idxWriter.Close();
				}
				catch
				{

				}

				try
				{
					dbFile.Close();
				}
				catch
				{

				}

				myProgressForm.WaitUntilThreadHasStopped();
				myProgressForm = null;
			}
		}

		public void ExportAllShapes(string sFile, Hashtable myShapes, Interop.MapPoint.Map myMap, bool bPushpins)
		{
			// The projections are set before the shape check, as the pushpins-only path also needs
			// them in ExportPushpins.
			this.projMapPoint = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
			this.projExternal = myPM.CreateProjection();
			this.m_Transformer = new OGRWrapper.Transformer(this.projMapPoint, this.projExternal);

			Shapes allShapes = myMap.Shapes;
			bool bShapesCheck = false;
			myProgressForm = new ImportExportByteProgressForm(false, "Shape (SHP)", allShapes.Count + 1);

			// Scans only until the first shape that IsShapeUsable accepts or that is a line; the
			// same test picks the shapes written below.
			foreach (Interop.MapPoint.Shape shp in allShapes)
			{
				if (ShapeController.IsShapeUsable(shp) || shp.Type == Interop.MapPoint.GeoShapeType.geoLine)
				{
					bShapesCheck = true;
					break;
				}
			}

			if (!bShapesCheck)
			{
				// With no such shape, pushpins may still be exported to their own _pushpin files,
				// and no shape .shp is created.
				if (bPushpins)
				{
					// Export the pushpins only...
					try
					{
						this.ExportPushpins(sFile, myMap);
						myProgressForm.Stop();
						MessageBox.Show(null,"The selected shapes have been successfully exported.","PriroMex: Export ESRI Shape", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					catch(Exception ex)
					{
						myProgressForm.Stop();
						MessageBox.Show(null,"There was an error during the export process:\n" + ex.Message,"PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				else
				{
					myProgressForm.Stop();
					MessageBox.Show(null,"There were no shapes or pushpins to export.","PriroMex: Export ESRI Shape", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				// Clean up
				myProgressForm.Stop();
				myProgressForm.WaitUntilThreadHasStopped();
				myProgressForm = null;
				return;
			}

			// Open file
			Stream stream = File.Create(sFile);
			BinaryWriter writer = new BinaryWriter(stream);

			// Index file
			string sIndexFile = Path.ChangeExtension(sFile, ".shx");
			Stream idxStream = File.Create(sIndexFile);
			BinaryWriter idxWriter = new BinaryWriter(idxStream);

			// DBF file
			string sDBFile = Path.ChangeExtension(sFile, ".dbf");
			FlatDatabase.DBase.File dbFile = new FlatDatabase.DBase.File();

			try
			{
				// Write .prj file
				string strProjFile = Path.ChangeExtension(sFile, ".prj");
				this.projExternal.SaveProjectionToESRI(strProjFile);

				// Create the DBF file
				ColumnInfo [] dbFields = new ColumnInfo[1];
				dbFields[0] = new ColumnInfo { Name = "NAME", DataType = typeof(System.String), Length = 40 };
				dbFile.Create(sDBFile, dbFields);

				// Write header file
				WriteBigEndian(writer, SHAPE_FILE_CODE);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				writer.Write((uint)1000);
				writer.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE));
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);

				WriteBigEndian(idxWriter, SHAPE_FILE_CODE);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				idxWriter.Write((uint)1000);
				idxWriter.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE));
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);

				uint numRecordsWritten = 0;
				BoundingBox shpBounds = null;
				int noShapes = 0;
				foreach (Interop.MapPoint.Shape shp in allShapes)
				{
					if (ShapeController.IsShapeUsable(shp) || shp.Type == Interop.MapPoint.GeoShapeType.geoLine)
					{
						// DigitizeMPPoints may return null or an empty list; such a shape writes
						// nothing and uses up no record number.
						List<MPCoord> coordList = MPShape.DigitizeMPPoints(shp, myMap, myPM);
						if ((coordList != null) && (coordList.Count > 0))
						{
							// Apply record header
							uint indexOffset = (uint)(stream.Length >> 1);
							WriteBigEndian(writer, ++numRecordsWritten);
							uint noOfWords = myPM.ExportCloseAllShapes ? (uint)(coordList.Count + 1) : (uint)(coordList.Count); // One extra point - apparently... 
							uint wrdLength = 24 + (noOfWords * 8); // 12 64 bit words + 2 32 bit ints = 24 32 bit words1
							WriteBigEndian(writer, wrdLength);
							writer.Write((uint)(myPM.ExportCloseAllShapes ? ESRI_SHAPETYPE.SHAPETYPE_POLYGON : ESRI_SHAPETYPE.SHAPETYPE_POLYLINE)); // Polygon shape type

							WriteBigEndian(idxWriter, indexOffset);
							WriteBigEndian(idxWriter, wrdLength);

							// Write header
							long bounds = writer.Seek(0, SeekOrigin.Current);
							writer.Write((double)0); // Xmin
							writer.Write((double)0); // Ymin
							writer.Write((double)0); // Xmax
							writer.Write((double)0); // Ymax
							writer.Write((uint)1); // Parts
							writer.Write(noOfWords); // Total number of parts
							writer.Write((uint)0); // First part offset

							// Write coordinates
							BoundingBox bbox = this.CreateBoundingBox(coordList[0]);

							if (myPM.ExportCloseAllShapes)
							{
								// Closed shapes are written clockwise. A clockwise list goes out
								// in order; otherwise the index (Count - i) % Count keeps the
								// first point and reverses the rest, so A, B, C, D become A, D, C,
								// B. A is then written once more to close the ring.
								bool bOrderPoints = MPShape.IsClockwise(coordList);

								for (int i = 0; i < coordList.Count; i++)
								{
									MPCoord coord;

									if (bOrderPoints)
										coord = coordList[i];
									else
										coord = coordList[(coordList.Count - i) % coordList.Count]; // Reverse order of points

									this.WriteCoord(writer, coord, ref bbox);
								}

								// Finish profile by returning back to the first point
								MPCoord first = coordList[0];
								this.WriteCoord(writer, first, ref bbox);
							}
							else
							{
								foreach (MPCoord coord in coordList)
								{
									this.WriteCoord(writer, coord, ref bbox);
								}
							}

							// Update header
							long seek = writer.Seek(0, SeekOrigin.Current);
							writer.Seek((int)bounds, SeekOrigin.Begin);
							writer.Write(bbox.MinX); // Xmin
							writer.Write(bbox.MinY); // Ymin
							writer.Write(bbox.MaxX); // Xmax
							writer.Write(bbox.MaxY); // Ymax
							writer.Seek((int)seek, SeekOrigin.Begin);

							// Adjust exterma
							if (shpBounds == null)
								shpBounds = new BoundingBox(bbox);
							else
								shpBounds.Add(bbox);

							dbFile.AppendRecord();

							// Unnamed or blank shapes get a generated name such as "SHP1";
							// noShapes counts these generated names.
							if (shp.Name == null)
								dbFile.WriteField(dbFields[0], "SHP" + Convert.ToString(++noShapes));
							else
							{
								string strTemp = shp.Name.Trim();

								// Names are stored trimmed, and a trimmed name of 40 or more
								// characters keeps its first 39.
								if (strTemp.Length == 0)
									strTemp = "SHP" + Convert.ToString(++noShapes);
								else if (strTemp.Length >= 40)
									strTemp = strTemp.Substring(0, 39);

								dbFile.WriteField(dbFields[0], strTemp);
							}

							dbFile.SaveRecord();

							this.myProgressForm.SetStatus((int)numRecordsWritten, (int)seek);
						} // if (coordList != null)
					}
					
					if (this.myProgressForm.Stopped())
						break;

				} // foreach

				// Write global header values
				bool bSuccessfulTermination = !myProgressForm.Stopped();

				// bSuccessfulTermination records whether the shape loop finished without a stop;
				// the pushpin export can still turn it false.
				if (!myProgressForm.Stopped())
				{
					writer.Flush();
					writer.Seek(24, SeekOrigin.Begin);
					WriteBigEndian(writer, (uint)(stream.Length >> 1));

					if (shpBounds != null)
					{
						writer.Seek(36, SeekOrigin.Begin);
						writer.Write(shpBounds.MinX);
						writer.Write(shpBounds.MinY);
						writer.Write(shpBounds.MaxX);
						writer.Write(shpBounds.MaxY);
					}
	
					idxWriter.Flush();
					idxWriter.Seek(24, SeekOrigin.Begin);
					WriteBigEndian(idxWriter, (uint)(idxStream.Length >> 1));

					if (shpBounds != null)
					{
						idxWriter.Seek(36, SeekOrigin.Begin);
						idxWriter.Write(shpBounds.MinX);
						idxWriter.Write(shpBounds.MinY);
						idxWriter.Write(shpBounds.MaxX);
						idxWriter.Write(shpBounds.MaxY);
					}

					// Pushpins go to separate files only after both shape headers are patched; a
					// false return keeps the success message from showing.
					if (bPushpins && !myProgressForm.Stopped())
					{
						// Write pushpins
						bSuccessfulTermination = this.ExportPushpins(sFile, myMap);
					}
				}

				if (bSuccessfulTermination && !myProgressForm.Stopped())
				{
					writer.Close();
					idxWriter.Close();
					dbFile.Close();
					myProgressForm.Stop();
					MessageBox.Show(null,"The selected shapes have been successfully exported.","PriroMex: Export ESRI Shape", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					myProgressForm.Stop();
				}

			} // try
			catch (Exception ex)
			{
				myProgressForm.Stop();
				MessageBox.Show(null,"There was an error during the export process:\n" + ex.Message,"PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} // catch
			finally
			{
				myProgressForm.Stop();

				// Clean up
				try
				{
					writer.Close();
				}
				catch
				{

				}

				try
				{
					idxWriter.Close();
				}
				catch
				{

				}

				try
				{
					dbFile.Close();
				}
				catch
				{

				}

				myProgressForm.WaitUntilThreadHasStopped();
				myProgressForm = null;
			}
		}

		internal bool ExportPushpins(string sFile, Interop.MapPoint.Map myMap)
		{
			bool bReturn = true;
			bool bFoundPushpins = false;
			ArrayList listOfFields = new ArrayList();
			// noteColumnSize is the NOTE width before the scan; the cap of 250 is applied after
			// it.
			int noteColumnSize = 10;

			// Two passes run over the same datasets. The first collects column names and the note
			// width; the second writes one point record and one .dbf row for each matched pushpin.
			myProgressForm.SetLabel("Writing the pushpins...");

			// Scan the datasets for pushpins and their fields
			listOfFields.Add("NAME");
			// NAME and NOTE are always the first two columns, which the writing pass relies on
			// when it fills pValues[0] and pValues[1].
			listOfFields.Add("NOTE");

			try
			{
				foreach (DataSet ds in myMap.DataSets)
				{
					if (ds.DataMapType == Interop.MapPoint.GeoDataMapType.geoDataMapTypePushpin || ds.DataMapType == Interop.MapPoint.GeoDataMapType.geoDataMapTypeDynamic)
					{
						// Only pushpin and dynamic datasets not created from dynamic data are
						// read, the same test as the writing pass, so both passes see the same
						// records.
						if (ds.HowCreated != Interop.MapPoint.GeoDataSetHowCreated.geoDataSetHowCreatedByDynamicData)
						{
							Recordset rs = ds.QueryAllRecords();
							rs.MoveFirst();

							// Moves to the first matched record; a dataset with none adds no
							// fields and leaves the note width alone.
							while (!rs.EOF && !rs.IsMatched)
								rs.MoveNext();

							if (!rs.EOF)
							{
								bFoundPushpins = true;

								foreach (Interop.MapPoint.Field fld in rs.Fields)
								{
									// Only fields with a geographic field type and a boolean,
									// currency, date, double or text type become columns. Names
									// are compared in upper case, so the same field in two
									// datasets makes one column.
									if (fld.GeographicFieldType != Interop.MapPoint.GeoFieldType.geoFieldTypeNone && 
										(fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeBoolean ||
										 fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeCurrency ||
										 fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeDateTime ||
										 fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeDouble ||
										 fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeText))
									{
										string fldName = fld.Name.ToUpper();

										// Search to see if it's been added
										bool bFound = false;

										for (int i=0; i < listOfFields.Count && !bFound; i++)
										{
											if (fldName == (listOfFields[i] as string))
												bFound = true;
										}

										if (!bFound)
											listOfFields.Add(fldName);
									}
								}

								// NOTE starts at 10 and grows to the longest note of the matched
								// pushpins across the datasets.
								for (; !rs.EOF; rs.MoveNext())
									if (rs.IsMatched)
										noteColumnSize = Math.Max(noteColumnSize, rs.Pushpin.Note.Length);
							}

							rs = null;
							
							if (myProgressForm.Stopped())
								return false;
						}
					}
				}
			}
			catch(Exception ex)
			{
				// A failure in the scan returns false before any pushpin file is created.
				MessageBox.Show(null,"There was an error during the preliminary scan of the pushpins:\n" + ex.Message,"PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// Garbage cleanup
			GC.Collect();

			// Build the DBF file
			if (!bFoundPushpins)
				return true;

			// The NOTE width is capped at 250 characters, while every other column is 40.
			if (noteColumnSize > 250)
				noteColumnSize = 250;

			ColumnInfo [] pColumns = new ColumnInfo[listOfFields.Count];
			// Maps each original upper-case field name to its column index, so values land in the
			// right column even when the stored name is shortened.
			Dictionary<string, int> listOfDBColumns = new Dictionary<string, int>();
			int numColumns = 0;

			foreach (string sField in listOfFields)
			{
				if (sField == "NOTE")
				{
					listOfDBColumns.Add(sField, numColumns);
					pColumns[numColumns++] = new ColumnInfo { Name = sField, DataType = typeof(System.String), Length = noteColumnSize };
				}
				else
				{
					string strCompositeField = "";

					// Names under 10 characters are kept, as a dBase field name holds at most 10.
					// A longer name keeps 9 characters plus a suffix from one more than the number
					// of earlier columns sharing that prefix: POPULATION becomes POPULATIO1 and
					// the next such name POPULATIO2. From 10 on, the suffix is the character at
					// code noFields + 65, so 10 gives K.
					if (sField.Length < 10)
						strCompositeField = sField;
					else
					{
						// Generate name
						int noFields = 1;
						string sShortName = sField.Substring(0, 9);

						for (int i=0; i < numColumns; i++)
						{
							if (pColumns[i].Name.Length >= 9 && pColumns[i].Name.Substring(0, 9) == sShortName)
								noFields++;
						}

						if (noFields >= 10)
							strCompositeField = sShortName + (char)(noFields + 65);
						else
							strCompositeField = sShortName + (char)(noFields + 48);
					}

					listOfDBColumns.Add(sField, numColumns);
					pColumns[numColumns++] = new ColumnInfo { Name = strCompositeField, DataType = typeof(System.String), Length = 40 };
				}
			}

			// Create the dbf file
			string sFilenameBase = Path.ChangeExtension(sFile, "");

			// ChangeExtension with an empty extension leaves the trailing period, which is dropped
			// before the suffix: out.shp becomes out. and then out_pushpin.shp, whose base the
			// .dbf, .shx and .prj share.
			if (sFilenameBase[sFilenameBase.Length - 1] == '.')
				sFilenameBase = sFilenameBase.Substring(0, sFilenameBase.Length - 1) + "_pushpin.shp";
			else
				sFilenameBase += "_pushpin.shp";

			string sDBFilename = Path.ChangeExtension(sFilenameBase, ".dbf");

			FlatDatabase.DBase.File dbFile = new FlatDatabase.DBase.File();

			// The .dbf is created first; if its header cannot be written, false is returned before
			// any .shp, .shx or .prj exists.
			if (!dbFile.Create(sDBFilename, pColumns))
			{
				MessageBox.Show(null,"There was an error writing the header to the pushpin DBF file", "PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				bReturn = false;
				return bReturn;
			}

			// Create the shp file, shx file and prj file
			Stream stream = File.Create(sFilenameBase);
			BinaryWriter writer = new BinaryWriter(stream);

			// Index file
			string sIndexFile = Path.ChangeExtension(sFilenameBase, ".shx");
			Stream idxStream = File.Create(sIndexFile);
			BinaryWriter idxWriter = new BinaryWriter(idxStream);

			// Write .prj file
			string strProjFile = Path.ChangeExtension(sFilenameBase, ".prj");
			this.projExternal.SaveProjectionToESRI(strProjFile);

			// All files created, now loop through the pushpins
			try
			{
				// Write headers
				// Write header file
				WriteBigEndian(writer, SHAPE_FILE_CODE);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				WriteBigEndian(writer, 0);
				writer.Write((uint)1000);
				// Same 100-byte header layout as the shape exports, but with the point type.
				writer.Write((uint)ESRI_SHAPETYPE.SHAPETYPE_POINT);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);
				writer.Write((double)0);

				WriteBigEndian(idxWriter, SHAPE_FILE_CODE);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				WriteBigEndian(idxWriter, 0);
				idxWriter.Write((uint)1000);
				idxWriter.Write((uint)ESRI_SHAPETYPE.SHAPETYPE_POINT);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);
				idxWriter.Write((double)0);

				uint numRecordsWritten = 0;
				BoundingBox shpBounds = null;
				string [] pValues = new string[listOfFields.Count];

				// Traverse datasets
				if (myProgressForm.Stopped())
					return false;

				foreach (DataSet ds in myMap.DataSets)
				{
					if (ds.DataMapType == Interop.MapPoint.GeoDataMapType.geoDataMapTypePushpin || 
						ds.DataMapType == Interop.MapPoint.GeoDataMapType.geoDataMapTypeDynamic)
					{
						if (ds.HowCreated != Interop.MapPoint.GeoDataSetHowCreated.geoDataSetHowCreatedByDynamicData)
						{
							Recordset rs = ds.QueryAllRecords();
							rs.MoveFirst();

							while (!rs.EOF)
							{
								if (rs.IsMatched)
								{
									Interop.MapPoint.Pushpin pushpin = rs.Pushpin;

									// Apply index header
									uint indexOffset = (uint)(stream.Length >> 1);
									WriteBigEndian(writer, ++numRecordsWritten);
									// Every point record is 10 words: the 4-byte type plus two
									// 8-byte doubles, 20 bytes. The .shx entry repeats the offset
									// and that length.
									WriteBigEndian(writer, 10);
									WriteBigEndian(idxWriter, indexOffset);
									WriteBigEndian(idxWriter, 10);

									// Write the coordinate
									writer.Write((uint)ESRI_SHAPETYPE.SHAPETYPE_POINT);
									MPCoord coord = new MPCoord(pushpin.Location);

									// The overall box is seeded from the first pushpin, and
									// WriteCoord then widens it with every pushpin, including the
									// first.
									if (shpBounds == null)
										shpBounds = CreateBoundingBox(coord);

									this.WriteCoord(writer, coord, ref shpBounds);

									// Write the fields
									for (int i = 0; i < pValues.Length; i++)
										pValues[i] = "";

									// Name and note always defined
									pValues[0] = pushpin.Name;
									// Columns with no value for this pushpin stay empty after the
									// reset above.
									pValues[1] = pushpin.Note;

									foreach (Field fld in rs.Fields)
									{
										// Any exception, such as a name missing from
										// listOfDBColumns or ToString on a null value, skips just
										// that field.
										try
										{
											if (fld.GeographicFieldType != Interop.MapPoint.GeoFieldType.geoFieldTypeNone && 
												(fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeBoolean ||
												fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeCurrency ||
												fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeDateTime ||
												fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeDouble ||
												fld.Type == Interop.MapPoint.DataTypeEnum.dataTypeText))
											{
												string fldName = fld.Name.ToUpper();

												// Search to see if it's been added
												int fldIndex = listOfDBColumns[fldName];
												string sValue = ((Object)fld.Value).ToString();

												// Check for size
												if (sValue.Length < 40)
													pValues[fldIndex] = sValue;
												else
													pValues[fldIndex] = sValue.Substring(0, 39);
											}
										}
										catch
										{
										}

										if (myProgressForm.Stopped())
											return false;
									}

									dbFile.AppendRecord();
									int ptr = 0;

									// Writes every column in order, pValues and pColumns sharing
									// the indexes from listOfDBColumns.
									while (ptr < pColumns.Length)
										dbFile.WriteField(pColumns[ptr], pValues[ptr++]);

									dbFile.SaveRecord();
									pushpin = null;

									// A stop returns false at once; the finally closes the files,
									// whose headers keep a zero length and box.
									if (myProgressForm.Stopped())
										return false;
								}

								rs.MoveNext();
							}

							rs = null;

							if (myProgressForm.Stopped())
								return false;

							// Garbage cleanup
							GC.Collect();
						}
					}
				}

				// After all datasets, the lengths in words and the overall box are patched as in
				// the shape exports.
				writer.Flush();
				writer.Seek(24, SeekOrigin.Begin);
				WriteBigEndian(writer, (uint)(stream.Length >> 1));

				if (shpBounds != null)
				{
					writer.Seek(36, SeekOrigin.Begin);
					writer.Write(shpBounds.MinX);
					writer.Write(shpBounds.MinY);
					writer.Write(shpBounds.MaxX);
					writer.Write(shpBounds.MaxY);
				}
	
				idxWriter.Flush();
				idxWriter.Seek(24, SeekOrigin.Begin);
				WriteBigEndian(idxWriter, (uint)(idxStream.Length >> 1));

				if (shpBounds != null)
				{
					idxWriter.Seek(36, SeekOrigin.Begin);
					idxWriter.Write(shpBounds.MinX);
					idxWriter.Write(shpBounds.MinY);
					idxWriter.Write(shpBounds.MaxX);
					idxWriter.Write(shpBounds.MaxY);
				}
			}
			catch(Exception ex)
			{
				// Errors are reported here and returned as false; the finally closes the three
				// files either way.
				MessageBox.Show(null,"There was an error during the pushpin export process:\n" + ex.Message,"PriroMex: Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				bReturn = false;
			}
			finally
			{
				// Close the handles
				writer.Close();
				idxWriter.Close();
				dbFile.Close();
			}

			return bReturn;
		}
	}
}
