/*
 * Declares the exception types that the projection and transformer classes throw on failure, plus
 * two enums whose integer values are used as indexes into the string tables, so member order must
 * match those tables.
 */
using System;

namespace OGRWrapper {
	//
	/// Exceptions
	//
	public class NotInitializedException : System.ApplicationException {
		public NotInitializedException(string message) : base(message) {}
	}
	public class BadParameterException : System.ApplicationException {
		public BadParameterException(string message) : base(message) {}
	}
	public class DataNotReadableException : System.ApplicationException {
		public DataNotReadableException(string message) :	base(message) {}
	}
	public class TransformNotPossibleException : System.ApplicationException {
		public TransformNotPossibleException(string message) : base(message) {}
	}
	public class TransformException : System.ApplicationException {
		public TransformException(string message) : base(message) {}
	}
	public class FailureException : System.ApplicationException {
		public FailureException(string message) : base(message) {}
	}
	/// <summary>
	/// Inside this namespace, this name hides System.NotImplementedException.
	/// </summary>
	public class NotImplementedException : System.ApplicationException {
		public NotImplementedException(string message) : base(message) {}
	}

	//
	/// Coordinate System enumerated type
	//
	public enum CoordSystemEnum {
		/// <summary>
		/// The members after NotDefined count up from 0, so NotDefined picks CoordSysText entry 0.
		/// </summary>
		NotDefined = 0,
		GeographicWGS84,
		OSGBNationalGrid,
		GeographicOSGB36,
	};

	//
	/// Datum enumerated type
	//
	public enum DatumEnum {
		/// <summary>
		/// Each value indexes DatumGeogCSText: NAD27 is 1, which gives "NAD27" as the UTM datum
		/// name.
		/// </summary>
		WGS84 = 0,
		NAD27,
		NAD83,
		WGS72
	}
}
