/*
 * Carries framed messages both ways over a TLS connection. Connect opens TCP with Nagle off,
 * completes the handshake and starts a background thread that reads whole frames into a queue. The
 * consumer peeks the next type with GetNextPacketType, then removes exactly that packet with
 * FetchProto or SkipProto. SendProto encodes, frames and writes a message from any thread. m_Ready
 * is shared by the reader loop and Close, which ends the loop by closing the streams under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ProtoBuf;

namespace ColabClient
{
    // The Mumble control channel: TCP wrapped in TLS (the server's certificate is accepted as is, Mumble servers
    // use self-signed ones). Every message is framed as a 2-byte big-endian type, a 4-byte big-endian length and
    // the protobuf body (UDPTunnel carries the raw voice packet instead of a protobuf body).
    // A reader thread collects whole packets; CollabCx takes them one at a time under LockTarget.
    class CollabSocket
    {
        class Packet
        {
            public CollabCx.PacketType Type;
            public byte[] Body;
        }

        /// <summary>
        /// Never locked inside this class; the queue is guarded by locking m_Incoming itself, so
        /// holding this does not block the reader thread.
        /// </summary>
        public object LockTarget = new object();

        TcpClient m_Tcp;
        SslStream m_Stream;
        Thread m_Reader;
        Queue<Packet> m_Incoming = new Queue<Packet>();
        object m_SendLock = new object();
        /// <summary>
        /// Written by the reader thread and by Close, read by other threads; volatile so the reader
        /// loop sees Close and pollers see the reader's exit.
        /// </summary>
        volatile bool m_Ready;

        public void Connect(IPEndPoint EndPoint, string HostName)
        {
            m_Tcp = new TcpClient();
            m_Tcp.NoDelay = true;
            m_Tcp.Connect(EndPoint);

            // With leaveInnerStreamOpen false, closing the SslStream also closes the TCP network
            // stream.
            m_Stream = new SslStream(m_Tcp.GetStream(), false, AcceptCertificate);
            // Blocks until the handshake ends and throws if it fails, before m_Ready is set or the
            // reader is started.
            m_Stream.AuthenticateAsClient(HostName);

            m_Ready = true;
            m_Reader = new Thread(ReadPackets);
            m_Reader.IsBackground = true;
            m_Reader.Start();
        }

        static bool AcceptCertificate(object Sender, X509Certificate Cert, X509Chain Chain, SslPolicyErrors Errors)
        {
            return true;
        }

        // Connected, or closed by the server with packets (e.g. a Reject) still to be read.
        public bool IsReady
        {
            get { return m_Ready || IsDataAvailable; }
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (m_Incoming)
                {
                    return m_Incoming.Count > 0;
                }
            }
        }

        // Type of the next whole packet; throws if none has arrived.
        public CollabCx.PacketType GetNextPacketType()
        {
            lock (m_Incoming)
            {
                if (m_Incoming.Count == 0)
                {
                    throw new InvalidOperationException("No packet available");
                }
                return m_Incoming.Peek().Type;
            }
        }

        Packet TakePacket()
        {
            lock (m_Incoming)
            {
                return m_Incoming.Dequeue();
            }
        }

        public void FetchProto<T>(out T Message)
        {
            Packet P = TakePacket();
            if (typeof(T) == typeof(MumbleProto.UDPTunnel))
            {
                MumbleProto.UDPTunnel Tun = new MumbleProto.UDPTunnel();
                Tun.packet = P.Body;
                Message = (T)(object)Tun;
                return;
            }
            // Every other type is protobuf-decoded from the body; T must match the peeked type,
            // since the body carries no type of its own.
            using (MemoryStream MS = new MemoryStream(P.Body))
            {
                Message = Serializer.Deserialize<T>(MS);
            }
        }

        public void SkipProto()
        {
            TakePacket();
        }

        public void SendProto<T>(CollabCx.PacketType Type, T Message)
        {
            byte[] Body;
            if (Message is MumbleProto.UDPTunnel)
            {
                Body = ((MumbleProto.UDPTunnel)(object)Message).packet;
            }
            else
            {
                using (MemoryStream MS = new MemoryStream())
                {
                    Serializer.Serialize<T>(MS, Message);
                    Body = MS.ToArray();
                }
            }

            byte[] Frame = new byte[6 + Body.Length];
            // Example: type 1 with a 300-byte body gives the header 00 01 00 00 01 2C, high byte
            // first, then the 300 body bytes.
            Frame[0] = (byte)((int)Type >> 8);
            Frame[1] = (byte)Type;
            Frame[2] = (byte)(Body.Length >> 24);
            Frame[3] = (byte)(Body.Length >> 16);
            Frame[4] = (byte)(Body.Length >> 8);
            Frame[5] = (byte)Body.Length;
            Buffer.BlockCopy(Body, 0, Frame, 6, Body.Length);

            // One lock around write and flush keeps frames from different threads from
            // interleaving on the stream.
            lock (m_SendLock)
            {
                m_Stream.Write(Frame, 0, Frame.Length);
                m_Stream.Flush();
            }
        }

        public void Close()
        {
            m_Ready = false;
            try
            {
                if (m_Stream != null)
                    m_Stream.Close();
                if (m_Tcp != null)
                    m_Tcp.Close();
            }
            catch
            {
            }
        }

        void ReadPackets()
        {
            byte[] Header = new byte[6];
            try
            {
                while (m_Ready)
                {
                    ReadFully(Header, 6);
                    Packet P = new Packet();
                    P.Type = (CollabCx.PacketType)((Header[0] << 8) | Header[1]);
                    // Reverses SendProto's header: bytes 00 00 01 2C give a length of 300; a zero
                    // length gives an empty body and reads nothing more.
                    int Length = (Header[2] << 24) | (Header[3] << 16) | (Header[4] << 8) | Header[5];
                    P.Body = new byte[Length];
                    ReadFully(P.Body, Length);
                    lock (m_Incoming)
                    {
                        m_Incoming.Enqueue(P);
                    }
                }
            }
            catch (Exception E)
            {
                // After Close, the read fails because the stream is closed under it; m_Ready is
                // already false then, so that expected failure is not logged.
                if (m_Ready)
                    UnityEngine.Debug.Log("Collaboration connection closed: " + E.Message);
            }
            m_Ready = false;
        }

        void ReadFully(byte[] Buf, int Count)
        {
            int Done = 0;
            while (Done < Count)
            {
                // Read may return fewer bytes than asked, so this loops; a return of 0 means the
                // server ended the stream.
                int n = m_Stream.Read(Buf, Done, Count - Done);
                if (n <= 0)
                    throw new IOException("Connection closed by server");
                Done += n;
            }
        }
    }
}
