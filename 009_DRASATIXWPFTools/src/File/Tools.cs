/*
 * Offers raw byte access at a file offset plus a directory copy. ReadFile and WriteFile seek to a
 * position before reading or writing a given number of bytes, and CopyDirectory mirrors a folder
 * tree.
 */
using System;
using System.IO;
namespace DRASATIX.WPF.Tools.File
{
    public class Tools
    {
        public static byte[] ReadFile(string filePath, int position, int size)
        {
            byte[] temp = null;

            using (BinaryReader reader = new BinaryReader(System.IO.File.Open(filePath, FileMode.Open)))
            {
                reader.BaseStream.Seek(position, SeekOrigin.Begin);
                // ReadBytes returns fewer bytes at the end of the file: a 10-byte file read at
                // position 8 with size 5 gives 2 bytes. A missing file makes File.Open throw.
                temp = reader.ReadBytes(size);
            }

            return temp;
        }
        public static int WriteFile(string filePath, int position, int size, ref byte[] bytes, bool overwrite)
        {
            try
            {
                // Create truncates an existing file only when overwrite is set; otherwise Append
                // is used, which also creates a missing file. In Append mode, seeking before the
                // existing end throws, and the catch turns that into -1.
                FileMode fileMode = (System.IO.File.Exists(filePath) && overwrite) ? FileMode.Create : FileMode.Append;

                using (BinaryWriter writer = new BinaryWriter(System.IO.File.Open(filePath, fileMode)))
                {
                    writer.BaseStream.Seek(position, SeekOrigin.Begin);
                    writer.Write(bytes, 0, size);
                }
            }
            catch (Exception)
            {
                // Any failure, including a size larger than the bytes array, returns -1; success
                // returns size.
                return -1;
            }

            return size;
        }
        /// <summary>
        /// Listing the subdirectories before the destination is created keeps a destination placed
        /// inside the source from being copied into itself.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // CopyTo without overwrite throws if the target exists, and files copied before
                // that point stay in place.
                file.CopyTo(targetFilePath);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
    }
}
