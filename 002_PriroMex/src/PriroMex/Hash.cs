using System;

namespace PriroMex
{
	/// <summary>
	/// Compute a Hash over a block of data.
	/// </summary>
	internal abstract class Hash
	{
        /// <summary>
        /// Perform the hash algorithm on the passed byte array.
        /// </summary>
        /// <param name="data">The data to hash</param>
        /// <returns>The generated hash</returns>
        public abstract uint Compute(byte[] data);

        /// <summary>
        /// Perform the hash algorithm on the passed string.
        /// This does NOT include any null characters (including Unicode equivalents).
        /// </summary>
        /// <param name="sData">A string for which to compute a hash</param>
        /// <returns>The generated hash</returns>
        public uint Compute(String sData)
        {
            // Convert to ANSI as we assume name is ANSI
            byte[] bSrc = new byte[sData.Length];
            // A null string throws NullReferenceException at sData.Length, not
            // ArgumentNullException.
            int i, j;
            for (i = 0, j = 0; i < sData.Length; i++)
            {
                // Any character whose low byte has bit 7 set is dropped, so only 7-bit characters
                // reach the hash. For example, "Café" hashes as "Caf".
                if ((((byte)sData[i]) & 0x0080) == 0)
                {
                    bSrc[j++] = (byte)sData[i];
                }
            }

            // This trims the buffer to the j bytes kept, so the dropped characters leave no
            // trailing zeros to change the hash.
            byte[] b = new byte[j];
            for (i = 0; i < j; i++) b[i] = bSrc[i];

            // Perform the computation
            return Compute(b);
        }
    }
}
