/*
 * Runs a TCP client on asynchronous callbacks. ConnectToServer resolves the host and connects to
 * the first address. After that, one receive is always outstanding; it splits the byte stream into
 * length-prefixed packets and hands each to the virtual ProcessSinglePacket. Outgoing packets wait
 * in pending_list and go out one concatenated send at a time, with sending marking that a send is
 * in flight. Shutdown closes the socket, nulls the field so late callbacks return early, and calls
 * the ShutdownFinished hook. Callbacks run on whichever thread completes the asynchronous
 * operation, so overrides may run off Unity's main thread.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace TelteLor.Net
{
    public class AsyncSocket
    {
        /// <summary>
        /// Set only after EndConnect succeeds and cleared by StartConnect and Shutdown; WritePacket
        /// drops packets while it is false.
        /// </summary>
        public bool connected = false;
        public string server;
        public int port = 0;

        /// <summary>
        /// Holds the bytes of a trailing partial packet from index 0 up to recv_buffer.offset, so
        /// the next receive appends after them.
        /// </summary>
        private NetBuffer recv_buffer = new NetBuffer();
        /// <summary>
        /// Packets waiting to be sent, guarded by locking the list itself.
        /// </summary>
        private List<NetWritePacket> pending_list = new List<NetWritePacket>();
        protected Socket socket = null;
        /// <summary>
        /// True while a BeginSend is outstanding, so new packets are only queued instead of
        /// starting a second send.
        /// </summary>
        private bool sending = false;

        public AsyncSocket()
        {
        }
        
        /// <summary>
        /// An empty host is only logged; resolution is still attempted with it.
        /// </summary>
        public void ConnectToServer(string s, int p)
        {
            this.server = s;
            this.port = p;

            if (string.IsNullOrEmpty(s))
            {
                Debug.LogError("server ip is null");
            }
            
            StartConnect();
        }

        /// <summary>
        /// Copies the PacketSize bytes at offset into a NetReadPacket and dispatches it; a packet
        /// whose size or id prefix can't be read is logged and dropped.
        /// </summary>
        public void ProcessSinglePacket(ref byte[] buffer, int offset, int PacketSize)
        {
            NetReadPacket msg = new NetReadPacket();
            if (!msg.Create(ref buffer, offset, PacketSize))
            {
                Debug.LogError("create NetPacket fail !");
                return;
            }

            ProcessSinglePacket(ref msg);
        }

        /// <summary>
        /// Override point for decoded packets; the base only logs the id and the total packet
        /// length.
        /// </summary>
        protected virtual void ProcessSinglePacket(ref NetReadPacket packet)
        {
            Debug.Log("process single packet : [" + packet.id + "] [" + packet.buffer.Length + "]");
        }

        private void StartConnect()
        {
            this.connected = false;
            try
            {
                // Resolution continues in ResolutionComplete; exceptions thrown by the call itself
                // are only logged, leaving connected false.
                Dns.BeginGetHostAddresses(server, new AsyncCallback(ResolutionComplete), null);
            }
            catch (System.Exception e)
            {
                Debug.LogError("StartConnect Exception : " + e.Message);
            }
        }

        void ResolutionComplete(IAsyncResult ar)
        {
            try
            {
                IPAddress[] addresses = Dns.EndGetHostAddresses(ar);
                if (addresses.Length > 0)
                {
                    Debug.Log("try to connect : " + server + ":" + port);

                    // The socket is stored before BeginConnect so that ConnectComplete and
                    // Shutdown can reach it.
                    this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    this.socket.Blocking = false;
                    socket.BeginConnect(new IPEndPoint(addresses[0], port), new AsyncCallback(ConnectComplete), null);
                }
                else
                {
                    Debug.LogError("Can't resolve ip : " + server);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("ResolusionComplete Exception : " + e.Message);
            }
        }

        protected virtual void ConnectComplete(IAsyncResult ar)
        {
            try
            {
                // Shutdown may have nulled the socket before this callback ran, and then the
                // result is ignored.
                if (this.socket == null)
                {
                    return;
                }

                Debug.Log("try end connect");

                // EndConnect throws if the connection failed, which routes to Shutdown below.
                this.socket.EndConnect(ar);
                this.connected = true;

                // Posts the first receive; from here each ReceiveComplete posts the next one.
                StartReceive();

                Debug.Log("ConnectComplete : " + server + ":" + port);
            }
            catch (System.Exception e)
            {
                Debug.LogError("ConnectComplete Exception : " + e.Message);
                Shutdown();
            }
            
        }

        private void StartReceive()
        {
            // Reads into the free tail after any kept partial packet; e.g. with capacity 1024 and
            // 10 bytes kept, up to 1014 bytes land starting at index 10.
            socket.BeginReceive(recv_buffer.buffer, recv_buffer.offset, recv_buffer.capacity - recv_buffer.offset, SocketFlags.None, new AsyncCallback(ReceiveComplete), null);
        }

        private void ReceiveComplete(IAsyncResult ar)
        {
            try
            {
                if (this.socket == null)
                {
                    return;
                }

                // A zero-byte read means the peer closed the connection.
                int read = socket.EndReceive(ar);
                if (read == 0)
                {
                    //disconneted 
                    Shutdown();
                    return;
                }

                // Kept bytes plus new ones, all starting at index 0 of the buffer.
                int peekable_bytes = recv_buffer.offset + read;
                int offset = 0;

                while (peekable_bytes > 0)
                {
                    int SizeOfSize = 0;
                    int PacketSize = 0;
                    // Each packet starts with a compact size that counts the whole packet,
                    // including this prefix and the id prefix.
                    SizeOfSize = Util.ReadCompactU16(ref recv_buffer.buffer, offset, peekable_bytes, ref PacketSize);
                    // Stops when the size prefix itself is incomplete or the whole packet hasn't
                    // arrived yet; those bytes are kept for the next read.
                    if (SizeOfSize == 0 || SizeOfSize > 0 && PacketSize > peekable_bytes)
                    {
                        break;
                    }

                    // A size no larger than its own prefix leaves no room for an id, and a size of
                    // 0 would never advance offset, so the stream is treated as corrupt and
                    // closed.
                    if (PacketSize <= SizeOfSize)
                    {
                        Debug.LogError("invalid packet size : " + PacketSize);
                        Shutdown();
                        return;
                    }

                    ProcessSinglePacket(ref recv_buffer.buffer, offset, PacketSize);
                    // Example: 20 bytes holding a 12-byte packet and 8 bytes of the next one leave
                    // offset 12 and peekable_bytes 8; the next pass breaks if that packet declares
                    // more than 8 bytes.
                    offset += PacketSize;
                    peekable_bytes -= PacketSize;
                }

                if (offset > 0 && peekable_bytes > 0)
                {
                    // Moves the unconsumed tail to the front, so a kept partial packet always
                    // starts at index 0.
                    Buffer.BlockCopy(recv_buffer.buffer, offset, recv_buffer.buffer, 0, peekable_bytes);
                }

                recv_buffer.offset = peekable_bytes;
                // The buffer is filled by one incomplete packet, so it is doubled; otherwise the
                // next BeginReceive would have no free space.
                if (recv_buffer.offset >= recv_buffer.capacity)
                {
                    byte[] tmp_buffer = new byte[recv_buffer.capacity * 2];
                    Buffer.BlockCopy(recv_buffer.buffer, 0, tmp_buffer, 0, recv_buffer.capacity);
                    recv_buffer.capacity *= 2;
                    recv_buffer.buffer = tmp_buffer;
                }
                
                StartReceive();
            }
            catch (System.Exception)
            {   
                // Any failure, including EndReceive on a socket closed by Shutdown, ends the
                // connection.
                Shutdown();
            }
        }

        /// <summary>
        /// Can be called more than once: later calls find socket null and only rerun
        /// ShutdownFinished.
        /// </summary>
        public void Shutdown()
        {
            this.connected = false;

            // The field is cleared before closing so callbacks running during or after Close see
            // null and return early.
            Socket temp = socket;
            socket = null;
            if (temp != null)
            {
                // A socket that never connected has nothing to shut down, and Socket.Shutdown
                // throws on it.
                if (temp.Connected)
                {
                    temp.Shutdown(SocketShutdown.Both);
                }
                temp.Close();
                temp = null;
            }

            // Runs on every call, even when there was no socket.
            ShutdownFinished();
        }

        protected virtual void ShutdownFinished()
        {

        }

        /// <summary>
        /// Without a connected socket the packet is dropped silently; otherwise it is queued, and a
        /// send starts unless one is already in flight, in which case WriteComplete picks it up.
        /// </summary>
        public void WritePacket(NetWritePacket packet)
        {
            if (this.socket == null)
            {
                return;
            }

            if (connected == false)
            {
                return;
            }

            lock (pending_list)
            {
                this.pending_list.Add(packet);

                if (this.sending == true)
                {
                    return;
                }

                // StartWrite takes the same lock again; C# monitor locks are reentrant, so this
                // does not block.
                StartWrite();
            }
        }

        /// <summary>
        /// Concatenates all queued packets into a single send. sending stays set until
        /// WriteComplete finds the queue empty.
        /// </summary>
        public void StartWrite()
        {
            this.sending = true;
            try
            {
                List<byte> all = new List<byte>();

                lock (pending_list)
                {
                    foreach (NetWritePacket packet in pending_list)
                    {
                        packet.AppendPacketData(ref all);
                    }
                    pending_list.Clear();
                }

                byte[] buffer = all.ToArray();

                // The whole batch goes out in one BeginSend; WriteComplete decides whether another
                // batch follows.
                socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(WriteComplete), null);
            }
            catch (System.Exception e)
            {
                Debug.LogError("StartWrite Exception : " + e.Message);
                this.sending = false;
                Shutdown();
            }
        }

        public void WriteComplete(IAsyncResult ar)
        {
            // After Shutdown the finished send is not ended and the flag is reset.
            if (this.socket == null)
            {
                this.sending = false;
                return;
            }

            socket.EndSend(ar);
            lock (pending_list)
            {
                // Packets queued while this send was in flight go out as the next batch.
                if(pending_list.Count > 0)
                {
                    StartWrite();
                }
                else
                {
                    this.sending = false;
                }
            }
        }
    }
}
