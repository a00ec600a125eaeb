using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.UDC.Core.Helpers
{
    /// <summary>
    /// Sealed class containing file I/O helper functions.
    /// </summary>
    public sealed class FileHelper : IFileHelper
    {
        /// <summary>
        /// Deletes the file at the specified path.
        /// </summary>
        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Get all the files in the directory.
        /// </summary>
        public IEnumerable<string> EnumerateFilesInDirectory(string directory)
        {
            // Lists only the files directly in this directory, not in subdirectories, and yields
            // them lazily as the caller iterates.
            return Directory.EnumerateFiles(directory);
        }

        /// <summary>
        /// Get all the sub directories in the given directory
        /// </summary>
        public IEnumerable<string> EnumerateDirectories(string directory)
        {
            return Directory.EnumerateDirectories(directory);
        }

        /// <summary>
        /// Create directory.
        /// </summary>
        public void CreateDirectory(string directory)
        {
            /*Since we are using the Directory and not the DirectoryInfo, we don't need to worry
            * about overwriting an existing directory. If one already exists then it returns safely.
            */
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Check for a file's existance.
        /// </summary>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Check for a directory's existance.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Gets the size of the file to be uploaded.
        /// </summary>
        public long FileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Check if the file is readable by trying to open it for reading.
        /// </summary>
        public bool FileReadable(string path)
        {
            try
            {
                // Opening and disposing at once only probes read access; the handle is released
                // before the method returns.
                using (File.OpenRead(path))
                {
                }
            }
            catch (IOException)
            {
                // A missing file or a sharing lock gives false here. Exceptions that are not
                // IOException, such as UnauthorizedAccessException, are not caught and reach the
                // caller.
                return false;
            }
            return true;
        }

        /// <summary>
        /// rename the file specified in oldPath to newPath
        /// </summary>
        public void RenameFile(string oldPath, string newPath)
        {
            // File.Move does not overwrite, so this throws if a file already exists at newPath.
            File.Move(oldPath, newPath);
        }

        /// <summary>
        /// Extract directory name from path. 
        /// </summary>
        public string DirectoryNameFromPath(string path)
        {
            // Returns only the last path segment, e.g. "C:\a\b" gives "b". The directory does not
            // need to exist.
            return new DirectoryInfo(path).Name;
        }

        /// <summary>
        /// read in the file and return a list of the lines within
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string[] ReadFile(string path)
        {
            // Reads the whole file into memory at once; the returned lines have no line
            // terminators.
            return File.ReadAllLines(path);
        }
    }
}
