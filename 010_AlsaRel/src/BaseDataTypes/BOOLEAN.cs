using System;

namespace AlsaRel.BaseDataTypes
{
    /// <summary>
    /// A flag in one byte: 0 is false, any other value true.
    /// </summary>
    [Serializable]
    public class BOOLEAN : INovaxConverter
    {
        /// <summary>
        /// The flag.
        /// </summary>
        public bool Value { get; set; }

        public int ByteBuffSize
        {
            get
            {
                return 1;
            }
        }

        public byte[] ToByteBuff()
        {
            return new byte[] { (byte)(this.Value ? 1 : 0) };
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            if (buff == null || buff.Length - startIndex < 1)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.recDataLengthWrong);

            this.Value = buff[startIndex] != 0;
            return new ErrorsSelrero();
        }
    }
}
