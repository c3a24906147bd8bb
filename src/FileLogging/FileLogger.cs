/*
 * Appends text to a file whose path is built from a directory and a file name, and creates the
 * directory when the logger is constructed. The file is opened only on the first write, in append
 * mode, and every write is flushed right away. Close releases the writer and then the stream, and
 * a later write opens the file again. Exceptions raised while opening, writing or closing are
 * caught and printed to the console, so they never reach the caller.
 */
using System;
using System.IO;
using System.Text;

namespace FileLogging
{
    class FileLogger
    {
        private static readonly string baseDirectory = "";
        /// <summary>
        /// Full file path joined with a backslash: directory "logs" and fileName "app.txt" give
        /// "logs\app.txt".
        /// </summary>
        private string fullName;
        private FileStream fileStream;
        private StreamWriter writer;

        public FileLogger(string directory, string fileName)
        {
            if (!baseDirectory.Equals(""))
            {
                string path = string.Format("{0}\\{1}", baseDirectory, directory);
                this.fullName = string.Format("{0}\\{1}", path, fileName);
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            else
            {
                string path = string.Format("{0}", directory);
                this.fullName = string.Format("{0}\\{1}", path, fileName);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Builds the path from the directory alone and does not consult baseDirectory.
        /// </summary>
        public FileLogger(string directory, string fileName, string option)
        {
            string path = string.Format("{0}", directory);
            this.fullName = string.Format("{0}\\{1}", path, fileName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public void WriteLine(string text)
        {
            // If opening fails, writer stays null, so the Write call below throws and the catch
            // prints the exception.
            if (this.writer == null)
                this.OpenWriter();
            try
            {
                StringBuilder builder = new StringBuilder();
                DateTime now = DateTime.Now;
                now = now.ToLocalTime();
                // The timestamp is a four-digit year, month and day, an underscore, then
                // hours:minutes:seconds:milliseconds on a 24-hour clock, followed by a space and
                // the text.
                string timestamp = now.ToString("yyyyMMdd_HH:mm:ss:fff");
                builder.Append(timestamp).Append(" ").Append(text);
                this.writer.Write(builder.ToString());
                // Flushing after each entry puts it in the file at once, even if Close is never
                // called.
                this.writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void Write(string text)
        {
            if (this.writer == null)
                this.OpenWriter();
            try
            {
                this.writer.Write(text);
                this.writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void WriteLineAndClose(string text)
        {
            this.WriteLine(text);
            // After Close, a later WriteLine or Write opens the file again and appends to it.
            this.Close();
        }

        private void OpenWriter()
        {
            try
            {
                if (this.fileStream == null || File.Exists(this.fullName))
                {
                    // FileMode.Append creates the file if it is missing and places writes at its
                    // end.
                    this.fileStream = new FileStream(this.fullName, FileMode.Append);
                    Console.WriteLine("fullName" + this.fullName);
                }
                if (this.writer == null)
                    this.writer = new StreamWriter(this.fileStream);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void Close()
        {
            try
            {
                if (this.writer != null)
                {
                    // Closing the StreamWriter also closes the FileStream it wraps.
                    this.writer.Close();
                    // Clearing the field makes the next write call OpenWriter again.
                    this.writer = null;
                }
                if (this.fileStream == null)
                    return;
                this.fileStream.Close();
                this.fileStream = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
