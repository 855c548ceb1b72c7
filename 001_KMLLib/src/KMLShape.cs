using System;
using System.Collections; // for hashtable

namespace KMLLib {
    /// <summary>
    /// Place altitude data.
    /// </summary>
    public enum AltitudeModeEnum { ClampToGround, RelativeToGround, Absolute };
    /// <summary>
    /// Shape element that stores one shape: placemark, path, multigeometry etc
    /// </summary>
    public class KMLShape {
        /// <summary>
        /// Whitespace separating coordinate tuples in KML text; commas stay inside a tuple.
        /// </summary>
        internal static char[] sp_delimiters = { ' ', '\t', '\n' }; // delimiters for splitting a list of values
        /// <summary>
        /// Shared across all shapes and never reset, so generated IDs stay distinct within a
        /// process; not synchronized across threads.
        /// </summary>
        private static int _nUnknownCounter = 1;
        private string _id;
        private string _name;
        private string _description;
        private bool _extrude;
        private AltitudeModeEnum _altMode;
        private string _styleName;
        private KMLStyle _style;

        //---------------------------------------------------------------------
        /// <summary>
        /// Constructor for a base shape - will be all caller types
        /// </summary>
        /// <param name="id">Shape ID</param>
        /// <param name="name">Shape Name</param>
        //---------------------------------------------------------------------
        public KMLShape(string id, string name) {
            // Null or empty id gets a generated "ShapeN" so every shape has an ID.
            if (id == null || id.Length == 0)
                _id = "Shape" + (_nUnknownCounter++).ToString();
            else
                _id = id;
            _name = name;
            _description = "";
            _extrude = false;
            // Defaults: no extrusion, clamped to ground, no style.
            _altMode = AltitudeModeEnum.ClampToGround;
            _style = null;
            _styleName = "";
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Default constructor
        /// </summary>
        //---------------------------------------------------------------------
        private KMLShape() { }
        ~KMLShape() { _style = null; }
        //---------------------------------------------------------------------
        /// <summary>
        /// Name of of the shape
        /// </summary>
        //---------------------------------------------------------------------
        public string Name { get { return _name; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// ID of the shape
        /// </summary>
        //---------------------------------------------------------------------
        public string ID { get { return _id; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Shape description
        /// </summary>
        //---------------------------------------------------------------------
        public string Description {
            get { return _description; }
            set { _description = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// The name of the style associated with this shape
        /// </summary>
        //---------------------------------------------------------------------
        public string StyleName { get { return _styleName; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// The style object associated the the shape
        /// </summary>
        //---------------------------------------------------------------------
        public KMLStyle Style { get {return _style; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Connect a style to this shape
        /// </summary>
        //---------------------------------------------------------------------
        internal void AddStyle(string name, Hashtable styles) {
            // Only "#name" is treated as a reference to be resolved; any other value, including
            // "", is stored as the style name with no style object.
            if (name == "" || name[0] != '#') { // not a place holder but the style itself?
                _styleName = name;
                _style = null;
                return;
            }
            // Lookup by the name without '#'; a missing key leaves _style null.
            _styleName = name.Substring(1, name.Length - 1); // strip off the pound sign
            _style = styles[_styleName] as KMLStyle;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Connect a style to this shape
        /// </summary>
        //---------------------------------------------------------------------
        internal void AddStyle(string name, Hashtable styles, Hashtable synonyms) {
            if (name == "" || name[0] != '#') { // not a place holder but the style itself?
                _styleName = name;
                _style = null;
                return;
            }
            string temp = name.Substring(1, name.Length - 1);
            // A synonym maps the referenced name to another "#name"; its value must start with
            // '#', since the first character is stripped without checking.
            string temp2 = synonyms.ContainsKey(temp) ? synonyms[temp] as string : name;
            _styleName = temp2.Substring(1, temp2.Length - 1); // strip off the pound sign
            // Null when the resolved name is not in the table.
            _style = styles[_styleName] as KMLStyle;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// If the new style does not exist, link to incomming stlye, otherwise merge
        /// </summary>
        /// <param name="new_style">incomming style</param>
        //---------------------------------------------------------------------
        internal void MergeStyle(KMLStyle new_style) {
            // First style is linked by reference, not copied, so later merges into this shape
            // modify that shared object too.
            if (_style == null) {
                _style = new_style;
                _styleName = _style.Name;
                return;
            }
            _style.Merge(new_style);    // merge the style (which one should override the preexisting ones.
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Set and get the Extrude flag
        /// </summary>
        //---------------------------------------------------------------------
        public bool Extrude {
            get { return _extrude; }
            set { _extrude = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Set and get the Altitude Mode flag
        /// </summary>
        //---------------------------------------------------------------------
        public AltitudeModeEnum AltitudeMode {
            get { return _altMode; }
            set { _altMode = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Converts the altitude mode enum to a string
        /// </summary>
        /// <param name="en">enum to turn into a string</param>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public static string AltitudeModeToString(AltitudeModeEnum en) {
            switch (en) {
                case AltitudeModeEnum.ClampToGround:
                    return "clampToGround";
                case AltitudeModeEnum.RelativeToGround:
                    return "relativeToGround";
                case AltitudeModeEnum.Absolute:
                    return "absolute";
            }
            return "";
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Convert the sring passed in to a known enum.
        /// </summary>
        /// <param name="ii">string to convert</param>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public static AltitudeModeEnum AltitudeModeFromString(string ii) {
            // Case-insensitive; any unknown text falls back to ClampToGround rather than failing.
            string ss = ii.ToLower();
            if (ss == "clamptoground")
                return AltitudeModeEnum.ClampToGround;
            if (ss == "relativetoground")
                return AltitudeModeEnum.RelativeToGround;
            if (ss == "absolute")
                return AltitudeModeEnum.Absolute;
            return AltitudeModeEnum.ClampToGround;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// If false, object does not really contain useful data.
        /// </summary>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public virtual bool Valid { get { return true; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Derived shape types can override this to load in their special data.
        /// </summary>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public virtual void AddCoordinates(string cd) { }
    }
}
