/*
 * Holds a long-frame HART request as separate fields and turns it into bytes: five 0xFF preambles,
 * STX, a five-byte address, command, byte count, data and an XOR checksum. The constructors fill
 * the fields and compute the checksum last, ToBytes emits them in wire order, and Parse refills
 * them from a received byte list so IsCheckSumValid can compare against a fresh checksum.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrooksGF80Communication
{
    public class LongRequest
    {
        public List<byte> Preambles { get; private set; } = new List<byte>();
        public byte STX { get; private set; }
        public byte[] LongAddress { get; private set; } = new byte[5];
        public byte Command { get; private set; }
        public byte ByteCount { get; private set; }
        public List<byte> Data { get; private set; } = new List<byte>();
        public byte CheckSum { get; private set; }

        public LongRequest(byte stx, List<byte> longAddress, BrooksGF80Protocol.CommandE command, List<byte> data = null)
            : this(stx, ref longAddress, (byte)command, data) { }

        public LongRequest(byte stx, ref List<byte> longAddress, BrooksGF80Protocol.CommandE command, List<byte> data = null)
            : this(stx, ref longAddress, (byte)command, data) { }

        public LongRequest(byte stx, ref List<byte> longAddress, byte command, List<byte> data = null)
        {
            Preambles.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, });
            STX = stx;
            // List.CopyTo throws if the list holds more than five bytes; a shorter list leaves the
            // trailing address bytes zero.
            longAddress.CopyTo(LongAddress);
            Command = command;
            // With null or empty data, Data stays an empty list and ByteCount stays 0.
            if (data != null && data.Count() > 0)
            {
                Data = data;
                ByteCount = (byte)Data.Count();
            }
            // Must run after every field is set, since the checksum covers STX through the last
            // data byte.
            CheckSum = CalculateCheckSum();
        }

        public List<byte> ToBytes()
        {
            var result = new List<byte>(Preambles) { STX };
            result.AddRange(LongAddress);
            result.Add(Command);
            result.Add(ByteCount);
            result.AddRange(Data);
            result.Add(CheckSum);
            return result;
        }

        public void Parse(ref List<byte> response)
        {
            int index = 0;
            for (; response[index] == 0xFF; index++)
            {
                Preambles.Add(response[index]);
            }
            STX = response[index++];
            LongAddress = response.GetRange(index, 5).ToArray();
            index += 5;
            Command = response[index++];
            ByteCount = response[index++];
            Data = response.GetRange(index, ByteCount);
            index+= ByteCount;
            CheckSum = response[index++];
        }

        /// <summary>
        /// Preambles are left out. E.g. STX 0x82, address 0x80 00 00 00 00, command 0x0B, count 0:
        /// 0x82^0x80 = 0x02, then ^0x0B = 0x09.
        /// </summary>
        public byte CalculateCheckSum()
        {
            byte checkSum = 0;
            checkSum ^= STX;
            foreach (var address in LongAddress) checkSum ^= address;
            checkSum ^= Command;
            checkSum ^= ByteCount;
            foreach (var data in Data) checkSum ^= data;
            return checkSum;
        }

        public bool IsCheckSumValid()
        {
            return CalculateCheckSum() == CheckSum;
        }
    }
}
