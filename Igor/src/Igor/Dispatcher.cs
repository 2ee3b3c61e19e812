/*
 * Frames outgoing messages through a Packer and splits incoming bytes with a Parser, over one
 * IConnection. Messages are written between BeginSend and EndSend and stay buffered until
 * FlushSend hands the packed bytes to the connection. RecvAll pulls one Recv worth of bytes and
 * returns the messages the parser has completed.
 */
using System.Collections.Generic;
using System.IO;

namespace Igor
{
    public class Dispatcher : ISender
    {
        Packer packer;
        Parser parser;

        public Dispatcher(IConnection connection)
        {
            Connection = connection;
            Reset();
        }

        public IConnection Connection { get; private set; }

        public void Reset()
        {
            // Reset replaces both, dropping any unflushed output and any partial input.
            packer = new Packer();
            parser = new Parser();
        }

        public void Send(byte[] buffer)
        {
            var writer = packer.BeginPack();
            writer.Write(buffer);
            packer.EndPack();  
        }

        public BinaryWriter BeginSend()
        {
            return packer.BeginPack();
        }

        public BinaryWriter BeginSend(byte serviceId)
        {
            var writer = packer.BeginPack();
            writer.Write(serviceId);
			return writer;
        }

        public void EndSend()
        {
            packer.EndPack();
        }

        public List<BinaryReader> RecvAll()
        {
            byte[] data = Connection.Recv();
            // A null Recv result means nothing arrived. A parse failure drops the connection, yet
            // messages already parsed are still returned.
            if((data != null) && !parser.Parse(data, data.Length))
            {
                Connection.Disconnect();
            }
            return parser.Flush();
        }
        
        public void FlushSend()
        {
            MemoryStream stream = packer.Flush();
            if(stream != null)
            {
                // GetBuffer exposes the whole backing array, which can be longer than the data, so
                // Position gives the length to send.
                Connection.Send(stream.GetBuffer(), (int)stream.Position);
            }
        }
    }
}
