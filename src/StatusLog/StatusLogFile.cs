/*
 * Adds no behavior to LogFile and only gives status logs their own type, built from a folder and a
 * file name.
 */
using System;
using Logging;
using System.Runtime.CompilerServices;

namespace StatusLog
{
    internal class StatusLogFile : Logging.LogFile
    {
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public StatusLogFile(string dir, string filename) : base(dir, filename)
        {
            Console.WriteLine();
        }
    }
}
