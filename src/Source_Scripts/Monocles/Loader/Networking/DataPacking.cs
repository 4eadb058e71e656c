/*
 * Packs 2D positions and directions into single ints, and converts millisecond counts to seconds.
 * Each pack method has a matching unpack method, and z is dropped in both directions.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public static class DataPacking
    {
        /// <summary>
        /// For example, 1500 ms becomes 1.5 s.
        /// </summary>
        public static float MillisecondsToFloat(int millis)
        {
            return millis / 1000f;
        }

        public static float MillisecondsToFloat(long millis)
        {
            return millis / 1000f;
        }

        /* POSITION PACKING */

        // 8.8 fixed point for each axis
        // | x.x | y.y |
        public static int PosToInt(Vector3 val)
        {
            // Covers 0 to just under 256 per axis in steps of 1/256, and the fraction is
            // truncated. Example: (3.5, 10.25) packs as 0x03800A40, and IntToPos returns (3.5,
            // 10.25).
            var x1 = (byte) val.x;
            var x2 = (byte) ((val.x - (int)val.x) * 256);
            var y1 = (byte) val.y;
            var y2 = (byte) ((val.y - (int)val.y) * 256);
            
            int result = x1 << 24;
            result |= x2 << 16;
            result |= y1 << 8;
            result |= y2;

            return result;
        }

        /* DIRECTION PACKING */

        public static int DirToInt(Vector3 dir)
        {
            // Sign-magnitude per axis: bit 15 of each half holds the sign and the low 15 bits hold
            // the absolute component times 32767, so components must lie in -1..1. Example: (0.5,
            // -1) packs x = 16383 and y = 0xFFFF, and IntToDir returns about (0.49998, -1).
            var xIsNegative = dir.x < 0;
            // Grab the xpos
            if (xIsNegative)
            {
                dir.x = -dir.x;
            }

            // Truncate the xdir to 2^15
            var x = (ushort) (dir.x * 32767);
            if (xIsNegative)
            {
                x |= 0x8000;
            }

            //Grab the ypos
            var yIsNegative = dir.y < 0;
            if (yIsNegative)
            {
                dir.y = -dir.y;
            }

            var y = (ushort) (dir.y * 32767);
            if (yIsNegative)
            {
                y |= 0x8000;
            }

            int result = x << 16;
            result |= y;

            return result;
        }

        public static Vector3 IntToDir(int val)
        {
            // Unpack the two ushort halves
            var x = (ushort) ((val & 0xFFFF0000) >> 16);
            var xNeg = (x & 0x8000) > 0;

            // Zero the sign bit
            x &= 0x7FFF;
            float xVal = x * (xNeg ? -1: 1);

            var y = (ushort) (val & 0xFFFF);
            var yNeg = (y & 0x8000) > 0;

            // Zero the sign bit
            y &= 0x7FFF;
            float yVal = y * (yNeg ? -1 : 1);

            xVal /= 0x7FFF;
            yVal /= 0x7FFF;

            return new Vector3(xVal, yVal);
        }
        
        /// <summary>
        /// The masks are unsigned literals, so each shift yields a byte from 0 to 255 even when the
        /// packed int is negative.
        /// </summary>
        public static Vector3 IntToPos(int val)
        {
            // Unpack into ints
            var x1 = (val & 0xFF000000) >> 24;
            var x2 = (val & 0x00FF0000) >> 16;

            var y1 = (val & 0x0000FF00) >> 8;
            var y2 = val & 0x000000FF;

            var x = x1 + x2 / 256f;
            var y = y1 + y2 / 256f;
            
            return new Vector3(x, y);
        }
    }
}
