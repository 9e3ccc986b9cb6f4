// Stand-in for the old synchronous Thrift C# runtime (see Thrift.cs): a server with one thread
// for each client.
using System;
using System.Net.Sockets;
using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    public abstract class TServer
    {
        protected TServer(TProcessor processor, TServerTransport serverTransport)
        {
            Processor = processor;
            ServerTransport = serverTransport;
        }

        protected TProcessor Processor { get; private set; }

        protected TServerTransport ServerTransport { get; private set; }

        public abstract void Serve();

        public abstract void Stop();
    }

    public class TThreadedServer : TServer
    {
        private volatile bool _stopped;

        public TThreadedServer(TProcessor processor, TServerTransport serverTransport)
            : base(processor, serverTransport)
        {
        }

        /// <summary>
        /// Accepts clients until Stop is called.
        /// </summary>
        public override void Serve()
        {
            ServerTransport.Listen();
            while (!_stopped)
            {
                TTransport client;
                try
                {
                    client = ServerTransport.Accept();
                }
                catch (SocketException)
                {
                    // Stop closes the listener, which ends a pending Accept.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    continue;
                }
                new Thread(() => ServeClient(client)) { IsBackground = true }.Start();
            }
        }

        public override void Stop()
        {
            _stopped = true;
            ServerTransport.Close();
        }

        /// <summary>
        /// Serves one client until it closes or a call fails; either ends only this connection.
        /// </summary>
        private void ServeClient(TTransport client)
        {
            using (var protocol = new TBinaryProtocol(client))
            {
                try
                {
                    while (!_stopped && Processor.Process(protocol, protocol))
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
