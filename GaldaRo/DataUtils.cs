using System;
using System.Collections;
using System.Text;

namespace GaldaRo
{
    /// <summary>
    /// Packs values into and out of byte streams. The trailing bool of the 16, 32 and 64-bit
    /// methods is the byte order: false is little endian (the MT order), true puts the most
    /// significant byte first. The error flag is set, and nothing is moved, when the index runs
    /// past the end of the data; it is never cleared here.
    /// </summary>
    public class DataUtils
    {
        #region Load Into An ArrayList

        public void Load8Bits(ref ArrayList data, ref int index, byte value, ref bool error)
        {
            LoadDataBytes(ref data, ref index, new byte[] { value }, ref error);
        }

        public void Load16Bits(ref ArrayList data, ref int index, UInt16 value, ref bool error, bool msbFirst)
        {
            LoadDataBytes(ref data, ref index, ToBytes(value, 2, msbFirst), ref error);
        }

        public void Load32Bits(ref ArrayList data, ref int index, UInt32 value, ref bool error, bool msbFirst)
        {
            LoadDataBytes(ref data, ref index, ToBytes(value, 4, msbFirst), ref error);
        }

        public void LoadDataBytes(ref ArrayList data, ref int index, byte[] bytes, ref bool error)
        {
            LoadDataBytes(ref data, ref index, bytes, (bytes == null) ? 0 : bytes.Length, ref error);
        }

        /// <summary>
        /// Inserts at index and advances it, so bytes added earlier at a higher index (an image
        /// block placed before its header is written) stay behind the new ones.
        /// </summary>
        public void LoadDataBytes(ref ArrayList data, ref int index, byte[] bytes, int length, ref bool error)
        {
            if ((data == null) || (bytes == null) || (index < 0) || (index > data.Count) || (length < 0) || (length > bytes.Length))
            {
                error = true;
                return;
            }

            byte[] part = new byte[length];
            Array.Copy(bytes, part, length);
            data.InsertRange(index, part);
            index += length;
        }

        #endregion

        #region Load Into A Byte Array

        public void Load8Bits(ref byte[] data, ref int index, byte value, ref bool error)
        {
            LoadDataBytes(ref data, ref index, new byte[] { value }, ref error);
        }

        public void Load16Bits(ref byte[] data, ref int index, UInt16 value, ref bool error, bool msbFirst)
        {
            LoadDataBytes(ref data, ref index, ToBytes(value, 2, msbFirst), ref error);
        }

        public void Load32Bits(ref byte[] data, ref int index, UInt32 value, ref bool error, bool msbFirst)
        {
            LoadDataBytes(ref data, ref index, ToBytes(value, 4, msbFirst), ref error);
        }

        /// <summary>
        /// Overwrites the bytes at index in a buffer the caller has sized.
        /// </summary>
        public void LoadDataBytes(ref byte[] data, ref int index, byte[] bytes, ref bool error)
        {
            if ((data == null) || (bytes == null) || (index < 0) || (index + bytes.Length > data.Length))
            {
                error = true;
                return;
            }

            Array.Copy(bytes, 0, data, index, bytes.Length);
            index += bytes.Length;
        }

        #endregion

        #region Unload

        public byte Unload8Bits(byte[] data, ref int index, ref bool error)
        {
            return (byte)UnloadBits(data, ref index, 1, ref error, false);
        }

        public UInt16 Unload16Bits(byte[] data, ref int index, ref bool error, bool msbFirst)
        {
            return (UInt16)UnloadBits(data, ref index, 2, ref error, msbFirst);
        }

        public UInt32 Unload32Bits(byte[] data, ref int index, ref bool error, bool msbFirst)
        {
            return (UInt32)UnloadBits(data, ref index, 4, ref error, msbFirst);
        }

        public UInt64 Unload64Bits(byte[] data, ref int index, out bool error, bool msbFirst)
        {
            error = false;
            return UnloadBits(data, ref index, 8, ref error, msbFirst);
        }

        /// <summary>
        /// Copies length bytes from index into a new array.
        /// </summary>
        public void UnloadDataBytes(byte[] data, int length, ref int index, ref byte[] bytes, ref bool error)
        {
            if ((data == null) || (length < 0) || (index < 0) || (index + length > data.Length))
            {
                error = true;
                return;
            }

            bytes = new byte[length];
            Array.Copy(data, index, bytes, 0, length);
            index += length;
        }

