using System;
using System.Collections;

namespace PriroMex
{
    /// <summary>
    /// An ordered and uniqued list of MPCoords
    /// </summary>
    internal class MPCoordSet
    {
        private ArrayList myCoords;

        public MPCoordSet()
        {
            myCoords = new ArrayList();
        }

        ~MPCoordSet()
        {
            myCoords.Clear();
            myCoords = null;
        }

        internal int Size { get { return myCoords.Count; } }

        internal MPCoord this[int idx]
        {
            get
            {
                // An out-of-range index gives null rather than throwing.
                if ((idx >= 0) && (idx < myCoords.Count))
                    return myCoords[idx] as MPCoord;
                return null;
            }
        }

        public void Clear() { myCoords.Clear(); }

        /// <summary>
        /// Add coordinate to list unless it is a duplicate within 1e-5 degrees
        /// </summary>
        /// <param name="cd">The coordinate</param>
        /// <returns>true when the coordinate already exists</returns>
        public bool Add(MPCoord cd)
        {
            int check = this.Contains(cd);
            if (check >= 0)  // coordinate already exists
                return true;

            // insert 
            if (~check == myCoords.Count)
                myCoords.Add(new MPCoord(cd));
            else
                myCoords.Insert(~check, new MPCoord(cd));
            return false;
        }

        /// <summary>
        /// returns location of a coord match. Will search tolerance on X range.
        /// </summary>
        /// <param name="cd"></param>
        /// <returns></returns>
        public int Contains(MPCoord cd)
        {
            // For an empty list, -1 is returned, whose complement 0 is the insertion point.
            if (myCoords.Count == 0) return -1;

            int loc = myCoords.BinarySearch(cd); // if an exact match exists, we might be done
            int asPtr;
            if (loc >= 0)  
            {
                if (cd.EquivalentTo(myCoords[loc] as MPCoord)) // it is a dup
                    return loc;

                asPtr = loc; // search around the match for an equivalent coord
                // No equivalent coord at the found slot, so report that slot as the insertion
                // point, encoded as its complement (negative).
                loc = ~loc;  // and return the insertion point if none is found
            }
            else  // look for the tolerance match if there is no exact one
            {
                asPtr = ~loc;
                // An insertion point equal to Count is past the end; step back to the last item so
                // it can be compared. For example, with Count 3, ~loc is 3 and asPtr becomes 2.
                if (asPtr == myCoords.Count)
                    asPtr--;

                // check nearest coord
                if (cd.EquivalentTo(myCoords[asPtr] as MPCoord))
                    return asPtr;
            }

            // The backward and forward scans stop once a longitude is more than 1e-5 away, so they
            // rely on the list staying sorted by longitude; a nearby match can sit several slots
            // from the search point.
            int mapPtr = asPtr - 1;   // look back along the list until you are farther away than 1e-5
            while (mapPtr >= 0)
            {
                MPCoord tmp = myCoords[mapPtr] as MPCoord;
                if (tmp.Longitude < cd.Longitude - MPUtility.EPSILON) break;

                if (tmp.EquivalentTo(cd))
                    return mapPtr;
                mapPtr--;
            }
            mapPtr = asPtr + 1;   // now check forwards for a match
            while (mapPtr < myCoords.Count)
            {
                MPCoord tmp = myCoords[mapPtr] as MPCoord;
                if (tmp.Longitude > cd.Longitude + MPUtility.EPSILON) break;

                if (tmp.EquivalentTo(cd))
                    return mapPtr;
                mapPtr++;
            }
            // Here loc is always negative, and ~loc is where Add inserts.
            return loc;
        }
    }
}
