/*
 * Splits a received long-frame HART message into its fields at construction and checks its XOR
 * checksum over every field except the preambles.
 */
using System.Collections.Generic;

namespace BrooksGF80Communication
{
    public class LongResponse
    {
        public List<byte> Preambles { get; private set; } = new List<byte>();
        public byte STX { get; private set; }
        public byte[] LongAddress { get; private set; } = new byte[5];
        public byte Command { get; private set; }
        public byte ByteCount { get; private set; }
        public List<byte> Data { get; private set; } = new List<byte>();
        public byte CheckSum { get; private set; }

        public LongResponse(ref List<byte> response)
        {
            Parse(ref response);
        }

        /// <summary>
        /// Takes every leading 0xFF byte as a preamble, then always reads a five-byte address; a
        /// list shorter than the count byte promises makes GetRange or the indexer throw.
        /// </summary>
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
            index += ByteCount;
            CheckSum = response[index++];
        }

        /// <summary>
        /// Same XOR as LongRequest.CalculateCheckSum; the received checksum byte is compared, not
        /// folded in.
        /// </summary>
        public bool IsCheckSumValid()
        {
            byte data = 0;
            data ^= STX;
            foreach (var address in LongAddress) data ^= address;
            data ^= Command;
            data ^= ByteCount;
            foreach (var d in Data) data ^= d;
            return data == CheckSum;
        }
    }
}
