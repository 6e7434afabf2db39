// Stand-in for ORiN2.CAO.Provider.Utility's VariantDeserializer and VariantDeserializerEx (part of
// the CAO SDK, which cannot be had here). It is this project's own binary value encoding, used by
// the socket protocol and the DB backup files: a type tag byte, then the value. An array is the
// tag 0x80 | element tag, the rank, each length, then the elements (full values for object[]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ORiN2.CAO.Provider.Utility
{
    public static class VariantDeserializer
    {
        public static void Serialize(Stream stream, object value)
        {
            VariantWriter.Serialize(stream, value, false);
        }

        public static object Deserialize(Stream stream)
        {
            return new VariantReader(stream, false).Read();
        }
    }

    /// <summary>
    /// The same encoding, also for multi-dimensional arrays.
    /// </summary>
    public static class VariantDeserializerEx
    {
        public static void Serialize(Stream stream, object value)
        {
            VariantWriter.Serialize(stream, value, true);
        }

        public static object Deserialize(Stream stream)
        {
            return new VariantReader(stream, true).Read();
        }
    }

    internal static class VariantTypes
    {
        public const byte Null = 0, DBNull = 1, Array = 0x80;

        /// <summary>The tag of each type is its index plus 2.</summary>
        public static readonly Type[] List = {
            typeof(bool), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(byte),
            typeof(ushort), typeof(uint), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
            typeof(DateTime), typeof(string), typeof(object)
        };

        public static byte TagOf(Type type)
        {
            int index = System.Array.IndexOf(List, type);
            if (index < 0)
            {
                throw new NotSupportedException("Unsupported type: " + type);
            }
            return (byte)(index + 2);
        }

        public static Type TypeOf(int tag)
        {
            if (tag < 2 || tag - 2 >= List.Length)
            {
                throw new InvalidDataException("Unknown type tag: " + tag);
            }
            return List[tag - 2];
        }
    }

    internal class VariantWriter
    {
        private readonly BinaryWriter _writer;
        private readonly bool _multiRank;

        private VariantWriter(Stream stream, bool multiRank)
        {
            _writer = new BinaryWriter(stream, Encoding.UTF8, true);
            _multiRank = multiRank;
        }

        /// <summary>
        /// Encodes the value in memory and writes it to the stream at once: one write on a
        /// socket, and nothing written when the value cannot be encoded.
        /// </summary>
        public static void Serialize(Stream stream, object value, bool multiRank)
        {
            var buffer = new MemoryStream();
            new VariantWriter(buffer, multiRank).Write(value);
            buffer.WriteTo(stream);
        }

        public void Write(object value)
        {
            if (value == null)
            {
                _writer.Write(VariantTypes.Null);
            }
            else if (value is DBNull)
            {
                _writer.Write(VariantTypes.DBNull);
            }
            else if (value is Array)
            {
                WriteArray((Array)value);
            }
            else if (!(value is string) && value is IList)
            {
                var listType = value.GetType().GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>));
                if (listType == null)
                {
                    throw new NotSupportedException("Unsupported type: " + value.GetType());
                }
                var array = Array.CreateInstance(listType.GetGenericArguments()[0], ((IList)value).Count);
                ((IList)value).CopyTo(array, 0);
                WriteArray(array);
            }
            else
            {
                byte tag = VariantTypes.TagOf(value.GetType());
                _writer.Write(tag);
                WriteScalar(tag, value);
            }
        }

        private void WriteArray(Array array)
        {
            if (array.Rank != 1 && !_multiRank)
            {
                throw new NotSupportedException("Multi-dimensional arrays need VariantDeserializerEx.");
            }
            byte tag = VariantTypes.TagOf(array.GetType().GetElementType());
            _writer.Write((byte)(VariantTypes.Array | tag));
            _writer.Write((byte)array.Rank);
            for (int i = 0; i < array.Rank; i++)
            {
                _writer.Write(array.GetLength(i));
            }
            // Elements go in row-major order, as the array enumerates them.
            foreach (var element in array)
            {
                if (tag == VariantTypes.TagOf(typeof(object)))
                {
                    Write(element);
                }
                else
                {
                    WriteScalar(tag, element);
                }
            }
        }

        private void WriteScalar(byte tag, object value)
        {
            switch (Type.GetTypeCode(VariantTypes.TypeOf(tag)))
            {
                case TypeCode.Boolean: _writer.Write((bool)value); break;
                case TypeCode.SByte: _writer.Write((sbyte)value); break;
                case TypeCode.Int16: _writer.Write((short)value); break;
                case TypeCode.Int32: _writer.Write((int)value); break;
                case TypeCode.Int64: _writer.Write((long)value); break;
                case TypeCode.Byte: _writer.Write((byte)value); break;
                case TypeCode.UInt16: _writer.Write((ushort)value); break;
                case TypeCode.UInt32: _writer.Write((uint)value); break;
                case TypeCode.UInt64: _writer.Write((ulong)value); break;
                case TypeCode.Single: _writer.Write((float)value); break;
                case TypeCode.Double: _writer.Write((double)value); break;
                case TypeCode.Decimal: _writer.Write((decimal)value); break;
                case TypeCode.DateTime: _writer.Write(((DateTime)value).ToBinary()); break;
                case TypeCode.String:
                    // A null string inside a string[] is written as length -1.
                    if (value == null)
                    {
                        _writer.Write(-1);
                    }
                    else
                    {
                        var bytes = Encoding.UTF8.GetBytes((string)value);
                        _writer.Write(bytes.Length);
                        _writer.Write(bytes);
                    }
                    break;
            }
        }
    }

    internal class VariantReader
    {
        private readonly BinaryReader _reader;
        private readonly bool _multiRank;

        public VariantReader(Stream stream, bool multiRank)
        {
            _reader = new BinaryReader(stream, Encoding.UTF8, true);
            _multiRank = multiRank;
        }

        public object Read()
        {
            byte tag = _reader.ReadByte();
            if (tag == VariantTypes.Null)
            {
                return null;
            }
            if (tag == VariantTypes.DBNull)
            {
                return DBNull.Value;
            }
            if ((tag & VariantTypes.Array) != 0)
            {
                return ReadArray((byte)(tag & ~VariantTypes.Array));
            }
            return ReadScalar(tag);
        }

        private Array ReadArray(byte tag)
        {
            int rank = _reader.ReadByte();
            if (rank != 1 && !_multiRank)
            {
                throw new InvalidDataException("Multi-dimensional arrays need VariantDeserializerEx.");
            }
            var lengths = new int[rank];
            for (int i = 0; i < rank; i++)
            {
                lengths[i] = _reader.ReadInt32();
            }
            var array = Array.CreateInstance(VariantTypes.TypeOf(tag), lengths);
            var index = new int[rank];
            for (int n = 0; n < array.Length; n++)
            {
                array.SetValue(tag == VariantTypes.TagOf(typeof(object)) ? Read() : ReadScalar(tag), index);
                for (int d = rank - 1; d >= 0 && ++index[d] == lengths[d]; d--)
                {
                    index[d] = 0;
                }
            }
            return array;
        }

        private object ReadScalar(byte tag)
        {
            switch (Type.GetTypeCode(VariantTypes.TypeOf(tag)))
            {
                case TypeCode.Boolean: return _reader.ReadBoolean();
                case TypeCode.SByte: return _reader.ReadSByte();
                case TypeCode.Int16: return _reader.ReadInt16();
                case TypeCode.Int32: return _reader.ReadInt32();
                case TypeCode.Int64: return _reader.ReadInt64();
                case TypeCode.Byte: return _reader.ReadByte();
                case TypeCode.UInt16: return _reader.ReadUInt16();
                case TypeCode.UInt32: return _reader.ReadUInt32();
                case TypeCode.UInt64: return _reader.ReadUInt64();
                case TypeCode.Single: return _reader.ReadSingle();
                case TypeCode.Double: return _reader.ReadDouble();
                case TypeCode.Decimal: return _reader.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(_reader.ReadInt64());
                case TypeCode.String:
                    int length = _reader.ReadInt32();
                    return length < 0 ? null : Encoding.UTF8.GetString(_reader.ReadBytes(length));
                default:
                    throw new InvalidDataException("Unknown type tag: " + tag);
            }
        }
    }
}
