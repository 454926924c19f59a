using System;
using System.IO;

namespace PwbArasCommon
{
    /// <summary>
    /// Writes lines to a log file. An empty file path writes nothing.
    /// </summary>
    public class TempFileWriter : IDisposable
    {
        private readonly string FFilePath;
        private readonly bool FDeleteOnDispose;
        private StreamWriter FWriter;

        /// <summary>
        /// Opens FilePath with Mode, unless FilePath is empty.
        /// </summary>
        public TempFileWriter(string FilePath, FileMode Mode, bool DeleteOnDispose)
        {
            FFilePath = FilePath;
            FDeleteOnDispose = DeleteOnDispose;
            if (false == String.IsNullOrEmpty(FilePath))
                FWriter = new StreamWriter(new FileStream(FilePath, Mode, FileAccess.Write));
        }

        /// <summary>
        /// Writes one line, led by the current time when WithTimeStamp is set.
        /// </summary>
        public void WriteLine(string Line, bool WithTimeStamp)
        {
            FWriter?.WriteLine(WithTimeStamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + Line : Line);
        }

        /// <summary>
        /// Writes out what is buffered.
        /// </summary>
        public void Flush()
        {
            FWriter?.Flush();
        }

        /// <summary>
        /// Flushes and closes the file, and deletes it when DeleteOnDispose was given.
        /// </summary>
        public void Dispose()
        {
            if (FWriter == null)
                return;
            FWriter.Dispose();
            FWriter = null;
            if (FDeleteOnDispose)
                File.Delete(FFilePath);
        }
    }
}
