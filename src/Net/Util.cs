/*
 * Network helpers: ReadCompactU16 and WriteCompactU16 encode the 15-bit size and id prefixes used
 * by packet framing, and the Connect overloads open blocking TCP sockets from an address or from a
 * host string of a given type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace TelteLor.Net
{
    public class Util
    {
        /// <summary>
        /// A byte with the high bit clear is the value itself (0-127); with it set, its low 7 bits
        /// and the next byte form a big-endian value up to 32767. Returns the bytes consumed, or 0
        /// when size is too small for the prefix. Example: 0x81 0x2C gives (1 &lt;&lt; 8) + 44 =
        /// 300 and returns 2.
        /// </summary>
        static public int ReadCompactU16(ref byte[] buffer, int offset, int size, ref int Value)
        {
            if (size < 1)
            {
                return 0;
            }

            if ((buffer[offset] & 0x80) != 0)
            {
                if(size < 2)
                {
                    return 0;
                }

                Value = ((buffer[offset] & 0x7f) << 8) + buffer[offset + 1];
                return 2;
            }else{
                Value = buffer[offset];
                return 1;
            }
        }

        /// <summary>
        /// Appends the inverse encoding and returns its length; values above 0x7FFF are logged,
        /// append nothing and return 0.
        /// </summary>
        static public int WriteCompactU16(ref List<byte> buffer, int Value)
        {
            if(Value > 0x7FFF)
            {
                UnityEngine.Debug.LogError("WriteCompactU16 fail : value > 32767");
                return 0;
            }

            if (Value > 0x7F)
            {
                buffer.Add((byte)((Value >> 8) | 0x80));
                buffer.Add((byte)(Value & 0xff));
                return 2;
            }
            else
            {
                buffer.Add((byte)(Value & 0xff));
                return 1;
            }
        } 

        /// <summary>
        /// Accepts only literal addresses; host names throw.
        /// </summary>
        public static IPAddress GetIPAddress(string host)
        {
            IPAddress ip_address = null;
            if (!IPAddress.TryParse(host, out ip_address))
            {
                throw (new System.Exception("invalid ip address - " + host));
            }
            return ip_address;
        }


        /// <summary>
        /// Blocking connect; any failure closes the socket and returns null instead of throwing.
        /// </summary>
        public static Socket Connect(IPAddress ip_address, int port)
        {
            Socket s = null;
            try
            {
                IPEndPoint end_point = new IPEndPoint(ip_address, port);
                s = new Socket(end_point.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(end_point);
                return s;
            }
            catch(Exception)
            {
                if (s != null)
                {
                    s.Close();
                }
                return null;
            }
        }

        public static Socket Connect(string host, UriHostNameType hostname_type, int port)
        {
            Socket socket = null;
            IPAddress ip_address = null;
            switch (hostname_type)
            {
                case UriHostNameType.IPv6:
                    // First tries the address inside the 64:ff9b::/96 NAT64 prefix, if the prefixed
                    // text is an address, then falls back to the plain address.
                    IPAddress.TryParse("64:ff9b::" + host, out ip_address);
                    // If the prefixed text does not parse, ip_address is null, the IPEndPoint
                    // constructor throws inside Connect and null comes back, so the fallback below
                    // runs.
                    socket = Connect(ip_address, port);
                    if (socket == null)
                    {
                        ip_address = GetIPAddress(host);
                        socket = Connect(ip_address, port);
                        if (socket == null)
                        {
                            throw (new System.Exception("cannot get socket - ip_address : " + ip_address + ", port : " + port));
                        }
                    }
                    break;
                case UriHostNameType.IPv4:
                    // Unlike the IPv6 case, a failed connect here returns null instead of
                    // throwing.
                    ip_address = GetIPAddress(host);
                    socket = Connect(ip_address, port);
                    break;
                case UriHostNameType.Dns:
                    IPAddress[] ip_addresses = Dns.GetHostAddresses(host);
                    if(ip_addresses != null)
                    {
                        // Only the first resolved address is tried.
                        ip_address = ip_addresses[0];
                    }
                    socket = Connect(ip_address, port);
                    break;
                default:
                    throw (new Exception("invalid IP Address type - " + hostname_type));
            }
            // Checked after the connect attempt, so a missing address is reported even though
            // Connect already returned null.
            if (ip_address == null)
            {
                throw (new Exception("IPAddress is null - host : " + host));
            }
            return socket;
        }
    }
}
