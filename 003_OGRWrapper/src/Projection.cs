using System;
using System.IO;

namespace OGRWrapper 
{
	public class Projection 
	{
		#region Constants
		/*
			These return the result of the function import from coord sys
		*/
		//successful termination
		const int OGRERR_NONE = 0;
		//not enough data to deserialize
		const int OGRERR_NOT_ENOUGH_DATA = 1;
		//Not enough memory
		const int OGRERR_NOT_ENOUGH_MEMORY = 2;
		//unsupported geometry type
		const int OGRERR_UNSUPPORTED_GEOMETRY_TYPE = 3;
		//unsupported operation
		const int OGRERR_UNSUPPORTED_OPERATION = 4;
		//corrupt data
		const int OGRERR_CORRUPT_DATA = 5;
		//generic failure
		const int OGRERR_FAILURE = 6;
		//unsupported SRS
		const int OGRERR_UNSUPPORTED_SRS = 7;
		//invalid handle
		const int OGRERR_INVALID_HANDLE = 8;
		#endregion

		#region Private Members
		/// <summary>
		/// This flag is set only after a coordinate system has loaded without error, and every
		/// creator clears it first, so a failed load leaves the object uninitialised.
		/// </summary>
		private bool _bInitialized;

		//OGR Spatial Reference pointer
		internal OSGeo.OSR.SpatialReference _srSystem;
		#endregion

		#region Constructors
		public Projection() 
		{
			_bInitialized = false;
			SetExtentsToFullEarth();
		}

		//constructor
		//build a projection from the list of predefined coordinate sytems
		public Projection(CoordSystemEnum coord_sys) 
		{
			_bInitialized = false;
			SetExtentsToFullEarth();

			CreateProjectionFromPredefined(coord_sys);
		}

		//constructor
		//build a projection from UTM parameters
		public Projection(int nUTMZone, bool bNorth, DatumEnum eDatum)
		{
			_bInitialized = false;
			// This constructor does not call SetExtentsToFullEarth because CreateProjectionFromUTM
			// sets all four extents itself.
			CreateProjectionFromUTM(nUTMZone, bNorth, eDatum);
		}
		#endregion

		#region Public methods and properties

		public void SetExtentsToFullEarth() 
		{
			_lfNorthExtent = 90.0;
			_lfSouthExtent = -90.0;
			_lfWestExtent = -180.0;
			_lfEastExtent = 180.0;
		}
		
		public bool Initialized 
		{
			get { return(_bInitialized); }
		}
		
		internal OSGeo.OSR.SpatialReference OGRProjection 
		{
			get { return( _srSystem); }
		}

		private	double _lfNorthExtent;
		public double NorthExtent 
		{
			get { return( _lfNorthExtent); }
		}

		private double _lfSouthExtent;
		public double SouthExtent 
		{
			get { return(_lfSouthExtent); }
		}

		private	double _lfEastExtent;
		public double EastExtent 
		{
			get { return (_lfEastExtent); }
		}
			
		private	double _lfWestExtent;
		public double WestExtent 
		{
			get { return( _lfWestExtent); }
		}

		/// <summary>
		/// A function to create the projection from an ESRI PRJ file
		/// </summary>
		/// <param name="sPrjFile"></param>
		public void CreateProjectionFromESRI(String sPrjFile) 
		{
			//set to full earth
			SetExtentsToFullEarth();

			//create a string out of the file
			StreamReader srPrj = File.OpenText(sPrjFile);
			// ImportFromESRI takes an array of lines, so the whole file is passed as a single
			// element.
			string[] prjCSString = { srPrj.ReadToEnd() };
			srPrj.Close();

			//create the projection
			this._bInitialized = false;
			// An empty definition string gives a blank spatial reference for the import to fill.
			_srSystem = new OSGeo.OSR.SpatialReference("");
			int res = _srSystem.ImportFromESRI( prjCSString);

			//check ogr return code and raise an exception on error
			if (res != OGRERR_NONE) 
			{
				throw new DataNotReadableException("Error when trying to interpret the ESRI PRJ projection data");
			}
			// The flag is set only after a successful import; a failed import leaves it false,
			// with extents already reset to full earth.
			_bInitialized = true;
		}


		/// <summary>
		/// A function to create the projection from a MICoordSys string
		/// </summary>
		/// <param name="sCoordSys"></param>
		public void CreateProjectionFromCoordSys(String sCoordSys) 
		{
			//set to full earth
			SetExtentsToFullEarth();

			//create the projection
			_bInitialized = false;
			try 
			{

				_srSystem = new OSGeo.OSR.SpatialReference("");
				// The import result code is checked below, and anything the binding itself throws
				// is also turned into DataNotReadableException.
				int res = _srSystem.ImportFromMICoordSys( sCoordSys);

				//check return code and give some feedback
				if (res != Projection.OGRERR_NONE ) 
				{
					throw new DataNotReadableException("Error when trying to interpret the MapInfo projection data" );
				}
			} 
			catch  
			{
				throw new DataNotReadableException("Error when trying to interpret the MapInfo projection data");
			}

			_bInitialized = true;
		}


