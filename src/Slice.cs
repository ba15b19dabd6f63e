/*
 * Cuts a file into the pieces that the XMODEM transfers hand to the sender one at a time.
 */
using System;
using System.Collections.Generic;

namespace Bluetooth_Control_Software
{
    public static class Slice
    {
        /// <summary>
        /// The buffer's consecutive pieces of size bytes; the last one is shorter when the length
        /// is not a multiple of size. Example: 2500 bytes in 1024 give 1024, 1024 and 452.
        /// </summary>
        public static IEnumerable<byte[]> Slices(byte[] buffer, int size)
        {
            for (int offset = 0; offset < buffer.Length; offset += size)
            {
                byte[] piece = new byte[Math.Min(size, buffer.Length - offset)];
                Array.Copy(buffer, offset, piece, 0, piece.Length);
                yield return piece;
            }
        }
    }
}
