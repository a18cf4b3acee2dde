using System;
using System.Text;
using Utils;

namespace AlsaRel.BaseDataTypes
{
    /// <summary>
    /// An ASCII string in a field of fixed length; shorter strings are filled up with '\0'.
    /// </summary>
    [Serializable]
    public class STRf : INovaxConverter
    {
        private int _length;

        /// <summary>
        /// The string, at most the field length long.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// If true (default), ToByteBuff throws for a Value longer than the field; else Value is cut.
        /// </summary>
        public bool ExceptionIfTooLong { get; set; }

        /// <summary>
        /// Creates an empty string field of length bytes.
        /// </summary>
        public STRf(int length)
        {
            this._length = length;
            this.Value = "";
            this.ExceptionIfTooLong = true;
        }

        public int ByteBuffSize
        {
            get
            {
                return this._length;
            }
        }

        public byte[] ToByteBuff()
        {
            string str = this.Value;
            if (str.Length > this._length)
            {
                if (this.ExceptionIfTooLong)
                    throw new ArgumentException("String longer than " + this._length + " characters!", "Value");
                str = Conv.StringCut(str, this._length);
            }
            byte[] buff = new byte[this._length];
            Conv.ToByteArr(buff, 0, Encoding.ASCII.GetBytes(str));
            return buff;
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            if (buff == null || buff.Length - startIndex < this._length)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.recDataLengthWrong);

            // The string ends at the first '\0' or at the end of the field.
            this.Value = Conv.StringASCIIFromByteArr(buff, startIndex, this._length);
            return new ErrorsSelrero();
        }
    }
}
