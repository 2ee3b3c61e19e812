/*
 * Decodes values from a BinaryReader in the order the sender wrote them. The composite readers
 * take item readers and return new reader functions, so a nested type is read by composing them,
 * as in List(Optional(String)). Each call advances the reader, so fields must be read in exactly
 * the written order or every later value is misread.
 */
using System;
using System.IO;

namespace Igor
{
    /// <summary>
    /// Readers of the wire format: little-endian primitives, strings as BinaryWriter writes them,
    /// an optional value as a presence bool then the value, lists and dictionaries as a count then
    /// the items.
    /// </summary>
    public static class Read
    {
        /// <summary>
        /// Reads one byte and converts it to T without checking that T defines it, so byte 7 for a
        /// two-member enum still yields a value of T.
        /// </summary>
        public static T ByteEnum<T>(BinaryReader r) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), r.ReadByte());
        }

        public static string String(BinaryReader r)
        {
            // The string comes with a 7-bit-encoded length prefix, which is the layout
            // Write.String produces through BinaryWriter.Write(string).
            return r.ReadString();
        }

        public static uint UInt(BinaryReader r)
        {
            return r.ReadUInt32();
        }

        public static byte Byte(BinaryReader r)
        {
            return r.ReadByte();
        }

        public static bool Bool(BinaryReader r)
        {
            return r.ReadBoolean();
        }

        public static long Long(BinaryReader r)
        {
            return r.ReadInt64();
        }

        public static T Readable<T>(BinaryReader r) where T : IReadable, new()
        {
            // T is built with its parameterless constructor and then fills its own fields from the
            // reader.
            var value = new T();
            value.Read(r);
            return value;
        }

        public static Func<BinaryReader, T> Optional<T>(Func<BinaryReader, T> read) where T : class
        {
            // A false presence byte gives null and reads nothing more, so the next field starts
            // right after that byte.
            return r => r.ReadBoolean() ? read(r) : null;
        }

        public static Func<BinaryReader, T?> OptionalValue<T>(Func<BinaryReader, T> read) where T : struct
        {
            // This is the same layout as Optional, for value types, where an absent value gives an
            // empty Nullable.
            return r => r.ReadBoolean() ? read(r) : (T?)null;
        }

        public static Func<BinaryReader, System.Collections.Generic.List<T>> List<T>(Func<BinaryReader, T> read)
        {
            return r =>
            {
                // The Int32 count is also used as the list capacity, so a negative count makes the
                // List constructor throw ArgumentOutOfRangeException.
                int count = r.ReadInt32();
                var list = new System.Collections.Generic.List<T>(count);
                for (int i = 0; i < count; i++)
                    list.Add(read(r));
                return list;
            };
        }

        public static Func<BinaryReader, System.Collections.Generic.Dictionary<K, V>> Dict<K, V>(Func<BinaryReader, K> readKey, Func<BinaryReader, V> readValue)
        {
            return r =>
            {
                int count = r.ReadInt32();
                var dict = new System.Collections.Generic.Dictionary<K, V>(count);
                for (int i = 0; i < count; i++)
                {
                    K key = readKey(r);
                    // The indexer overwrites a repeated key, so a dictionary sent with count 3 and
                    // one duplicate key ends up with 2 entries and keeps the later value.
                    dict[key] = readValue(r);
                }
                return dict;
            };
        }
    }
}
