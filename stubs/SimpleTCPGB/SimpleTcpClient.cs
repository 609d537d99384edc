// Stand-in for the maker's TCP library (SimpleTCPGB). This is a stand-in, not the real library: it
// holds only what the kiosk's KeyboxConnector uses. It is a real TCP client over
// System.Net.Sockets. Every call returns one of the codes KeyboxService names:
// 0 success, 1 communication error, 2 timeout, 3 closed, 4 unable to send (bad host, port or data).
// Replies are read only inside WriteAndGetReply and handed to DataReceived on the calling thread;
// bytes that arrive at any other time are dropped before the next request is written.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SimpleTCPGB
{
    /// <summary>
    /// What was received: the raw bytes of one reply.
    /// </summary>
    public class Message
    {
        public Message(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// A TCP client that writes byte frames and reads the reply to a request.
    /// </summary>
    public class SimpleTcpClient : IDisposable
    {
        private const int Success = 0;
        private const int CommunicationError = 1;
        private const int Timeout = 2;
        private const int Closed = 3;
        private const int UnableToSend = 4;

        // How long Connect waits for the connection.
        private const int ConnectTimeoutMs = 3000;
        // How long WriteAndGetReply waits for the first byte of the reply.
        private const int ReplyTimeoutMs = 1000;
        // Bytes that follow each other within this gap belong to the same reply.
        private const int ReplyGapMs = 20;

        private readonly object sync = new object();
        private System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();

        public SimpleTcpClient()
        {
            StringEncoder = Encoding.UTF8;
        }

        /// <summary>
        /// Raised with each reply read by WriteAndGetReply.
        /// </summary>
        public event EventHandler<Message> DataReceived;

#pragma warning disable 0067
        /// <summary>
        /// Raised for replies split on a delimiter. No delimiter is set here, so it is never raised.
        /// </summary>
        public event EventHandler<Message> DelimiterDataReceived;
#pragma warning restore 0067

        /// <summary>
        /// The text encoding the caller chose. This stand-in sends and receives bytes only.
        /// </summary>
        public Encoding StringEncoder { get; set; }

        /// <summary>
        /// The socket client in use. Never null: before Connect and after Disconnect it is a fresh,
        /// unconnected client, so Connected reads false.
        /// </summary>
        public System.Net.Sockets.TcpClient TcpClient
        {
            get
            {
                lock (sync)
                {
                    return client;
                }
            }
        }

        /// <summary>
        /// Connects to host:port with a fresh socket, dropping any earlier connection.
        /// </summary>
        public int Connect(string host, int port)
        {
            if (String.IsNullOrWhiteSpace(host) || port <= IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
            {
                return UnableToSend;
            }

            lock (sync)
            {
                DropClient();
                System.Net.Sockets.TcpClient fresh = new System.Net.Sockets.TcpClient();
                try
                {
                    Task connecting = fresh.ConnectAsync(host, port);
                    if (!connecting.Wait(ConnectTimeoutMs))
                    {
                        fresh.Close();
                        return Timeout;
                    }
                    fresh.NoDelay = true;
                    client = fresh;
                    return Success;
                }
                catch (Exception)
                {
                    fresh.Close();
                    return CommunicationError;
                }
            }
        }

        /// <summary>
        /// Closes the connection. Closing a client that is not connected also succeeds.
        /// </summary>
        public int Disconnect()
        {
            lock (sync)
            {
                DropClient();
                return Success;
            }
        }

        /// <summary>
        /// Closes the connection, as Disconnect does.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Writes the bytes without waiting for a reply.
        /// </summary>
        public int Write(byte[] data)
        {
            lock (sync)
            {
                return Send(data);
            }
        }

        /// <summary>
        /// Writes the bytes, waits up to ReplyTimeoutMs for the reply and hands it to DataReceived.
        /// The return value is the code only; the reply itself goes through the event.
        /// </summary>
        public int WriteAndGetReply(byte[] data)
        {
            byte[] reply;
            lock (sync)
            {
                int code = Send(data);
                if (code != Success)
                {
                    return code;
                }

                code = ReadReply(out reply);
                if (code != Success)
                {
                    return code;
                }
            }

            EventHandler<Message> handler = DataReceived;
            if (handler != null)
            {
                handler(this, new Message(reply));
            }
            return Success;
        }

        // Drops stale bytes, then writes. Call with sync held.
        private int Send(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return UnableToSend;
            }
            if (!client.Connected)
            {
                return Closed;
            }

            try
            {
                Socket socket = client.Client;
                byte[] buffer = new byte[1024];
                while (socket.Available > 0)
                {
                    socket.Receive(buffer);
                }

                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                stream.Flush();
                return Success;
            }
            catch (Exception)
            {
                DropClient();
                return CommunicationError;
            }
        }

        // Reads one reply: waits for the first bytes, then keeps reading while more follow within
        // ReplyGapMs. Call with sync held.
        private int ReadReply(out byte[] reply)
        {
            reply = null;
            try
            {
                Socket socket = client.Client;
                if (!socket.Poll(ReplyTimeoutMs * 1000, SelectMode.SelectRead))
                {
                    return Timeout;
                }

                MemoryStream received = new MemoryStream();
                byte[] buffer = new byte[1024];
                bool peerClosed = false;
                while (true)
                {
                    int count = socket.Receive(buffer);
                    if (count == 0)
                    {
                        peerClosed = true;
                        break;
                    }
                    received.Write(buffer, 0, count);
                    if (!socket.Poll(ReplyGapMs * 1000, SelectMode.SelectRead))
                    {
                        break;
                    }
                }

                if (peerClosed)
                {
                    DropClient();
                }
                if (received.Length == 0)
                {
                    return Closed;
                }

                reply = received.ToArray();
                return Success;
            }
            catch (Exception)
            {
                DropClient();
                return CommunicationError;
            }
        }

        // Closes the current socket and puts a fresh, unconnected client in its place.
        private void DropClient()
        {
            try
            {
                client.Close();
            }
            catch (Exception)
            {
            }
            client = new System.Net.Sockets.TcpClient();
        }
    }
}
