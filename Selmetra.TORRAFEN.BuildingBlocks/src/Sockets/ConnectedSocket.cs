/*
 * Wraps a blocking TCP socket. The constructor connects at once and throws if the connection
 * fails. Reads and writes go straight to Socket.Receive and Socket.Send, and Dispose shuts both
 * directions down before closing.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Selmetra.TORRAFEN.BuildingBlocks.Sockets
{
    /// <summary>
    /// A TCP connection to a host, opened when it is created.
    /// </summary>
    public class ConnectedSocket : IDisposable
    {
        private readonly Socket socket;

        public ConnectedSocket(string host, int port)
        {
            // InterNetwork is IPv4 only, so the host has to resolve to an IPv4 address.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(host, port);
        }

        public bool Connected => socket.Connected;

        public int BytesToRead => socket.Available;

        public bool AnythingToReceive => socket.Available > 0;

        public int Read(byte[] buffer, int offset, int count)
        {
            // This blocks until at least one byte is there, and returns 0 once the peer has closed
            // the connection.
            return socket.Receive(buffer, offset, count, SocketFlags.None);
        }

        /// <summary>
        /// Reads count bytes at the most, as text.
        /// </summary>
        public string Receive(int count)
        {
            var buffer = new byte[count];
            // ASCII decoding turns any byte above 127 into '?'.
            return Encoding.ASCII.GetString(buffer, 0, Read(buffer, 0, count));
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            socket.Send(buffer, offset, count, SocketFlags.None);
        }

        public void Dispose()
        {
            // Shutdown is only called on a connected socket, because it throws on an unconnected
            // one.
            if (socket.Connected)
                socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }
    }
}
