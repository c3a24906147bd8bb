/*
 * Appends text to a log file in a folder relative to the current working directory. The
 * constructor creates the folder. The file itself is opened in append mode only on the first
 * write, and every write is flushed at once. Close releases the file, and a later write reopens it
 * and keeps appending. I/O errors are printed to the console and not thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace Logging
{
    internal class LogFile
    {
        /// <summary>
        /// Relative to the process's current directory, not the executable folder: dir "Log" with
        /// filename "a.txt" gives .\Log\a.txt.
        /// </summary>
        private static readonly string baseDir = ".";
        string fullName;
        FileStream fileStream;
        StreamWriter streamWriter;
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public LogFile(string dir, string filename)
        {
            fileStream = null;
            streamWriter = null;
            string path = string.Format(@"{0}\{1}", baseDir, dir);
            fullName = string.Format(@"{0}\{1}", path, filename);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void Write(string str)
        {
            // If OpenStream fails, streamWriter stays null and the Write below throws inside the
            // try. The text is then lost and only the error is printed.
            if (streamWriter == null)
            {
                OpenStream();
            }
            try
            {
                streamWriter.Write(str);
                streamWriter.Flush();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void WriteRaw(string str)
        {
            if (streamWriter == null)
            {
                OpenStream();
            }
            try
            {
                streamWriter.Write(str);
                streamWriter.Flush();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void WriteAndClose(string str)
        {
            Write(str);
            Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void WriteTimestampedValues(short[] array)
        {
            StringBuilder sb = new StringBuilder();
            string str;
            DateTime timeNow = DateTime.Now;
            timeNow = timeNow.ToLocalTime();
            str = timeNow.ToString("yyyyMMdd-HHmmss-fff");
            sb.Append(str).Append("\t");
            foreach (short value in array)
            {
                sb.Append(value).Append("\t");
            }
            sb.Append("\n");
            Write(sb.ToString());
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        void OpenStream()
        {
            try
            {
                // FileMode.Append creates the file if it is missing and positions at its end, so
                // earlier content is kept.
                if (fileStream == null || File.Exists(fullName))
                {
                    fileStream = new FileStream(fullName, FileMode.Append);
                    Console.WriteLine("fullName" + fullName);
                }
                if (streamWriter == null)
                {
                    streamWriter = new StreamWriter(fileStream);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void Close()
        {
            try
            {
                // Closing the writer also closes the stream it wraps. Nulling both fields lets the
                // next Write open a fresh pair.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

    }
}
