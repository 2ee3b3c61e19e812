using System.IO;

namespace Igor
{
    /// <summary>
    /// Frames outgoing messages: each message is its length as a 4-byte little-endian int, then
    /// its bytes.
    /// </summary>
    public class Packer
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer;
        long start;

        public Packer()
        {
            writer = new BinaryWriter(stream);
        }

        public BinaryWriter BeginPack()
        {
            start = stream.Position;
            writer.Write(0);
            return writer;
        }

        public void EndPack()
        {
            long end = stream.Position;
            stream.Position = start;
            writer.Write((int)(end - start - 4));
            stream.Position = end;
        }

        /// <summary>
        /// Hands over the packed messages and starts a new buffer; null when nothing was packed.
        /// Position is the count of bytes to send.
        /// </summary>
        public MemoryStream Flush()
        {
            if (stream.Position == 0)
                return null;
            MemoryStream packed = stream;
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            return packed;
        }
    }
}
