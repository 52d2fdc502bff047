/*
 * Converts between primitive numbers and byte arrays in a fixed byte order, whatever order the
 * machine itself uses. Two shared instances, LittleEndian and BigEndian, are created on first use,
 * and each records whether its order differs from the machine's. When the orders match, every
 * method hands straight to BitConverter. When they differ, the To methods copy the needed bytes
 * into a new array in reverse order before passing it to BitConverter, and the GetBytes methods
 * reverse the array BitConverter returns. The caller's input array is never altered.
 */
using System;

namespace VALLELOR.Foundation.Infrastructure
{
        public class EndianBitConverter
        {
            private static EndianBitConverter s_littleEndian;
    
            private static EndianBitConverter s_bigEndian;
    
            /// <summary>
            /// True when the requested order is the opposite of the machine's, so bytes must be
            /// reversed on every read and write; it is fixed when the instance is built.
            /// </summary>
            private readonly bool m_swapByteOrder;
            
            public static EndianBitConverter LittleEndian
            {
                get
                {
                    // Reverses bytes only on a big-endian machine; the instance is created on
                    // first access and reused afterwards.
                    return s_littleEndian ??
                           (s_littleEndian = new EndianBitConverter(!BitConverter.IsLittleEndian));
                }
            }

            public static EndianBitConverter BigEndian
            {
                get
                {
                    // Reverses bytes only on a little-endian machine, so on such a machine every
                    // read and write through this instance takes the reversing path.
                    return s_bigEndian ?? (s_bigEndian = new EndianBitConverter(BitConverter.IsLittleEndian));
                }
            }

            /// <summary>
            /// Private, so instances come only from the two properties above.
            /// </summary>
            private EndianBitConverter(bool swapByteOrder)
            {
                m_swapByteOrder = swapByteOrder;
            }

            public short ToInt16(byte[] value, int startIndex)
            {
                // The orders match, so BitConverter reads the bytes as they lie and does its own
                // argument checks.
                if (!m_swapByteOrder)
                    return BitConverter.ToInt16(value, startIndex);

                // Checked first, because the range checks below read value.Length.
                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                // Two bytes are needed from startIndex. For a 3-byte array, startIndex 2 fails
                // here, while startIndex 3 has already failed the range check above.
                if (startIndex > value.Length - 2)
                    throw new ArgumentException("Specified array does not contain enough values.");

                // Builds a new two-byte array with the bytes swapped and reads it at index 0,
                // leaving the caller's array as it was.
                return BitConverter.ToInt16(new [] { value[startIndex + 1], value[startIndex] }, 0);
            }

            public byte[] GetBytes(short value)
            {
				var bytes = BitConverter.GetBytes(value);
                // BitConverter writes in machine order, and reversing the array gives the
                // requested order.
                if (m_swapByteOrder)
                	Array.Reverse(bytes);
                return bytes;
            }
            
            [CLSCompliant(false)]
            public ushort ToUInt16(byte[] value, int startIndex)
            {
                // Same steps as ToInt16; only the signedness of the result differs.
                if (!m_swapByteOrder)
                    return BitConverter.ToUInt16(value, startIndex);

                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                if (startIndex > value.Length - 2)
                    throw new ArgumentException("Specified array does not contain enough values.");

                return BitConverter.ToUInt16(new [] { value[startIndex + 1], value[startIndex] }, 0);
            }
            
            [CSToJavaExclude("ushort ends up being the same as int in Java.")]
            [CLSCompliant(false)]
            public byte[] GetBytes(ushort value)
            {
            	var bytes = BitConverter.GetBytes(value);
                if (m_swapByteOrder)
                   Array.Reverse(bytes);
                return bytes;
            }

            public int ToInt32(byte[] value, int startIndex)
            {
                if (!m_swapByteOrder)
                    return BitConverter.ToInt32(value, startIndex);

                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                // Four bytes are needed, so the last valid startIndex is Length - 4.
                if (startIndex > value.Length - 4)
                    throw new ArgumentException("Specified array does not contain enough values.");

                // For example, with BigEndian on a little-endian machine, bytes 01 02 03 04 at
                // startIndex become 04 03 02 01, which BitConverter reads as 0x01020304.
                return BitConverter.ToInt32(new [] { value[startIndex + 3], value[startIndex + 2],
                                                     value[startIndex + 1], value[startIndex] }, 0);
            }

            public byte[] GetBytes(int value)
            {
				var bytes = BitConverter.GetBytes(value);
                // For example, 1 through BigEndian on a little-endian machine comes back from
                // BitConverter as 01 00 00 00 and is reversed to 00 00 00 01.
                if (m_swapByteOrder)
                    Array.Reverse(bytes);
				return bytes;
            }
            
            [CLSCompliant(false)]
            public uint ToUInt32(byte[] value, int startIndex)
            {
                // Same steps as ToInt32, read as an unsigned value.
                if (!m_swapByteOrder)
                    return BitConverter.ToUInt32(value, startIndex);

                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                if (startIndex > value.Length - 4)
                    throw new ArgumentException("Specified array does not contain enough values.");

                return BitConverter.ToUInt32(new [] { value[startIndex + 3], value[startIndex + 2],
                                                      value[startIndex + 1], value[startIndex] }, 0);
            }
            
            [CLSCompliant(false)]
            [CSToJavaExclude("uint ends up being the same as long in Java.")]
            public byte[] GetBytes(uint value)
            {
            	var bytes = BitConverter.GetBytes(value);
                if (m_swapByteOrder)
                    Array.Reverse(bytes);
                return bytes;
            }
            
            public double ToDouble(byte[] value, int startIndex)
            {
                if (!m_swapByteOrder)
                    return BitConverter.ToDouble(value, startIndex);

                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                // Eight bytes are needed, so the last valid startIndex is Length - 8.
                if (startIndex > value.Length - 8)
                    throw new ArgumentException("Specified array does not contain enough values.");

                // All eight bytes are reversed and the bit pattern is reinterpreted as a double,
                // with no numeric conversion or rounding.
                return BitConverter.ToDouble(new [] { value[startIndex + 7], value[startIndex + 6],
                                                      value[startIndex + 5], value[startIndex + 4],
                                                      value[startIndex + 3], value[startIndex + 2],
                                                      value[startIndex + 1], value[startIndex] }, 0);
            }
            
            public byte[] GetBytes(double value)
            {
            	var bytes = BitConverter.GetBytes(value);
                if (m_swapByteOrder)
                    Array.Reverse(bytes);
                return bytes;
            }

            public long ToInt64(byte[] value, int startIndex)
            {
                if (!m_swapByteOrder)
                    return BitConverter.ToInt64(value, startIndex);
                
                if (value == null)
                    throw new ArgumentNullException("value");

                if (startIndex < 0 || startIndex >= value.Length)
                    throw new ArgumentOutOfRangeException("startIndex");

                if (startIndex > value.Length - 8)
                    throw new ArgumentException("Specified array does not contain enough values.");

                return BitConverter.ToInt64(new [] { value[startIndex + 7], value[startIndex + 6],
                                                     value[startIndex + 5], value[startIndex + 4],
                                                     value[startIndex + 3], value[startIndex + 2],
                                                     value[startIndex + 1], value[startIndex] }, 0);
            }
            
            public byte[] GetBytes(long value)
            {
            	var bytes = BitConverter.GetBytes(value);
               // Same reversal as the other GetBytes overloads, over all eight bytes.
               if (m_swapByteOrder)
                    Array.Reverse(bytes);
                return bytes;
            }
        }
 }
