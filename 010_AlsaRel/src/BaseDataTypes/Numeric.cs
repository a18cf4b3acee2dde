using System;
using System.Runtime.InteropServices;
using Utils;

namespace AlsaRel.BaseDataTypes
{
    /// <summary>
    /// A numeric bus value (byte, sbyte, short or ushort), little-endian like Conv.FromStream.
    /// </summary>
    /// <typeparam name="T">byte, sbyte, short or ushort.</typeparam>
    [Serializable]
    public class Numeric<T> : INovaxConverter
    {
        /// <summary>
        /// The value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Returns the zero of T.
        /// </summary>
        public T Get0Val()
        {
            return default(T);
        }

        public int ByteBuffSize
        {
            get
            {
                return Marshal.SizeOf(typeof(T));
            }
        }

        public byte[] ToByteBuff()
        {
            object val = this.Value;
            if (val is byte) return new byte[] { (byte)val };
            if (val is sbyte) return new byte[] { (byte)(sbyte)val };
            if (val is short) return BitConverter.GetBytes((short)val);
            if (val is ushort) return BitConverter.GetBytes((ushort)val);
            throw new NotSupportedException("Numeric<" + typeof(T).Name + "> is not a bus type!");
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            // A block shorter than the type is a wrong reply; Value keeps its old content.
            if (buff == null || buff.Length - startIndex < this.ByteBuffSize)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.recDataLengthWrong);

            object val;
            if (typeof(T) == typeof(byte)) { byte v; Conv.FromStream(out v, buff, ref startIndex); val = v; }
            else if (typeof(T) == typeof(sbyte)) { sbyte v; Conv.FromStream(out v, buff, ref startIndex); val = v; }
            else if (typeof(T) == typeof(short)) { short v; Conv.FromStream(out v, buff, ref startIndex); val = v; }
            else if (typeof(T) == typeof(ushort)) { ushort v; Conv.FromStream(out v, buff, ref startIndex); val = v; }
            else throw new NotSupportedException("Numeric<" + typeof(T).Name + "> is not a bus type!");

            this.Value = (T)val;
            return new ErrorsSelrero();
        }
    }
}
