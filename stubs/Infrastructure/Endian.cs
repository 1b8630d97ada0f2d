/*
 * Stand-in for the platform's byte-order helpers: reverse the bytes of a number.
 */
using System;

namespace Crestron.Infrastructure
{
    public static class Endian
    {
        public static uint SwapUInt32(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public static ulong SwapUInt64(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }
    }
}
