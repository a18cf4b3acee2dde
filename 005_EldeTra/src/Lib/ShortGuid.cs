using System;

namespace EldeTra.Lib
{
    /// <summary>
    /// A GUID written in 22 characters: its 16 bytes as Base64, with '/' and '+' replaced by '_'
    /// and '-' so the text can be used in file names, and without the "==" padding.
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
            return Convert.ToBase64String(_guid.ToByteArray()).Replace("/", "_").Replace("+", "-").Substring(0, 22);
        }
    }
}
