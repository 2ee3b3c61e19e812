/*
 * Encodes values to a BinaryWriter in the layout that Read decodes. The composite writers wrap an
 * item writer and return a new writer delegate, mirroring how Read composes its readers.
 */
using System;
using System.IO;

namespace Igor
{
    /// <summary>
    /// Writers of the wire format read by Read. The primitive writers are typed delegates, so that
    /// List and Optional infer their item type from them.
    /// </summary>
    public static class Write
    {
        public static void ByteEnum<T>(BinaryWriter w, T value) where T : struct, Enum
        {
            // Convert.ToByte takes the enum's underlying value and throws OverflowException when
            // that value is outside 0 to 255.
            w.Write(Convert.ToByte(value));
        }

        /// <summary>
        /// BinaryWriter.Write(string) writes the length prefix before the characters and throws
        /// ArgumentNullException on null.
        /// </summary>
        public static readonly Action<BinaryWriter, string> String = (w, value) => w.Write(value);

        public static readonly Action<BinaryWriter, uint> UInt = (w, value) => w.Write(value);

        public static readonly Action<BinaryWriter, byte> Byte = (w, value) => w.Write(value);

        public static readonly Action<BinaryWriter, bool> Bool = (w, value) => w.Write(value);

        public static void Writable(BinaryWriter w, IWritable value)
        {
            value.Write(w);
        }

        public static Action<BinaryWriter, T> Optional<T>(Action<BinaryWriter, T> write) where T : class
        {
            return (w, value) =>
            {
                // The presence flag is always written, while the value follows only when it is not
                // null, matching Read.Optional.
                w.Write(value != null);
                if (value != null)
                    write(w, value);
            };
        }

        public static Action<BinaryWriter, System.Collections.Generic.List<T>> List<T>(Action<BinaryWriter, T> write)
        {
            return (w, list) =>
            {
                // The count is written as a 4-byte int before the items, which is what Read.List
                // reads first.
                w.Write(list.Count);
                foreach (T item in list)
                    write(w, item);
            };
        }
    }
}