		/// <summary>
		/// CreateProjectionFromPredefined
		/// Builds projection information from a predefined list held in the library
		/// </summary>
		/// <param name="coord_sys"></param>
		public void CreateProjectionFromPredefined(CoordSystemEnum coord_sys) 
		{
			// NotDefined leaves the object uninitialised with a null reference, so it cannot be
			// used in a Transformer or saved.
			if (coord_sys == CoordSystemEnum.NotDefined) 
			{
				//this is the non-geographic, already projected default - no action taken
				_srSystem = null;
				_bInitialized = false;
				SetExtentsToFullEarth();
			}
			else if(coord_sys == CoordSystemEnum.GeographicWGS84) 
			{
				//create and initialise predefined coordinate system
				_srSystem = new OSGeo.OSR.SpatialReference("");
				_bInitialized = false;
				if(_srSystem.SetWellKnownGeogCS("WGS84") == Projection.OGRERR_NONE) 
				{
					//no extents known for this projection - default to full earth
					SetExtentsToFullEarth();
					_bInitialized = true;
				}
				else throw new Exception("Projection.CreateProjectionFromPredefined: Fatal error");
			}
			else if(coord_sys == CoordSystemEnum.OSGBNationalGrid) 
			{
				//create and initialise predefined coordinate system
				_bInitialized = false;
				_srSystem = new OSGeo.OSR.SpatialReference("");
				// These extents are a longitude and latitude box in degrees, not grid coordinates.
				if(_srSystem.ImportFromMICoordSys("Earth Projection 8,79,\"m\",-2,49,0.9996012717,400000,-100000") == Projection.OGRERR_NONE) 
				{
					_bInitialized = true;
					_lfWestExtent = -9;
					_lfEastExtent = 3;
					_lfSouthExtent = 49;
					_lfNorthExtent = 62;
				}
				else throw new Exception("Projection.CreateProjectionFromPredefined: Fatal error");
			} 
			else if(coord_sys == CoordSystemEnum.GeographicOSGB36) 
			{
				_bInitialized = false;
				_srSystem = new OSGeo.OSR.SpatialReference("");
				if(_srSystem.ImportFromMICoordSys("Earth Projection 1,79") == Projection.OGRERR_NONE) 
				{
					//no extents known for this projection - default to full earth
					SetExtentsToFullEarth();
					_bInitialized = true;
				}
				else throw new Exception("Projection.CreateProjectionFromPredefined: Fatal error");
			}
			else 
			{
				//invalid param passed
				throw new BadParameterException("Predefined projection "+ coord_sys.ToString() +" not recognised");
			}
		}


		//Create a UTM projection with the given zone, hemisphere and datum
		public void CreateProjectionFromUTM(int nUTMZone, bool bNorth, DatumEnum eDatum) 
		{
			//blow away the current projection
			_srSystem		= null;
			_bInitialized	= false;
  
			//first, try to create a UTM
			_srSystem = new OSGeo.OSR.SpatialReference("");
			// SetUTM takes the hemisphere as an integer, where 1 means north and 0 means south.
			if(_srSystem.SetUTM(nUTMZone, bNorth ? 1 : 0) == Projection.OGRERR_NONE) 
			{
				//then try to set the datum
				if(_srSystem.SetWellKnownGeogCS(OGRStringTables.GetDatumText(eDatum)) == Projection.OGRERR_NONE) 
				{
					//success
					_bInitialized = true;
				}
				else throw new BadParameterException("Projection.CreateProjectionFromUTM: Fatal error when setting the datum");
			}
			else throw new BadParameterException("Projection.CreateProjectionFromUTM: Fatal error when setting the UTM zone");

			//figure out normal UTM extents
			_lfWestExtent = -180 + (nUTMZone - 1)*6;
			_lfEastExtent = -174 + (nUTMZone - 1)*6;
			if(nUTMZone > 1)
				_lfWestExtent = _lfWestExtent - 6;
			if(nUTMZone < 60)
				_lfEastExtent = _lfEastExtent + 6;
  
			//no defined limitations on +- 90 degree areas
			_lfNorthExtent = bNorth ? 90.0 : 0.0;
			_lfSouthExtent = bNorth ? 0.0 : -90.0;
		}

		/// <summary>
		/// Creates an ESRI PRJ file from the currently stored Projection object.
		/// </summary>
		/// <param name="sPrjFile"></param>
		public void SaveProjectionToESRI(String sPrjFile) 
		{
			//check initialisation
			if (!_bInitialized)
				throw new NotInitializedException("Projection has not been initialized");

			//transform PROJ.4-style projection strings to match ESRI-style using ESRI's convention
			int res = _srSystem.MorphToESRI();
			if (res != Projection.OGRERR_NONE) 
			{
				throw new FailureException("Could not convert the projection names to the ESRI format");
			}

			string wktPrj;

			//dump the .prj file text
			res = _srSystem.ExportToWkt(out wktPrj);
			if (res != Projection.OGRERR_NONE) 
			{
				throw new FailureException("Could not export the coordinate system into the ESRI prj format");
			}

			//set style back from ESRI's so the stored projection keeps its original naming
			res = _srSystem.MorphFromESRI();
			if (res != Projection.OGRERR_NONE) 
			{
				throw new FailureException("Could not convert the projection names back from the ESRI format");
			}

			//write the projection string to the file
			StreamWriter sw = new StreamWriter(sPrjFile, false);

			sw.Write(wktPrj);
			sw.Close();
		}


		/// <summary>
		/// Saves the current Projection to a MapInfo CoordSys string
		/// </summary>
		public string SaveProjectionToCoordSys() 
		{
			//check initialisation
			if (!_bInitialized)
				throw new NotInitializedException("Projection has not been initialized");

			//make call
			string sCoordSys;
			// A nonzero result code is passed on in the exception message to help with diagnosis.
			int res = _srSystem.ExportToMICoordSys(out sCoordSys);
			if (res != Projection.OGRERR_NONE) 
			{
				throw new FailureException("Attempt to save Projection to MapInfo CoordSys String Failed. Error: " + res.ToString());
			}

			return( sCoordSys);
		}

		#endregion
	}
}
