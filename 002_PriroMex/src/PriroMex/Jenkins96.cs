using System;

namespace PriroMex
{
	/// <summary>
	/// Calculate Jenkins lookup for 96-bit keys.
	/// For simplicity we assume that all strings are ANSI for 
	/// encoding, rather than Unicode etc.
	/// </summary>
	internal sealed class Jenkins96 : Hash
	{
        /// <summary>
        /// Calculate the lookup for the specified data.
        /// Returns a 32-bit value.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override uint Compute(byte[] data)
        {
            // Check that the data is not null
            if (data == null)
            {
                // An empty array is not an error. It still goes through the length step and the
                // final mix.
                throw new ArgumentNullException("data");
            }

            // Obtain the length (in bytes) of the data block
            int dataLength = data.Length;

            // The golden ratio: an arbitrary value.
            uint golden = 0x9e3779b9;

            // The 0-values are used as the starting seed. Note that 
            // these values are different to the C++ example (a,b,c=<golden>)
            // but this is because C# doesn't support the comma notation for
            // chained assignment in the same way as C++.
            uint va = golden;
            // va and vb start at the golden value and vc at 0. Every stored key was made with
            // these seeds, so changing them breaks all existing keys.
            uint vb = golden;
            uint vc = 0;

            // Set up the internal state.
            int index = 0;

            // Handle the case of 12 bytes (or more) collected at a time.
            while (dataLength - index >= 12)
            {
                // The public domain JH algorithm processes dword (4-byte) units.
                va += (uint)(data[index++]
                    + (data[index++] << 8)
                    + (data[index++] << 16)
                    + (data[index++] << 24));
                // The bytes are read little-endian, so data[index] is the low byte of each word.
                vb += (uint)(data[index++]
                    + (data[index++] << 8)
                    + (data[index++] << 16)
                    + (data[index++] << 24));
                vc += (uint)(data[index++]
                    + (data[index++] << 8)
                    + (data[index++] << 16)
                    + (data[index++] << 24));

                // These shifts and their order define the hash. Any change makes every issued key
                // fail VerifyName and VerifySubKey.
                va -= vb; va -= vc; va ^= (vc >> 13);
                vb -= vc; vb -= va; vb ^= (va << 8);
                vc -= va; vc -= vb; vc ^= (vb >> 13);
                va -= vb; va -= vc; va ^= (vc >> 12);
                vb -= vc; vb -= va; vb ^= (va << 16);
                vc -= va; vc -= vb; vc ^= (vb >> 5);
                va -= vb; va -= vc; va ^= (vc >> 3);
                vb -= vc; vb -= va; vb ^= (va << 10);
                vc -= va; vc -= vb; vc ^= (vb >> 15);
            }

            // We 'complete' the value by including the remaining length not
            // used so far.
            vc += (uint)dataLength;

            // C++ does not permit missing case values, so use the
            // 'goto fallthrough' approach. C# doesn't have this; so we
            // fallthrough via the 'if' statements.
            if (index < dataLength) va += data[index++];
            // At most 11 bytes are left here, because the loop consumes every full block of 12
            // bytes.
            if (index < dataLength) va += ((uint)(data[index++] << 8));
            if (index < dataLength) va += ((uint)(data[index++] << 16));
            if (index < dataLength) va += ((uint)(data[index++] << 24));
            if (index < dataLength) vb += data[index++];
            if (index < dataLength) vb += ((uint)(data[index++] << 8));
            if (index < dataLength) vb += ((uint)(data[index++] << 16));
            if (index < dataLength) vb += ((uint)(data[index++] << 24));
            // The low byte of vc already holds the length added above, so the tail bytes for vc
            // start at bit 8.
            if (index < dataLength) vc += ((uint)(data[index++]) << 8);
            if (index < dataLength) vc += ((uint)(data[index++]) << 16);
            // This is the 11th tail byte. It is the last one possible, so index is not advanced.
            if (index < dataLength) vc += ((uint)(data[index]) << 24);

            // Now we perform a final mix
            va -= vb; va -= vc; va ^= (vc >> 13);
            vb -= vc; vb -= va; vb ^= (va << 8);
            vc -= va; vc -= vb; vc ^= (vb >> 13);
            va -= vb; va -= vc; va ^= (vc >> 12);
            vb -= vc; vb -= va; vb ^= (va << 16);
            vc -= va; vc -= vb; vc ^= (vb >> 5);
            va -= vb; va -= vc; va ^= (vc >> 3);
            vb -= vc; vb -= va; vb ^= (va << 10);
            vc -= va; vc -= vb; vc ^= (vb >> 15);

            // And that's it
            return vc;
        }
	}
}