        /// <summary>
        /// Fills bytes, whose length gives the count to read.
        /// </summary>
        public void UnloadDataBytes(byte[] data, ref int index, ref byte[] bytes, ref bool error)
        {
            if (bytes == null)
            {
                error = true;
                return;
            }

            UnloadDataBytes(data, bytes.Length, ref index, ref bytes, ref error);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Hex text of the bytes, for example "FE 00 21" with separator " ". msbFirst lists the
        /// bytes from the last one.
        /// </summary>
        public string GetStringFromBytes(byte[] data, string separator, bool msbFirst)
        {
            if (data == null)
            {
                return string.Empty;
            }

            string[] hex = new string[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                hex[msbFirst ? (data.Length - 1 - i) : i] = data[i].ToString("X2");
            }

            return string.Join(separator, hex);
        }

        public string GetAsciiStringFromBytes(byte[] data)
        {
            return (data == null) ? string.Empty : Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// UTF-16 (little endian) bytes of the text: two bytes for each character.
        /// </summary>
        public byte[] GetBytes(string text)
        {
            return Encoding.Unicode.GetBytes(text);
        }

        public bool ArrayEquals(byte[] first, byte[] second)
        {
            if ((first == null) || (second == null))
            {
                return first == second;
            }

            if (first.Length != second.Length)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Functions

        private byte[] ToBytes(UInt64 value, int count, bool msbFirst)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[msbFirst ? (count - 1 - i) : i] = (byte)(value >> (8 * i));
            }

            return bytes;
        }

        private UInt64 UnloadBits(byte[] data, ref int index, int count, ref bool error, bool msbFirst)
        {
            if ((data == null) || (index < 0) || (index + count > data.Length))
            {
                error = true;
                return 0;
            }

            UInt64 value = 0;
            for (int i = 0; i < count; i++)
            {
                value |= (UInt64)data[index++] << (8 * (msbFirst ? (count - 1 - i) : i));
            }

            return value;
        }

        #endregion
    }

    /// <summary>
    /// The same calls with the error flag passed by out, as MtOtaMsgs passes it. C# cannot
    /// overload on ref and out, so these are extension methods; the flag starts cleared.
    /// </summary>
    public static class DataUtilsOut
    {
        public static void Load8Bits(this DataUtils dataUtils, ref ArrayList data, ref int index, byte value, out bool error)
        {
            error = false;
            dataUtils.Load8Bits(ref data, ref index, value, ref error);
        }

        public static void Load16Bits(this DataUtils dataUtils, ref ArrayList data, ref int index, UInt16 value, out bool error, bool msbFirst)
        {
            error = false;
            dataUtils.Load16Bits(ref data, ref index, value, ref error, msbFirst);
        }

        public static void Load32Bits(this DataUtils dataUtils, ref ArrayList data, ref int index, UInt32 value, out bool error, bool msbFirst)
        {
            error = false;
            dataUtils.Load32Bits(ref data, ref index, value, ref error, msbFirst);
        }

        public static void LoadDataBytes(this DataUtils dataUtils, ref ArrayList data, ref int index, byte[] bytes, out bool error)
        {
            error = false;
            dataUtils.LoadDataBytes(ref data, ref index, bytes, ref error);
        }

        public static byte Unload8Bits(this DataUtils dataUtils, byte[] data, ref int index, out bool error)
        {
            error = false;
            return dataUtils.Unload8Bits(data, ref index, ref error);
        }

        public static UInt16 Unload16Bits(this DataUtils dataUtils, byte[] data, ref int index, out bool error, bool msbFirst)
        {
            error = false;
            return dataUtils.Unload16Bits(data, ref index, ref error, msbFirst);
        }

        public static UInt32 Unload32Bits(this DataUtils dataUtils, byte[] data, ref int index, out bool error, bool msbFirst)
        {
            error = false;
            return dataUtils.Unload32Bits(data, ref index, ref error, msbFirst);
        }

        public static void UnloadDataBytes(this DataUtils dataUtils, byte[] data, int length, ref int index, out byte[] bytes, out bool error)
        {
            bytes = null;
            error = false;
            dataUtils.UnloadDataBytes(data, length, ref index, ref bytes, ref error);
        }
    }
}
