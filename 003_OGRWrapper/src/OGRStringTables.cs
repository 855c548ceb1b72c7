using System;
using System.Collections; //for enumeration

namespace OGRWrapper {


	/// <summary>
	/// OGRStringTables is a class to wrap the string-projection lookups
	/// Behaves as a collection of static members
	/// </summary>

	public class OGRStringTables {

		//functions returning locally stored string tables for ogr projection types

		private static string[] DatumGeogCSText = {
													"WGS84", "NAD27", "NAD83", "WGS72"
												  };

		/// <summary>
		/// Entries are indexed by CoordSystemEnum value, so this list must stay in step with that
		/// enum.
		/// </summary>
		private static string[] CoordSysText = {
												   "(not defined)",
												   "Geographic Coordinates, WGS84 Datum",
												   "British OS National Grid, OSGB36 Datum",
												   "Geographic Coordinates, OSGB36 Datum",
												   };



		public static string GetDatumText (DatumEnum e) 
		{
			// An enum value outside the table throws IndexOutOfRangeException.
			return( DatumGeogCSText [ (int) e]);
		}


		//return array of strings containing DatumGeogCSText, this is for UTM Datum View Combo
		public static string[] UTMDatumList () 
		{
			// The shared array itself is returned, so a caller that changes an element changes it
			// for every later lookup.
			return (DatumGeogCSText);
		}

		//return the UI friendly name of the specified projection type
		public static string GetCoordSystemText (CoordSystemEnum e) 
		{
			return( CoordSysText [ (int) e]);
		}
		//return an array of strings containing the UI friendly list of projection names
		public static string[] GetCoordSystems() 
		{
			return( OGRStringTables.CoordSysText);
		}

		//functions for displaying the UTM list
		private static string FormatLNG(int lng) 
		{
			// A longitude of 180 is shown as "180W" because the 180 meridian is both east and
			// west; 0 is shown as "0E".
			return Math.Abs(lng) + (lng >= 0 && lng != 180 ? "E": "W");
		}

		public static string[] FetchUTMNames() 
		{
			string[] pCoordList = new string[ 60];
			int iZone, iZoneNum, iLLng, iULng;

			// Zone numbers start at 1 while array slots start at 0, so list position plus one
			// gives the UTM zone number.
			for( iZone = 0, iZoneNum = 1; iZone < 60; iZone++, iZoneNum++) 
			{
				// Each zone is 6 degrees wide. For example, zone 31 (iZone 30) spans 0E to 6E.
				iLLng = -180 + (iZone*6); iULng = -174 + (iZone*6);
				pCoordList[ iZone] = "UTM Zone " + (iZoneNum).ToString() + ",  Longitude " + 
										FormatLNG(iLLng) + " - " + FormatLNG(iULng);
			}

			return (pCoordList);
		}
	}
}
