// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.SerialComm.SerialCommMgr (the device's built-in serial port).
// The line is a TCP connection on loopback: the environment variable VALLANIX_SERIAL_ADDRESS names host:port (for
// example 127.0.0.1:5091) where a scale program or a test listens, and what it sends is what Read returns. The port
// connects on a Read after Enable, and again after the peer closes. With no address set or nothing listening, Read
// waits out its timeout and returns null, as on an idle line.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Symbol.XamarinEMDK.SerialComm
{
    public class SerialCommMgr : Java.Lang.Object
    {
        /// <summary>
        /// The environment variable that names the line's host:port.
        /// </summary>
        public const string AddressVariable = "VALLANIX_SERIAL_ADDRESS";

        private readonly object _lock = new object();
        private Socket _socket;

        internal SerialCommMgr()
        {
        }

        public SerialCommConfig Config { get; } = new SerialCommConfig();
        public bool IsEnabled { get; private set; }

        public void Enable()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// The bytes that arrive within <paramref name="timeout"/> milliseconds, or null when none do.
        /// </summary>
        public byte[] Read(int timeout)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            Socket socket = Connect();
            try
            {
                if (socket != null && socket.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    var buffer = new byte[1024];
                    int count = socket.Receive(buffer);
                    if (count > 0)
                    {
                        Array.Resize(ref buffer, count);
                        return buffer;
                    }
                    // The peer has closed: the next Read connects again.
                    Drop(socket);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                Drop(socket);
            }
            var left = deadline - DateTime.UtcNow;
            if (left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disables the port and drops the line.
        /// </summary>
        internal void Close()
        {
            IsEnabled = false;
            lock (_lock)
            {
                _socket?.Dispose();
                _socket = null;
            }
        }

        private Socket Connect()
        {
            lock (_lock)
            {
                string address = Environment.GetEnvironmentVariable(AddressVariable);
                if (_socket == null && IsEnabled && !string.IsNullOrEmpty(address))
                {
                    int colon = address.LastIndexOf(':');
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        socket.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
                        _socket = socket;
                    }
                    catch (SocketException)
                    {
                        socket.Dispose();
                    }
                }
                return _socket;
            }
        }

        private void Drop(Socket socket)
        {
            lock (_lock)
            {
                socket?.Dispose();
                if (_socket == socket)
                {
                    _socket = null;
                }
            }
        }
    }
}
