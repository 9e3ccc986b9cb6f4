// Stand-in for the old synchronous Apache Thrift C# runtime, which NuGet does not serve (its one
// Thrift package is asynchronous, with other signatures). Written from the calls of the generated
// code and the server in Synonor.Drademex.Standardize.Standalone: the types and members they
// call, the binary protocol on the wire, socket transports over .NET's own sockets and a threaded
// server.
using System;

namespace Thrift
{
    public interface TProcessor
    {
        bool Process(Protocol.TProtocol iprot, Protocol.TProtocol oprot);
    }

    public class TException : Exception
    {
        public TException()
        {
        }

        public TException(string message) : base(message)
        {
        }
    }

    public class TApplicationException : TException
    {
        public enum ExceptionType
        {
            Unknown,
            UnknownMethod,
            InvalidMessageType,
            WrongMethodName,
            BadSequenceID,
            MissingResult
        }

        public TApplicationException(ExceptionType type, string message) : base(message)
        {
            Type = type;
        }

        public ExceptionType Type { get; private set; }

        public static TApplicationException Read(Protocol.TProtocol iprot)
        {
            string message = null;
            ExceptionType type = ExceptionType.Unknown;
            iprot.ReadStructBegin();
            while (true)
            {
                Protocol.TField field = iprot.ReadFieldBegin();
                if (field.Type == Protocol.TType.Stop)
                {
                    break;
                }
                if (field.ID == 1 && field.Type == Protocol.TType.String)
                {
                    message = iprot.ReadString();
                }
                else if (field.ID == 2 && field.Type == Protocol.TType.I32)
                {
                    type = (ExceptionType)iprot.ReadI32();
                }
                else
                {
                    Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                iprot.ReadFieldEnd();
            }
            iprot.ReadStructEnd();
            return new TApplicationException(type, message);
        }

        public void Write(Protocol.TProtocol oprot)
        {
            oprot.WriteStructBegin(new Protocol.TStruct("TApplicationException"));
            if (!string.IsNullOrEmpty(Message))
            {
                oprot.WriteFieldBegin(new Protocol.TField { Name = "message", Type = Protocol.TType.String, ID = 1 });
                oprot.WriteString(Message);
                oprot.WriteFieldEnd();
            }
            oprot.WriteFieldBegin(new Protocol.TField { Name = "type", Type = Protocol.TType.I32, ID = 2 });
            oprot.WriteI32((int)Type);
            oprot.WriteFieldEnd();
            oprot.WriteFieldStop();
            oprot.WriteStructEnd();
        }
    }
}
