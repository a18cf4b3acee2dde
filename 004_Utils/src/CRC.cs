/*
 * Computes a 16-bit running checksum over bytes; CalcCrcRange passes each array byte in order
 * through crc_one_byte, so its result can seed a later call.
 */
using System;

namespace Utils
  {
    public static class CRC
      {
        public static void crc_one_byte(ref UInt16 oldchecksum, byte b)
          {
            byte i;
            i = (byte)(b ^ ((oldchecksum >> 8) & 0xff) ^ ((oldchecksum >> 4) & 0xff) ^ ((oldchecksum >> 1) & 0xff) ^ ((oldchecksum << 1) & 0xff));
            // The old low byte moves up to the high byte, and the mixed byte becomes the new low
            // byte.
            oldchecksum = (ushort)(((oldchecksum << 8) & 0xff00) | ((i ^ (i >> 7)) & 0xff));
          }
        public static UInt16 CalcCrcRange(byte[] data, UInt16 oldCrc)
          {
            int i;
            int len = data.Length;
            UInt16 crc = oldCrc;
            for (i = 0; i < len; ++i)
              {
                crc_one_byte(ref crc, data[i]);
              }
            return crc;
          }
      }
  }
