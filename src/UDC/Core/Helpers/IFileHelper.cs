/*
 * Abstracts file and directory operations behind one public interface: existence and readability
 * checks, size, enumeration, creation, deletion, renaming, and reading a file into a string array.
 */
using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.Helpers
{
    public interface IFileHelper
    {
        void DeleteFile(string path);

        IEnumerable<string> EnumerateFilesInDirectory(string directory);

        IEnumerable<string> EnumerateDirectories(string directory);

        string DirectoryNameFromPath(string path);

        void CreateDirectory(string directory);

        bool FileExists(string path);

        bool DirectoryExists(string path);

        long FileSize(string path);

        bool FileReadable(string path);

        void RenameFile(string oldPath, string newPath);

        string[] ReadFile(string path);
    }
}
