// Stand-in for the engine's transport between programs, written from this project's callers: one TCP
// connection on this machine (a dedicated server listens on the loopback address), non-blocking and polled
// from the player loop (NetworkPump), carrying the frames NetworkWriter makes (a ushort payload length, the
// message type, the payload) as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    internal sealed class TcpLink
    {
        private readonly Socket _socket;
        private readonly List<byte> _outgoing = new List<byte>();
        private byte[] _incoming = new byte[4096];
        private int _incomingCount;
        private bool _connecting;

        internal bool Closed { get; private set; }

        private TcpLink(Socket socket)
        {
            _socket = socket;
            _socket.Blocking = false;
            _socket.NoDelay = true;
        }

        /// <summary>A listening socket on 127.0.0.1 at this port; throws a SocketException when the port is taken.</summary>
        internal static Socket Listen(int port)
        {
            var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
                listener.Listen(16);
                listener.Blocking = false;
                return listener;
            }
            catch
            {
                listener.Dispose();
                throw;
            }
        }

        /// <summary>The next connection waiting on the listener, or null.</summary>
        internal static TcpLink Accept(Socket listener)
        {
            try
            {
                return listener.Poll(0, SelectMode.SelectRead) ? new TcpLink(listener.Accept()) : null;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>Starts connecting to the address ("localhost" is this machine); <see cref="Connected"/> tells how it went.</summary>
        internal static TcpLink Connect(string address, int port)
        {
            var link = new TcpLink(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) { _connecting = true };
            try
            {
                IPAddress ip = address == "localhost" ? IPAddress.Loopback
                    : IPAddress.TryParse(address, out IPAddress parsed) ? parsed
                    : Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                link._socket.Connect(new IPEndPoint(ip, port));
                link._connecting = false;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
            {
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException || e is InvalidOperationException)
            {
                Debug.LogWarning("Could not connect to " + address + ":" + port + ": " + e.Message);
                link.Close();
            }
            return link;
        }

        /// <summary>While connecting: null; then true once connected, false when refused.</summary>
        internal bool? Connected()
        {
            if (Closed) return false;
            if (!_connecting) return true;
            if (!_socket.Poll(0, SelectMode.SelectWrite) && !_socket.Poll(0, SelectMode.SelectError)) return null;
            _connecting = false;
            if ((int)_socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) == 0) return true;
            Close();
            return false;
        }

        internal void Send(byte[] frame)
        {
            _outgoing.AddRange(frame);
            Flush();
        }

        private void Flush()
        {
            if (Closed || _connecting || _outgoing.Count == 0) return;
            int sent = _socket.Send(_outgoing.ToArray(), 0, _outgoing.Count, SocketFlags.None, out SocketError error);
            if (error == SocketError.Success) _outgoing.RemoveRange(0, sent);
            else if (error != SocketError.WouldBlock)
            {
                _outgoing.Clear();
                Close();
            }
        }

        /// <summary>Sends what waits, then puts each whole frame received in the inbox; false once the other end has closed.</summary>
        internal bool Read(Queue<byte[]> inbox)
        {
            Flush();
            while (!Closed)
            {
                if (_incomingCount == _incoming.Length) Array.Resize(ref _incoming, _incoming.Length * 2);
                int read = _socket.Receive(_incoming, _incomingCount, _incoming.Length - _incomingCount, SocketFlags.None, out SocketError error);
                if (error == SocketError.WouldBlock) break;
                if (error != SocketError.Success || read == 0) Close();
                _incomingCount += read;
            }
            int start = 0;
            while (_incomingCount - start >= 4)
            {
                int length = 4 + (_incoming[start] | _incoming[start + 1] << 8);
                if (_incomingCount - start < length) break;
                var frame = new byte[length];
                Buffer.BlockCopy(_incoming, start, frame, 0, length);
                inbox.Enqueue(frame);
                start += length;
            }
            Buffer.BlockCopy(_incoming, start, _incoming, 0, _incomingCount - start);
            _incomingCount -= start;
            return !Closed;
        }

        /// <summary>Sends what it can of what waits, then closes the socket.</summary>
        internal void Close()
        {
            if (Closed) return;
            Flush();
            Closed = true;
            _socket.Close();
        }
    }
}
