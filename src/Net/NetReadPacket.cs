/*
 * Decodes one received packet. Create copies the bytes, skips the compact size prefix and reads
 * the compact id, leaving offset at the payload. The Read methods then consume fields in the order
 * NetWritePacket wrote them.
 */
using UnityEngine;
using System;
using System.Text;

namespace TelteLor.Net
{
    public class NetReadPacket
    {
        public byte[] buffer;
        public int offset;
        public int id;

        public NetReadPacket()
        {

        }

        /// <summary>
        /// s must be the full packet length taken from the size prefix; the size is read here only
        /// to step past it.
        /// </summary>
        public bool Create(ref byte[] b, int o, int s)
        {
            
            buffer = new byte[s];
            offset = 0;
            Buffer.BlockCopy(b, o, buffer, 0, s);

            int packet_size = 0;
            int prefix_size = 0;

            prefix_size = Util.ReadCompactU16(ref buffer, offset, s, ref packet_size);
            if (prefix_size == 0)
            {
                Debug.LogError("read packet size fail!!");
                return false;
            }

            offset += prefix_size;
            prefix_size = Util.ReadCompactU16(ref buffer, offset, s - offset, ref id);
            if (prefix_size == 0)
            {
                Debug.LogError("read packet id fail!!");
                return false;
            }

            offset += prefix_size;

            return true;
        }

        /// <summary>
        /// Uses BitConverter's platform byte order, matching NetWritePacket. Reading past the end
        /// returns 0 and leaves offset unchanged.
        /// </summary>
        public ushort ReadU16()
        {
            if (offset + 2 > buffer.Length)
            {
                return 0;
            }

            ushort value = BitConverter.ToUInt16(buffer, offset);
            offset += 2;

            return value;
        }

        public int ReadInt()
        {
            if (offset + 4 > buffer.Length)
            {
                return 0;
            }

            int value = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            return value;
        }

        public string ReadString()
        {
            // A two-byte length comes before the UTF-8 bytes; if that length overruns the buffer,
            // an empty string is returned with offset left just after the length.
            ushort len = ReadU16();

            if (offset + len > buffer.Length)
            {
                return string.Empty;
            }

            string str = Encoding.UTF8.GetString(buffer, offset, len);
            offset += len;

            return str;
        }
    }
}
