/*
 * Gives the Sentry SDK a file as attachment content, opening it only when a stream is requested.
 * The file is opened read-only and shared for read and write; with DeleteOnClose it is removed
 * when that stream closes.
 */
using System.IO;
using Sentry;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal sealed class FileAttachmentContent : IAttachmentContent
    {
        private readonly string _filePath;

        public bool DeleteOnClose { get; }

        public FileAttachmentContent(string filePath, bool deleteOnClose)
        {
            _filePath = filePath;
            DeleteOnClose = deleteOnClose;
        }

        public Stream GetStream()
        {
            var fileOptions = FileOptions.Asynchronous;
            if (DeleteOnClose)
            {
                fileOptions |= FileOptions.DeleteOnClose;
            }
           
            return new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, fileOptions);
        }
    }
}
