/*
 * Plays a unit on TCP port 2603 at a given address, with one background thread accepting
 * connections and one background thread per connection. Each connection reads request frames, a
 * 10-byte header with the data length at offset 4 followed by the data and two more bytes. It
 * writes back the pieces the test's callback returns for that header, pausing 100 ms after each
 * piece.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DALRIVIO.LibCom;

namespace Tests
{
    // A unit on TCP port 2603 that answers each request as the test scripts it, in pieces with
    // pauses between them: for what the stand-in does not do (split replies, noise, going away).
    class Peer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public Peer(string address, Func<byte[], byte[][]> answer)
        {
            listener = new TcpListener(IPAddress.Parse(address), 2603);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    Background(() => Serve(client.GetStream(), answer));
                }
            });
        }

        // the answer frame to a request header: header of the request, the data after it
        public static byte[] Frame(byte[] request, byte[] data)
        {
            // Bytes 0 to 3 and byte 7 come from the request, bytes 4 and 5 carry the data length
            // big-endian, byte 6 stays zero, and bytes 8 and 9 hold the CRC of bytes 0 to 7.
            byte[] frame = new byte[10 + data.Length];
            Array.Copy(request, frame, 4);
            Endian.BE.Write16(frame, 4, (ushort)data.Length);
            frame[7] = request[7];
            Endian.BE.Write16(frame, 8, CRC.CRC16(frame, 8));
            data.CopyTo(frame, 10);
            return frame;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
                clients.ForEach(c => c.Close());
        }

        private static void Serve(NetworkStream stream, Func<byte[], byte[][]> answer)
        {
            byte[] header = new byte[10];
            while (Fill(stream, header))
            {
                int length = Endian.BE.Read16(header, 4);
                // The callback sees only the header; the request's data is read and dropped, and a
                // request without data has nothing after its header.
                Fill(stream, new byte[length > 0 ? length + 2 : 0]);
                foreach (byte[] piece in answer(header))
                {
                    stream.Write(piece, 0, piece.Length);
                    Thread.Sleep(100);
                }
            }
        }

        private static bool Fill(NetworkStream stream, byte[] buffer)
        {
            int n, count = 0;
            while (count < buffer.Length && (n = stream.Read(buffer, count, buffer.Length - count)) > 0)
                count += n;
            // Returns true only when the buffer filled before the stream ended; a zero-length
            // buffer counts as filled at once.
            return count == buffer.Length;
        }

        private static void Background(ThreadStart loop)
        {
            // Exceptions, such as AcceptTcpClient failing once Dispose stops the listener, end the
            // thread quietly.
            new Thread(() => { try { loop(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }
    }
}
