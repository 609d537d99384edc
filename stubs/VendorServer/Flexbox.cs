// Stand-in for the Flexbox key locker device: a TCP listener on 127.0.0.1:FLEXBOX_PORT that
// answers the lock controllers' frames as the kiosk's KeyboxConnector sends them. It is a
// stand-in, not the device. Frames: request STX, address, task, ETX, checksum (task 48 status,
// 49 open); status reply STX, address, 53, lock bits, used bits, ETX, checksum. The checksum is
// the sum of the earlier bytes modulo 256. Controller c (0-based) has address 16*c; its lock at
// position p (0-7) has address 16*c+p. Bit p set means locked / used. Opening a lock clears both
// of its bits (door open, key taken). A request to a controller or lock that does not exist gets
// no reply. Opens are logged to flexbox.log, with the 1-based cluster and box number.
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace VendorServer
{
    public sealed class FlexboxDevice : BackgroundService
    {
        private const byte Stx = 2;
        private const byte Etx = 3;
        private const byte StatusRequest = 48;
        private const byte OpenRequest = 49;
        private const byte StatusReply = 53;

        private readonly byte[] lockBits;
        private readonly byte[] usedBits;

        public FlexboxDevice()
        {
            lockBits = new byte[Settings.FlexboxClusters];
            usedBits = new byte[Settings.FlexboxClusters];
            Array.Fill(lockBits, (byte)0xFF);
            Array.Fill(usedBits, (byte)0xFF);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Settings.FlexboxPort);
            listener.Start();
            Log.Write("flexbox.log", "LISTEN port=" + Settings.FlexboxPort.ToString(CultureInfo.InvariantCulture)
                + " clusters=" + Settings.FlexboxClusters.ToString(CultureInfo.InvariantCulture));
            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync(stoppingToken);
                    _ = Task.Run(() => Serve(client, stoppingToken));
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                listener.Stop();
            }
        }

        private async Task Serve(TcpClient client, CancellationToken stoppingToken)
        {
            string remote = client.Client.RemoteEndPoint?.ToString();
            Log.Write("flexbox.log", "CONNECT " + remote);
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[256];
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, stoppingToken)) > 0)
                    {
                        pending.AddRange(buffer.Take(read));
                        byte[] reply;
                        while ((reply = NextFrame(pending)) != null)
                        {
                            if (reply.Length > 0)
                            {
                                await stream.WriteAsync(reply, 0, reply.Length, stoppingToken);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is OperationCanceledException)
            {
            }
            Log.Write("flexbox.log", "DISCONNECT " + remote);
        }

        /// <summary>
        /// Takes the next whole frame off the buffer and acts on it. Returns the reply (empty when
        /// there is none), or null when no whole frame is left. Bytes that do not start a valid
        /// frame are skipped one at a time.
        /// </summary>
        private byte[] NextFrame(List<byte> pending)
        {
            while (pending.Count > 0)
            {
                if (pending[0] != Stx)
                {
                    pending.RemoveAt(0);
                    continue;
                }
                if (pending.Count < 5)
                {
                    return null;
                }
                byte[] frame = pending.GetRange(0, 5).ToArray();
                if (frame[3] != Etx || frame[4] != Checksum(frame, 4))
                {
                    Log.Write("flexbox.log", "BAD-FRAME " + string.Join("-", frame));
                    pending.RemoveAt(0);
                    continue;
                }
                pending.RemoveRange(0, 5);
                return Handle(frame[1], frame[2]);
            }
            return null;
        }

        private byte[] Handle(byte address, byte task)
        {
            int cluster = address / 16;
            int position = address % 16;
            if (task == StatusRequest)
            {
                // Only a controller that exists answers; the others stay silent.
                if (position != 0 || cluster >= Settings.FlexboxClusters)
                {
                    Log.Write("flexbox.log", "STATUS-NO-CONTROLLER address=" + address.ToString(CultureInfo.InvariantCulture));
                    return Array.Empty<byte>();
                }
                byte[] reply = new byte[7];
                lock (lockBits)
                {
                    reply[0] = Stx;
                    reply[1] = address;
                    reply[2] = StatusReply;
                    reply[3] = lockBits[cluster];
                    reply[4] = usedBits[cluster];
                    reply[5] = Etx;
                }
                reply[6] = Checksum(reply, 6);
                return reply;
            }
            if (task == OpenRequest)
            {
                if (position > 7 || cluster >= Settings.FlexboxClusters)
                {
                    Log.Write("flexbox.log", "OPEN-NO-LOCK address=" + address.ToString(CultureInfo.InvariantCulture));
                    return Array.Empty<byte>();
                }
                lock (lockBits)
                {
                    lockBits[cluster] &= (byte)~(1 << position);
                    usedBits[cluster] &= (byte)~(1 << position);
                }
                Log.Write("flexbox.log", "OPEN address=" + address.ToString(CultureInfo.InvariantCulture)
                    + " cluster=" + (cluster + 1).ToString(CultureInfo.InvariantCulture)
                    + " position=" + position.ToString(CultureInfo.InvariantCulture)
                    + " box=" + (cluster * 8 + position + 1).ToString(CultureInfo.InvariantCulture));
                return Array.Empty<byte>();
            }
            Log.Write("flexbox.log", "UNKNOWN-TASK address=" + address.ToString(CultureInfo.InvariantCulture) + " task=" + task.ToString(CultureInfo.InvariantCulture));
            return Array.Empty<byte>();
        }

        private static byte Checksum(byte[] frame, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += frame[i];
            }
            return (byte)(sum % 256);
        }
    }
}
