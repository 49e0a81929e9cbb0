/*
 * Receive storage for AsyncSocket: capacity tracks the array length and offset counts leftover
 * bytes at its start.
 */
using UnityEngine;

namespace TelteLor.Net
{
    public class NetBuffer
    {
        public byte[] buffer;
        public int capacity;
        public int offset;

        public NetBuffer()
        {
            buffer = new byte[1024];
            capacity = 1024;
            offset = 0;
        }
    }
}
