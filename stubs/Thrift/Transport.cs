// Stand-in for the old synchronous Thrift C# runtime (see Thrift.cs): socket transports over
// .NET's own sockets.
using System;
using System.IO;
using System.Net.Sockets;

namespace Thrift.Transport
{
    public class TTransportException : TException
    {
        /// <summary>
        /// Carries only a message in this stub, unlike the Thrift C# runtime, whose
        /// TTransportException also holds an ExceptionType such as NotOpen or EndOfFile; so here a
        /// peer that closed during ReadAll and a socket that is not open can be told apart only by
        /// the message text.
        /// </summary>
        public TTransportException(string message) : base(message)
        {
        }
    }

    public abstract class TTransport : IDisposable
    {
        public abstract int Read(byte[] buffer, int offset, int length);

        public abstract void Write(byte[] buffer, int offset, int length);

        public abstract void Flush();

        public abstract void Close();

        /// <summary>
        /// Reads exactly length bytes; a peer that closes first ends the read with an exception.
        /// </summary>
        public void ReadAll(byte[] buffer, int offset, int length)
        {
            int read = 0;
            while (read < length)
            {
                int count = Read(buffer, offset + read, length - read);
                if (count <= 0)
                {
                    throw new TTransportException("Cannot read, remote side has closed");
                }
                read += count;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A TCP connection: opened to a host and port by a client, or handed over by TServerSocket.
    /// </summary>
    public class TSocket : TTransport
    {
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;
        private Stream _input;
        private BufferedStream _output;

        public TSocket(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public TSocket(TcpClient client)
        {
            Attach(client);
        }

        public void Open()
        {
            var client = new TcpClient();
            client.Connect(_host, _port);
            Attach(client);
        }

        public override int Read(byte[] buffer, int offset, int length)
        {
            return Stream().Read(buffer, offset, length);
        }

        public override void Write(byte[] buffer, int offset, int length)
        {
            Stream();
            _output.Write(buffer, offset, length);
        }

        public override void Flush()
        {
            Stream();
            _output.Flush();
        }

        public override void Close()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private void Attach(TcpClient client)
        {
            _client = client;
            _input = client.GetStream();
            _output = new BufferedStream(_input);
        }

        private Stream Stream()
        {
            if (_client == null)
            {
                throw new TTransportException("The socket is not open");
            }
            return _input;
        }
    }

    public abstract class TServerTransport
    {
        public abstract void Listen();

        public abstract TTransport Accept();

        public abstract void Close();
    }

    public class TServerSocket : TServerTransport
    {
        private readonly TcpListener _listener;
        private readonly int _clientTimeout;

        public TServerSocket(TcpListener listener, int clientTimeout)
        {
            _listener = listener;
            _clientTimeout = clientTimeout;
        }

        public override void Listen()
        {
            _listener.Start();
        }

        public override TTransport Accept()
        {
            TcpClient client = _listener.AcceptTcpClient();
            client.ReceiveTimeout = _clientTimeout;
            client.SendTimeout = _clientTimeout;
            return new TSocket(client);
        }

        public override void Close()
        {
            _listener.Stop();
        }
    }
}
