using System;

namespace AlsaRel.BaseDataTypes
{
    /// <summary>
    /// A value that goes to and comes from a bus device as a block of bytes of fixed size.
    /// </summary>
    public interface INovaxConverter
    {
        /// <summary>
        /// Size of the value's byte block.
        /// </summary>
        int ByteBuffSize { get; }

        /// <summary>
        /// Returns the value as a byte block of ByteBuffSize bytes.
        /// </summary>
        byte[] ToByteBuff();

        /// <summary>
        /// Reads the value from buff, starting at startIndex.
        /// </summary>
        /// <returns>An ErrorsSelrero (or a class derived from it) telling whether the block could be read.</returns>
        object FromByteBuff(byte[] buff, int startIndex);
    }
}
