using System;
using System.Collections.Generic;
using System.IO;

namespace Igor
{
    /// <summary>
    /// Rebuilds the messages framed by Packer from bytes that may arrive split anywhere.
    /// </summary>
    public class Parser
    {
        public const int MaxMessageSize = 16 * 1024 * 1024;

        byte[] pending = new byte[0];
        List<BinaryReader> messages = new List<BinaryReader>();

        /// <summary>
        /// Returns false on a malformed frame: a length below 1 or above MaxMessageSize.
        /// </summary>
        public bool Parse(byte[] data, int size)
        {
            int old = pending.Length;
            Array.Resize(ref pending, old + size);
            Array.Copy(data, 0, pending, old, size);
            int offset = 0;
            while (pending.Length - offset >= 4)
            {
                int length = BitConverter.ToInt32(pending, offset);
                if (length < 1 || length > MaxMessageSize)
                    return false;
                if (pending.Length - offset - 4 < length)
                    break;
                messages.Add(new BinaryReader(new MemoryStream(pending, offset + 4, length, false)));
                offset += 4 + length;
            }
            pending = pending[offset..];
            return true;
        }

        public List<BinaryReader> Flush()
        {
            var result = messages;
            messages = new List<BinaryReader>();
            return result;
        }
    }
}
