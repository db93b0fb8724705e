// Stand-in for SQL Server: writes the TDS tokens of the server's answers.
using System;
using System.IO;
using System.Text;

namespace SqlServer
{
    public enum ColumnKind { Int, BigInt, Float, NVarChar, NVarCharMax }

    public sealed class TdsWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const ushort CmdSelect = 0xC1;

        /// <summary>SQL_Latin1_General_CP1_CI_AS, the default collation sent at login and with text columns.</summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream body = new MemoryStream();
        readonly BinaryWriter w;

        public TdsWriter()
        {
            w = new BinaryWriter(body, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            w.Flush();
            return body.ToArray();
        }

        void BVarChar(string s)
        {
            w.Write(BVarCharBytes(s));
        }

        static byte[] BVarCharBytes(string s)
        {
            var bytes = new byte[1 + s.Length * 2];
            bytes[0] = (byte)s.Length;
            Encoding.Unicode.GetBytes(s, 0, s.Length, bytes, 1);
            return bytes;
        }

        static byte[] BVarByte(byte[] value)
        {
            var bytes = new byte[1 + value.Length];
            bytes[0] = (byte)value.Length;
            value.CopyTo(bytes, 1);
            return bytes;
        }

        void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        public void EnvDatabase(string name) { EnvChange(1, BVarCharBytes(name), BVarCharBytes("master")); }

        public void EnvPacketSize(int size) { EnvChange(4, BVarCharBytes(size.ToString()), BVarCharBytes(size.ToString())); }

        public void EnvCollation() { EnvChange(7, BVarByte(Collation), BVarByte(new byte[0])); }

        public void EnvBeginTransaction(byte[] descriptor) { EnvChange(8, BVarByte(descriptor), BVarByte(new byte[0])); }

        /// <summary>type 9 commit, 10 rollback</summary>
        public void EnvEndTransaction(byte type, byte[] descriptor) { EnvChange(type, BVarByte(new byte[0]), BVarByte(descriptor)); }

        public void EnvResetConnection() { EnvChange(18, BVarByte(new byte[0]), BVarByte(new byte[0])); }

        public void LoginAck()
        {
            const string program = "SqlServer stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar(program);
            w.Write(new byte[] { 16, 0, 0, 0 });
        }

        public void DoneToken(byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        public void Error(int number, string message)
        {
            const string server = "127.0.0.1";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            w.Write(1);
        }

        /// <summary>
        /// Every column is sent as nullable with user type 0, and text columns always carry the one
        /// collation. SQL Server reports each column's own nullability and collation.
        /// </summary>
        public void ColMetadata(string[] names, ColumnKind[] kinds)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                w.Write(0);              // user type
                w.Write((ushort)0x0001); // nullable
                switch (kinds[i])
                {
                    case ColumnKind.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                    case ColumnKind.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                    case ColumnKind.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                    default:
                        w.Write((byte)0xE7);
                        w.Write(kinds[i] == ColumnKind.NVarChar ? (ushort)8000 : (ushort)0xFFFF);
                        w.Write(Collation);
                        break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, ColumnKind[] kinds)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                bool isNull = value == null || value is DBNull;
                switch (kinds[i])
                {
                    case ColumnKind.Int:
                        w.Write(isNull ? (byte)0 : (byte)4);
                        if (!isNull) w.Write(Convert.ToInt32(value));
                        break;
                    case ColumnKind.BigInt:
                        w.Write(isNull ? (byte)0 : (byte)8);
                        if (!isNull) w.Write(Convert.ToInt64(value));
                        break;
                    case ColumnKind.Float:
                        w.Write(isNull ? (byte)0 : (byte)8);
                        if (!isNull) w.Write(Convert.ToDouble(value));
                        break;
                    case ColumnKind.NVarChar:
                        if (isNull) { w.Write((ushort)0xFFFF); break; }
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                        break;
                    default:
                        if (isNull) { w.Write(ulong.MaxValue); break; }
                        byte[] plp = Encoding.Unicode.GetBytes(Convert.ToString(value));
                        w.Write((ulong)plp.Length);
                        if (plp.Length > 0)
                        {
                            w.Write(plp.Length);
                            w.Write(plp);
                        }
                        w.Write(0);
                        break;
                }
            }
        }
    }
}
