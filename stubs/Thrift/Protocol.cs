// Stand-in for the old synchronous Thrift C# runtime (see Thrift.cs): the protocol types, and the
// binary protocol that a Thrift client in any language speaks by default.
using System;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
    public interface TBase
    {
        void Read(TProtocol iprot);

        void Write(TProtocol oprot);
    }

    public enum TType : byte
    {
        Stop = 0,
        Void = 1,
        Bool = 2,
        Byte = 3,
        Double = 4,
        I16 = 6,
        I32 = 8,
        I64 = 10,
        String = 11,
        Struct = 12,
        Map = 13,
        Set = 14,
        List = 15
    }

    /// <summary>
    /// Thrift also defines Oneway as 4; this stub lacks it, so reading such a header gives an
    /// undefined TMessageType value.
    /// </summary>
    public enum TMessageType
    {
        Call = 1,
        Reply = 2,
        Exception = 3
    }

    public struct TMessage
    {
        public TMessage(string name, TMessageType type, int seqid)
        {
            Name = name;
            Type = type;
            SeqID = seqid;
        }

        public string Name { get; set; }

        public TMessageType Type { get; set; }

        public int SeqID { get; set; }
    }

    public struct TStruct
    {
        public TStruct(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public struct TField
    {
        public string Name { get; set; }

        public TType Type { get; set; }

        public short ID { get; set; }
    }

    public struct TList
    {
        public TList(TType elementType, int count)
        {
            ElementType = elementType;
            Count = count;
        }

        public TType ElementType { get; set; }

        public int Count { get; set; }
    }

    public struct TSet
    {
        public TSet(TType elementType, int count)
        {
            ElementType = elementType;
            Count = count;
        }

        public TType ElementType { get; set; }

        public int Count { get; set; }
    }

    public struct TMap
    {
        public TMap(TType keyType, TType valueType, int count)
        {
            KeyType = keyType;
            ValueType = valueType;
            Count = count;
        }

        public TType KeyType { get; set; }

        public TType ValueType { get; set; }

        public int Count { get; set; }
    }

    public class TProtocolException : TException
    {
        /// <summary>
        /// Only four error codes are defined here; Thrift also has UNKNOWN, SIZE_LIMIT and
        /// NOT_IMPLEMENTED at 0, 3 and 5.
        /// </summary>
        public const int INVALID_DATA = 1;
        public const int NEGATIVE_SIZE = 2;
        public const int BAD_VERSION = 4;
        public const int DEPTH_LIMIT = 6;

        public TProtocolException(int type) : this(type, "Thrift protocol error " + type)
        {
        }

        public TProtocolException(int type, string message) : base(message)
        {
            Type = type;
        }

        public int Type { get; private set; }
    }

    public abstract class TProtocol : IDisposable
    {
        private const int RecursionLimit = 64;
        private int _recursionDepth;

        protected TProtocol(TTransport transport)
        {
            Transport = transport;
        }

        public TTransport Transport { get; private set; }

        public void IncrementRecursionDepth()
        {
            if (++_recursionDepth > RecursionLimit)
            {
                throw new TProtocolException(TProtocolException.DEPTH_LIMIT, "Depth limit exceeded");
            }
        }

        public void DecrementRecursionDepth()
        {
            --_recursionDepth;
        }

        public void Dispose()
        {
            Transport.Dispose();
        }

        /// <summary>
        /// Only these writers are declared; Thrift's TProtocol also has WriteBool, WriteByte,
        /// WriteI16, WriteI64, WriteDouble, WriteBinary and WriteSetBegin and WriteSetEnd.
        /// </summary>
        public abstract void WriteMessageBegin(TMessage message);
        public abstract void WriteMessageEnd();
        public abstract void WriteStructBegin(TStruct struc);
        public abstract void WriteStructEnd();
        public abstract void WriteFieldBegin(TField field);
        public abstract void WriteFieldEnd();
        public abstract void WriteFieldStop();
        public abstract void WriteListBegin(TList list);
        public abstract void WriteListEnd();
        public abstract void WriteMapBegin(TMap map);
        public abstract void WriteMapEnd();
        public abstract void WriteI32(int i32);
        public abstract void WriteString(string s);

        public abstract TMessage ReadMessageBegin();
        public abstract void ReadMessageEnd();
        public abstract TStruct ReadStructBegin();
        public abstract void ReadStructEnd();
        public abstract TField ReadFieldBegin();
        public abstract void ReadFieldEnd();
        public abstract TList ReadListBegin();
        public abstract void ReadListEnd();
        public abstract TSet ReadSetBegin();
        public abstract void ReadSetEnd();
        public abstract TMap ReadMapBegin();
        public abstract void ReadMapEnd();
        public abstract bool ReadBool();
        public abstract sbyte ReadByte();
        public abstract short ReadI16();
        public abstract int ReadI32();
        public abstract long ReadI64();
        public abstract double ReadDouble();
        public abstract byte[] ReadBinary();

        public virtual string ReadString()
        {
            return Encoding.UTF8.GetString(ReadBinary());
        }
    }

    /// <summary>
    /// Thrift's binary protocol: big-endian numbers, strict message headers.
    /// </summary>
    public class TBinaryProtocol : TProtocol
    {
        private const uint Version1 = 0x80010000;
        private const uint VersionMask = 0xffff0000;

        private readonly byte[] _buffer = new byte[8];

        /// <summary>
        /// Thrift's constructor also takes strictRead and strictWrite flags; this one takes none
        /// and writes the versioned header unconditionally.
        /// </summary>
        public TBinaryProtocol(TTransport transport) : base(transport)
        {
        }

        public override void WriteMessageBegin(TMessage message)
        {
            WriteI32(unchecked((int)(Version1 | (uint)message.Type)));
            WriteString(message.Name);
            WriteI32(message.SeqID);
        }

        public override void WriteMessageEnd()
        {
        }

        public override void WriteStructBegin(TStruct struc)
        {
        }

        public override void WriteStructEnd()
        {
        }

        public override void WriteFieldBegin(TField field)
        {
            WriteByte((byte)field.Type);
            WriteI16(field.ID);
        }

        public override void WriteFieldEnd()
        {
        }

        public override void WriteFieldStop()
        {
            WriteByte((byte)TType.Stop);
        }

        public override void WriteListBegin(TList list)
        {
            WriteByte((byte)list.ElementType);
            WriteI32(list.Count);
        }

        public override void WriteListEnd()
        {
        }

        public override void WriteMapBegin(TMap map)
        {
            WriteByte((byte)map.KeyType);
            WriteByte((byte)map.ValueType);
            WriteI32(map.Count);
        }

        public override void WriteMapEnd()
        {
        }

        public override void WriteI32(int i32)
        {
            WriteBigEndian(i32, 4);
        }

        public override void WriteString(string s)
        {
            // A null string is written as empty here, whereas Thrift passes it to
            // Encoding.UTF8.GetBytes, which throws ArgumentNullException.
            byte[] bytes = Encoding.UTF8.GetBytes(s ?? string.Empty);
            WriteI32(bytes.Length);
            Transport.Write(bytes, 0, bytes.Length);
        }

        public override TMessage ReadMessageBegin()
        {
            int header = ReadI32();
            // The stub insists on the versioned header; Thrift's TBinaryProtocol, with strictRead
            // off by default, also accepts an older unversioned header whose first word is the
            // name length.
            if (((uint)header & VersionMask) != Version1)
            {
                throw new TProtocolException(TProtocolException.BAD_VERSION, "Missing version in ReadMessageBegin");
            }
            string name = ReadString();
            return new TMessage(name, (TMessageType)(header & 0xff), ReadI32());
        }

        public override void ReadMessageEnd()
        {
        }

        public override TStruct ReadStructBegin()
        {
            return new TStruct(string.Empty);
        }

        public override void ReadStructEnd()
        {
        }

        public override TField ReadFieldBegin()
        {
            var field = new TField { Type = (TType)ReadByte() };
            if (field.Type != TType.Stop)
            {
                field.ID = ReadI16();
            }
            return field;
        }

        public override void ReadFieldEnd()
        {
        }

        public override TList ReadListBegin()
        {
            TType elementType = (TType)ReadByte();
            return new TList(elementType, ReadSize());
        }

        public override void ReadListEnd()
        {
        }

        public override TSet ReadSetBegin()
        {
            TType elementType = (TType)ReadByte();
            return new TSet(elementType, ReadSize());
        }

        public override void ReadSetEnd()
        {
        }

        public override TMap ReadMapBegin()
        {
            TType keyType = (TType)ReadByte();
            TType valueType = (TType)ReadByte();
            return new TMap(keyType, valueType, ReadSize());
        }

        public override void ReadMapEnd()
        {
        }

        public override bool ReadBool()
        {
            return ReadByte() == 1;
        }

        public override sbyte ReadByte()
        {
            return (sbyte)ReadBigEndian(1);
        }

        public override short ReadI16()
        {
            return (short)ReadBigEndian(2);
        }

        public override int ReadI32()
        {
            return (int)ReadBigEndian(4);
        }

        public override long ReadI64()
        {
            return ReadBigEndian(8);
        }

        public override double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadI64());
        }

        public override byte[] ReadBinary()
        {
            var bytes = new byte[ReadSize()];
            Transport.ReadAll(bytes, 0, bytes.Length);
            return bytes;
        }

        private void WriteByte(byte b)
        {
            WriteBigEndian(b, 1);
        }

        private void WriteI16(short i16)
        {
            WriteBigEndian(i16, 2);
        }

        private void WriteBigEndian(long value, int length)
        {
            for (int i = 0; i < length; i++)
            {
                _buffer[i] = (byte)(value >> (8 * (length - 1 - i)));
            }
            Transport.Write(_buffer, 0, length);
        }

        private long ReadBigEndian(int length)
        {
            Transport.ReadAll(_buffer, 0, length);
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | _buffer[i];
            }
            // Sign-extends the value read from fewer than eight bytes.
            int shift = 64 - 8 * length;
            return (value << shift) >> shift;
        }

        private int ReadSize()
        {
            int size = ReadI32();
            if (size < 0)
            {
                throw new TProtocolException(TProtocolException.NEGATIVE_SIZE, "Negative size: " + size);
            }
            return size;
        }
    }

    public static class TProtocolUtil
    {
        public static void Skip(TProtocol prot, TType type)
        {
            prot.IncrementRecursionDepth();
            try
            {
                switch (type)
                {
                    case TType.Bool:
                        prot.ReadBool();
                        break;
                    case TType.Byte:
                        prot.ReadByte();
                        break;
                    case TType.I16:
                        prot.ReadI16();
                        break;
                    case TType.I32:
                        prot.ReadI32();
                        break;
                    case TType.I64:
                        prot.ReadI64();
                        break;
                    case TType.Double:
                        prot.ReadDouble();
                        break;
                    case TType.String:
                        prot.ReadBinary();
                        break;
                    case TType.Struct:
                        prot.ReadStructBegin();
                        while (true)
                        {
                            TField field = prot.ReadFieldBegin();
                            if (field.Type == TType.Stop)
                            {
                                break;
                            }
                            Skip(prot, field.Type);
                            prot.ReadFieldEnd();
                        }
                        prot.ReadStructEnd();
                        break;
                    case TType.Map:
                        TMap map = prot.ReadMapBegin();
                        for (int i = 0; i < map.Count; i++)
                        {
                            Skip(prot, map.KeyType);
                            Skip(prot, map.ValueType);
                        }
                        prot.ReadMapEnd();
                        break;
                    case TType.Set:
                        TSet set = prot.ReadSetBegin();
                        for (int i = 0; i < set.Count; i++)
                        {
                            Skip(prot, set.ElementType);
                        }
                        prot.ReadSetEnd();
                        break;
                    case TType.List:
                        TList list = prot.ReadListBegin();
                        for (int i = 0; i < list.Count; i++)
                        {
                            Skip(prot, list.ElementType);
                        }
                        prot.ReadListEnd();
                        break;
                    default:
                        throw new TProtocolException(TProtocolException.INVALID_DATA, "Unknown type " + type);
                }
            }
            finally
            {
                prot.DecrementRecursionDepth();
            }
        }
    }
}
