using System;
using Utils;

namespace AlsaRel.BaseDataTypes
{
    /// <summary>
    /// A date and time in 8 bytes: year (2 bytes, little-endian), month, day, hour, minute,
    /// second and hundredths of a second.
    /// </summary>
    [Serializable]
    public class T_DATIM : INovaxConverter
    {
        private ushort _year;
        private byte _month;
        private byte _day;
        private byte _hour;
        private byte _minute;
        private byte _second;
        private byte _hundredth;

        public int ByteBuffSize
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Returns the date and time, or null where the bytes hold no valid date (e.g. a date never set).
        /// </summary>
        public DateTime? GetDateTime()
        {
            try
            {
                return new DateTime(this._year, this._month, this._day, this._hour, this._minute, this._second, this._hundredth * 10);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public byte[] ToByteBuff()
        {
            byte[] buff = new byte[this.ByteBuffSize];
            Conv.ToByteArr(buff, 0, BitConverter.GetBytes(this._year));
            buff[2] = this._month;
            buff[3] = this._day;
            buff[4] = this._hour;
            buff[5] = this._minute;
            buff[6] = this._second;
            buff[7] = this._hundredth;
            return buff;
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            if (buff == null || buff.Length - startIndex < this.ByteBuffSize)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.recDataLengthWrong);

            int index = startIndex;
            Conv.FromStream(out this._year, buff, ref index);
            Conv.FromStream(out this._month, buff, ref index);
            Conv.FromStream(out this._day, buff, ref index);
            Conv.FromStream(out this._hour, buff, ref index);
            Conv.FromStream(out this._minute, buff, ref index);
            Conv.FromStream(out this._second, buff, ref index);
            Conv.FromStream(out this._hundredth, buff, ref index);
            return new ErrorsSelrero();
        }
    }
}
