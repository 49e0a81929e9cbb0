/*
 * Builds an outgoing packet: Write calls append payload bytes, and AppendPacketData later frames
 * them as compact size, then compact id, then payload, for AsyncSocket to send.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace TelteLor.Net
{
    public class NetWritePacket
    {
        public List<byte> data_list;
        public int id;

        public NetWritePacket(int i)
        {
            this.id = i;
            this.data_list = new List<byte>();
        }

        public void Write(ushort value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Write(ref data);
        }

        public void Write(int value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Write(ref data);
        }

        public void Write(ref byte[] datas)
        {
            data_list.AddRange(datas);
        }

        /// <summary>
        /// Writes a two-byte length and then the UTF-8 bytes, the layout NetReadPacket.ReadString
        /// expects.
        /// </summary>
        public void WriteString(string str)
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            ushort len = (ushort)data.Length;
            Write(len);
            if (len > 0)
            {
                Write(ref data);
            }
        }

        public void AppendPacketData(ref List<byte> buffer)
        {
            int data_size = data_list.Count;

            int packet_size = data_size;
            // The size counts the id prefix and the size prefix itself. Example: 10 payload bytes
            // with id 5 give 10 + 1 = 11, which is at most 126, so the total is 12 in a one-byte
            // prefix; a value of 126 before this step gives 127, the largest one-byte value.
            if (id > 0x7F)
            {
                packet_size += 2;
            }
            else
            {
                packet_size += 1;
            }

            if (packet_size > 0x7E)
            {
                packet_size += 2;
            }
            else
            {
                packet_size += 1;
            }
            
            Util.WriteCompactU16(ref buffer, packet_size);
            Util.WriteCompactU16(ref buffer, id);

            buffer.AddRange(data_list);
        }        
    }
}
