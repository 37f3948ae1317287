using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace TangentAPI
{
    // The data on the wire, both ways: the TypeCode of the value as one byte, then for a byte[] its length and bytes,
    // for any other value but null its invariant-culture text.
    internal static class TAData
    {
        /// <summary>
        /// The whole message is built in memory first. It is then written under a lock on the
        /// stream, so messages from different threads never interleave.
        /// </summary>
        public static void Write(NetworkStream stream, object data)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            // A null value gives Empty and is sent as the type byte alone. Any non-convertible
            // value gives Object and must be a byte[] for the cast to succeed.
            TypeCode typeCode = Convert.GetTypeCode(data);
            writer.Write((byte)typeCode);
            if (typeCode == TypeCode.Object)
            {
                byte[] bytes = (byte[])data;
                // For { 0, 1, 255 } this writes the type byte, a 4-byte length of 3, then the 3
                // bytes: 8 bytes in all.
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (typeCode != TypeCode.Empty)
            {
                // This is length-prefixed text, read back by ReadString. The invariant culture
                // keeps numbers such as 1.5 the same on both ends.
                writer.Write(Convert.ToString(data, CultureInfo.InvariantCulture));
            }
            lock (stream)
                buffer.WriteTo(stream);
        }

        // Hands on each value that arrives on the connection until it ends, then closes it.
        public static void Receive(TcpClient client, Action<object> received)
        {
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    // At the end of the stream this throws EndOfStreamException, an IOException,
                    // which ends the loop.
                    TypeCode typeCode = (TypeCode)reader.ReadByte();
                    if (typeCode == TypeCode.Object)
                        received(reader.ReadBytes(reader.ReadInt32()));
                    else if (typeCode == TypeCode.Empty)
                        received(null);
                    else
                        received(Convert.ChangeType(reader.ReadString(), typeCode, CultureInfo.InvariantCulture));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            client.Close();
        }
    }
}
