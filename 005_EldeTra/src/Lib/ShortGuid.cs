using System;

namespace EldeTra.Lib
{
    /// <summary>
    /// A Guid written in 22 characters: its 16 bytes in base64, with "-" and "_" for "/" and "+"
    /// (so it fits in file names) and without the padding.
    /// </summary>
    public struct ShortGuid
    {
        private readonly Guid _guid;

        public ShortGuid(Guid guid)
        {
            _guid = guid;
        }

        public static ShortGuid NewGuid()
        {
            return new ShortGuid(Guid.NewGuid());
        }

        public override string ToString()
        {
            return Convert.ToBase64String(_guid.ToByteArray()).Replace("/", "-").Replace("+", "_").Substring(0, 22);
        }
    }
}
