using System.Security.Cryptography;

namespace DRASATIX.WPF.Tools.File
{
    /// <summary>
    /// Compares files by content.
    /// </summary>
    public class FileCompare
    {
        /// <summary>
        /// True when both files have the same MD5 hash of their whole content.
        /// </summary>
        public static bool CompareFilesWithHash(string filePath1, string filePath2)
        {
            using (MD5 md5 = MD5.Create())
            {
                string hash1 = Security.Tools.GetMd5Hash(md5, System.IO.File.ReadAllBytes(filePath1));
                string hash2 = Security.Tools.GetMd5Hash(md5, System.IO.File.ReadAllBytes(filePath2));
                return hash1 == hash2;
            }
        }
    }
}
