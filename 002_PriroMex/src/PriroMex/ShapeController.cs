using System;
using System.Collections;
using Interop.MapPoint;

namespace PriroMex
{
    /// <summary>
    /// The add-in's state: the MapPoint application and its active map, the one ParameterModel,
    /// and the selected shapes by name. Also names shapes and tells which shapes MPShape can use.
    /// </summary>
    internal class ShapeController
    {
        internal static Application MapPointApp;
        internal static Map ActiveMap;
        internal static ParameterModel PM;
        internal static Hashtable SelectedShapes = new Hashtable();

        /// <summary>
        /// Names unique among the shapes of the active map
        /// </summary>
        internal static class NameFactory
        {
            private static int nNameCounter = 0;

            internal static string CreateNewName()
            {
                string sName;
                do
                {
                    sName = "MPSS" + (++nNameCounter).ToString();
                } while (NameIsUsed(sName, null));
                return sName;
            }

            /// <summary>
            /// The shape's own name, unless another shape has it; the shape is then renamed.
            /// </summary>
            internal static string CheckNameIsUnique(Shape shp)
            {
                string sName = MakeUnique(shp.Name, shp);
                if (sName != shp.Name)
                    shp.Name = sName;
                return sName;
            }

            internal static string CheckNameIsUnique(string name)
            {
                if (name == null || name == "")
                    return CreateNewName();
                return MakeUnique(name, null);
            }

            private static string MakeUnique(string name, Shape self)
            {
                string sName = name;
                for (int n = 2; NameIsUsed(sName, self); n++)
                    sName = name + " (" + n.ToString() + ")";
                return sName;
            }

            private static bool NameIsUsed(string name, Shape self)
            {
                if (ActiveMap == null)
                    return false;
                foreach (Shape oShp in ActiveMap.Shapes)
                {
                    if (oShp != self && name.Equals(oShp.Name))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True for the shapes MPShape can digitize: freeforms, polylines, and rectangle, oval and
        /// radius autoshapes. Straight lines and circles are not.
        /// </summary>
        internal static bool IsShapeUsable(Shape shp)
        {
            if (shp.Type == GeoShapeType.geoLine || shp.Type == GeoShapeType.geoShapeCircle)
                return false;
            if (shp.Type == GeoShapeType.geoShapeAutoShape)
                return shp.AutoShapeType == GeoAutoShapeType.geoAutoShapeRectangle ||
                    shp.AutoShapeType == GeoAutoShapeType.geoAutoShapeOval || (int)shp.AutoShapeType == 1009;
            return true;
        }
    }
}
