/*
 * Declares the option enums used by styles and two contracts for moving KML data. ExportInterface
 * is implemented by KMLExporter, with the call order CreateFile, then cameras, styles and shapes,
 * then CloseFile. ImportInterface reports success of OpenFile and LoadData as bool, and its other
 * members expose camera values, styles by name, shapes by id and the whole shape table.
 */
using System;
using System.Collections; // for hashtable

namespace KMLLib {
    /// <summary>
    /// These values reach the file as text through KMLStyle helpers such as ColorModeAsString and
    /// DisplayModeAsString, called by the exporter.
    /// </summary>
    public enum DisplayModeEnum { Default, Hide };
    public enum ColorModeEnum { Normal, Random };
    public enum HotSpotUnitsEnum {Pixels, Fraction, InsetPixels };
    /// <summary>
    /// ListStyle and WriteStyle iterate these by index up to ListStyle.NUM_ITEMICON_TYPES, so
    /// order and count must stay in sync with that constant.
    /// </summary>
    public enum ItemIconTypeEnum { Open, Closed, Error, Fetching0, Fetching1, Fetching2 };
    public enum ListItemTypeEnum { Check, RadioFolder, CheckOffOnly, CheckHideChildren };
    //---------------------------------------------------------------------
    /// <summary>
    /// Interface to pass in for creating documents.
    /// </summary>
    //---------------------------------------------------------------------
    public interface ExportInterface {
        void CreateFile(string fname, bool bFragment);
        void CloseFile();
        /// <summary>
        /// Latitude comes before longitude in every SetCamera overload, though KMLExporter writes
        /// longitude first in the file.
        /// </summary>
        void SetCamera(double lat, double lng);
        void SetCamera(double lat, double lng, double alt);
        void SetCamera(double lat, double lng, double alt, double heading, double tilt, double roll);
        void AddStyle(KMLStyle style);
        /// <summary>
        /// AltitudeModeEnum is declared with KMLShape; its values in order are ClampToGround,
        /// RelativeToGround and Absolute.
        /// </summary>
        void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude);
        void WritePoint(string id, KMLCoord cd, string name, KMLStyle style);
        void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc);
        void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate);
        void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style);
        void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc);
        void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate);
        void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style);
        void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc);

    }
    public interface ImportInterface {
        bool OpenFile(string fname);
        bool LoadData();
        double CameraLatitude {get;}
        double CameraLongitude {get;}
        double CameraAltitude {get;}
        double CameraHeading {get;}
        double CameraTilt {get;}
        double CameraRoll {get;}
        KMLStyle Style(string name);
        KMLShape Shape(string id);
        System.Collections.Hashtable Shapes { get;}
    }
}
