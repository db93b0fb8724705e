// Stand-in for SQL Server: reads an RPC request (procedure, then typed parameters) as SqlClient
// sends it for a command with parameters.
using System;
using System.Text;

namespace SqlServer
{
    public sealed class RpcReader
    {
        readonly byte[] data;
        int at;

        public RpcReader(byte[] data, int at)
        {
            this.data = data;
            this.at = at;
        }

        public bool More { get { return at < data.Length && data[at] != 0xFF && data[at] != 0x80; } }

        byte Byte() { return data[at++]; }

        ushort UInt16() { at += 2; return BitConverter.ToUInt16(data, at - 2); }

        string Unicode(int chars)
        {
            at += chars * 2;
            return Encoding.Unicode.GetString(data, at - chars * 2, chars * 2);
        }

        byte[] Bytes(int count)
        {
            at += count;
            return data.AsSpan(at - count, count).ToArray();
        }

        public string Procedure()
        {
            ushort length = UInt16();
            string name = length != 0xFFFF ? Unicode(length) : null;
            if (name == null)
            {
                ushort id = UInt16();
                name = id == 10 ? "sp_executesql" : "procedure " + id;
            }
            UInt16(); // option flags
            return name;
        }

        /// <summary>One parameter: its name, and its value (null for NULL) as SQLite takes it.</summary>
        public string Parameter(out object value)
        {
            string name = Unicode(Byte());
            Byte(); // status flags
            byte type = Byte();
            // Only integer, bit, float and (n)varchar parameters are read; any other type, such as
            // a date or decimal, throws, whereas SQL Server accepts them.
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                {
                    Byte();
                    byte length = Byte();
                    byte[] bytes = Bytes(length);
                    if (length == 0) value = null;
                    else if (type == 0x6D) value = length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                    else if (length == 1) value = (long)bytes[0];
                    else if (length == 2) value = (long)BitConverter.ToInt16(bytes, 0);
                    else if (length == 4) value = (long)BitConverter.ToInt32(bytes, 0);
                    else value = BitConverter.ToInt64(bytes, 0);
                    return name;
                }
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                {
                    ushort max = UInt16();
                    Bytes(5); // collation
                    byte[] bytes = max == 0xFFFF ? PartiallyLengthPrefixed() : Short();
                    // VARCHAR bytes are read as Latin1 whatever the collation says, whereas SQL
                    // Server decodes them by the collation's code page.
                    Encoding encoding = type == 0xE7 ? Encoding.Unicode : Encoding.Latin1;
                    value = bytes == null ? null : encoding.GetString(bytes);
                    return name;
                }
                default:
                    throw new NotSupportedException("parameter " + name + ": TDS type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        byte[] Short()
        {
            ushort length = UInt16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        byte[] PartiallyLengthPrefixed()
        {
            ulong total = BitConverter.ToUInt64(data, at);
            at += 8;
            if (total == ulong.MaxValue) return null;
            var value = new System.IO.MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(data, at)) != 0;)
            {
                at += 4;
                value.Write(Bytes(chunk), 0, chunk);
            }
            at += 4;
            return value.ToArray();
        }
    }
}
