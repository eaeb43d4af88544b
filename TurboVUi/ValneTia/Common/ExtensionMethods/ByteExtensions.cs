/*
 * Extension methods that copy a slice out of a byte array and write values into one at a given
 * offset. Every typed Write converts its value with BitConverter.GetBytes and then goes through
 * the byte[] overload, which checks that the data fits before copying.
 */
using System;

namespace ValneTia.Common.ExtensionMethods
{
    public static class ByteExtensions
    {
        public static byte[] Crop(this byte[] source, int start_index)
        {
            // Takes everything from start_index to the end: 10 bytes from index 4 gives 6.
            var count = source.Length - start_index;
            return Crop(source, start_index, count);
        }

        public static byte[] Crop(this byte[] source, int start_index, int count)
        {
            // Only the end of the range is checked here; a negative start or count is left for
            // BlockCopy or the array allocation to reject.
            if (start_index + count > source.Length)
            {
                throw new IndexOutOfRangeException();
            }
            byte[] rv = new byte[count];
            Buffer.BlockCopy(source, start_index, rv, 0, count);
            return rv;
        }

        public static void Write(this byte[] source, int start_index, byte[] data)
        {
            if (start_index + data.Length > source.Length)
            {
                throw new IndexOutOfRangeException();
            }
            Buffer.BlockCopy(data, 0, source, start_index, data.Length);
        }

        public static void Write(this byte[] source, int start_index, byte value)
        {
            // Writes the byte directly; an index outside the array throws IndexOutOfRangeException
            // from the array access.
            source[start_index] = value;
        }

        public static void Write(this byte[] source, int start_index, ulong value)
        {
            // Bytes land in the machine's byte order; an int takes 4 bytes and a ulong takes 8.
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, long value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, uint value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, int value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, short value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, ushort value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, float value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, double value)
        {
            source.Write(start_index, BitConverter.GetBytes(value));
        }

        public static void Write(this byte[] source, int start_index, bool value)
        {
            // BitConverter turns a bool into a single byte: 1 for true, 0 for false.
            source.Write(start_index, BitConverter.GetBytes(value));
        }
    }
}
