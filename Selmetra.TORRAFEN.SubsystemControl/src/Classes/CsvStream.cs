/*
 * Writes delimited text rows to a caller's stream, optionally after a UTF-8 byte order mark, and
 * aborts between rows once the given cancellation token fires. Construct it, call WriteRow once
 * per row, then dispose it, which disposes the writer and through it the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class CsvStream : IDisposable
    {
        readonly StreamWriter   stream;
        readonly char           separator;
        readonly CancellationToken cancellation;
        private static readonly Encoding  FileEncoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);
        public CsvStream(Stream stream, char separator, bool writePreamble, CancellationToken cancellation)
        {
            // The mark goes straight to the raw stream before the StreamWriter exists, so it lands
            // first, and the writer's default UTF-8 encoding emits no mark of its own.
            if (writePreamble)
                WritePreamble(stream);

            this.stream = new StreamWriter(stream);
            this.separator = separator;
            this.cancellation = cancellation;
        }
        /// <summary>
        /// Write row of CSV with given fields
        /// </summary>
        /// <param name="columns">row's fields</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteRow(params string[] columns)
        {
            WriteRow((IEnumerable<string>)columns);
        }
        /// <summary>
        /// Write row of CSV with given fields
        /// </summary>
        /// <param name="columns">row's fields</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteRow(IEnumerable<string> columns)
        {
            var first = true;
            // Fields are written verbatim with no quoting, so callers must keep the separator and
            // line breaks out of them.
            foreach (var column in columns)
            {
                if (first)
                {
                    first = false;
                } else {
                    stream.Write(separator);
                }

                stream.Write(column);
            }

            stream.Write(Environment.NewLine);

            // Cancellation is checked only after a full row including its line break, so an
            // aborted export ends on a complete row.
            if (cancellation.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }
        static void WritePreamble(Stream stream)
        {
            var preamble = FileEncoding.GetPreamble();
            stream.Write(preamble, 0, preamble.Length);
        }

        public void Dispose()
        {
            stream?.Dispose();
        }
    }
}
