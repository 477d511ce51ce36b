/*
 * Reads one value from a binary stream and records where it began and how many bytes it spans, so
 * the value can be found in the file later.
 */
using System;

namespace FendaVia.Influx.Swmm.Execution.HotStart
{
    public class BinaryFilePositionedElement<T>
    {
        /// <summary>
        /// The stream position is taken before the delegate reads, so it marks the element's first
        /// byte; the size is supplied by the caller, not measured.
        /// </summary>
        public BinaryFilePositionedElement(System.IO.BinaryReader reader, Func<System.IO.BinaryReader, T> elementReading, int sizeInBytes)
        {
            Position = reader.BaseStream.Position;
            Element = elementReading(reader);
            SizeInBytes = sizeInBytes;
        }

        public T Element { get; set; }

        public long Position { get; set; }
        public int SizeInBytes { get; set; }
    }
}
