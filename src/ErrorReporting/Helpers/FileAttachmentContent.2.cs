/*
 * Supplies a dump file to Sentry as attachment content: each GetStream call opens the file
 * read-only while letting others read and write it, and with deleteOnClose the file is removed
 * once the stream is closed.
 */
using Sentry;
using System.IO;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal class FileAttachmentContent : IAttachmentContent
    {
        private readonly string filePath;
        private readonly bool deleteOnClose;
        public FileAttachmentContent(string filePath, bool deleteOnClose)
        {
            this.filePath = filePath;
            this.deleteOnClose = deleteOnClose;
        }

        public Stream GetStream()
        {
            var options = FileOptions.Asynchronous;
            if (deleteOnClose)
            {
                options |= FileOptions.DeleteOnClose;
            }
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, options);
        }
    }
}
