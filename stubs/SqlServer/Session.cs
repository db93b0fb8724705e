// Stand-in for SQL Server: one client connection, its TDS messages and the SQLite connection that
// runs its statements.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public sealed class Session : IDisposable
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, TransactionManager = 0x0E, PreLogin = 0x12;
        static long transactions;
        /// <summary>One connection per database, kept open so that its shared in-memory SQLite database lives on.</summary>
        static readonly ConcurrentDictionary<string, SqliteConnection> Databases = new ConcurrentDictionary<string, SqliteConnection>();

        readonly Stream stream;
        SqliteConnection db;
        SqliteTransaction transaction;
        byte[] descriptor = new byte[8];
        int packetSize = 4096;

        public Session(Stream stream)
        {
            this.stream = stream;
        }

        public void Run()
        {
            while (true)
            {
                byte status;
                byte type = ReadMessage(out status, out byte[] message);
                var answer = new TdsWriter();
                if ((status & 0x18) != 0 && db != null)
                {
                    // a pooled connection taken again: 0x08 resets the session, 0x10 keeps the transaction
                    if ((status & 0x08) != 0) EndTransaction(false);
                    answer.EnvResetConnection();
                }
                switch (type)
                {
                    case PreLogin: Send(PreLoginAnswer()); continue;
                    case Login7: Login(message, answer); break;
                    case SqlBatch: Execute(Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), new List<SqliteParameter>(), answer, false); break;
                    case Rpc: Call(message, answer); break;
                    case TransactionManager: Transaction(message, answer); break;
                    case Attention: answer.DoneToken(TdsWriter.Done, TdsWriter.DoneAttention, 0, 0); break;
                    default: answer.Error(50000, "TDS message type " + type + " is not supported"); answer.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0); break;
                }
                Send(answer.ToArray());
            }
        }

        byte ReadMessage(out byte status, out byte[] message)
        {
            var body = new MemoryStream();
            byte type;
            var header = new byte[8];
            do
            {
                Fill(header);
                type = header[0];
                status = header[1];
                var part = new byte[(header[2] << 8 | header[3]) - 8];
                Fill(part);
                body.Write(part, 0, part.Length);
            }
            while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return type;
        }

        void Fill(byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
        }

        void Send(byte[] body)
        {
            int chunk = packetSize - 8;
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < body.Length; offset += chunk, id++)
            {
                int length = Math.Min(chunk, body.Length - offset);
                bool last = offset + length >= body.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 }, 0, 8);
                stream.Write(body, offset, length);
            }
            stream.Flush();
        }

        /// <summary>Version 16.0, encryption not supported, no instance, no MARS.</summary>
        static byte[] PreLoginAnswer()
        {
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var table = new MemoryStream();
            var data = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                int at = offset + (int)data.Length;
                table.Write(new byte[] { (byte)i, (byte)(at >> 8), (byte)at, 0, (byte)options[i].Length }, 0, 5);
                data.Write(options[i], 0, options[i].Length);
            }
            table.WriteByte(0xFF);
            data.WriteTo(table);
            return table.ToArray();
        }

        /// <summary>
        /// User name and password are never read, so any login succeeds, unlike SQL Server, which
        /// checks them; a database name that doesn't exist gets a new empty SQLite database instead
        /// of a failed login.
        /// </summary>
        void Login(byte[] login, TdsWriter answer)
        {
            packetSize = Math.Clamp(BitConverter.ToInt32(login, 8), 512, 32767);
            int at = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
            // An empty name gives master here, where SQL Server would use the login's default
            // database.
            string database = length > 0 ? Encoding.Unicode.GetString(login, at, length * 2) : "master";
            string connection = new SqliteConnectionStringBuilder { DataSource = database, Mode = SqliteOpenMode.Memory, Cache = SqliteCacheMode.Shared }.ToString();
            Databases.GetOrAdd(database, name => Open(connection));
            db = Open(connection);
            answer.EnvDatabase(database);
            answer.EnvCollation();
            answer.EnvPacketSize(packetSize);
            answer.LoginAck();
            answer.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        static SqliteConnection Open(string connection)
        {
            var opened = new SqliteConnection(connection);
            opened.Open();
            return opened;
        }

        /// <summary>Where the statement or call starts: after the ALL_HEADERS block.</summary>
        static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        void Transaction(byte[] message, TdsWriter answer)
        {
            int request = BitConverter.ToUInt16(message, Headers(message));
            if (request == 5)
            {
                transaction = db.BeginTransaction();
                descriptor = BitConverter.GetBytes(Interlocked.Increment(ref transactions));
                answer.EnvBeginTransaction(descriptor);
            }
            else if (request == 7 || request == 8)
            {
                bool commit = request == 7;
                byte[] ended = descriptor;
                EndTransaction(commit);
                answer.EnvEndTransaction((byte)(commit ? 9 : 10), ended);
            }
            else
            {
                answer.Error(50000, "transaction request " + request + " is not supported");
                answer.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
                return;
            }
            answer.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        void EndTransaction(bool commit)
        {
            if (transaction == null) return;
            if (commit) transaction.Commit();
            else transaction.Rollback();
            transaction.Dispose();
            transaction = null;
            descriptor = new byte[8];
        }

        /// <summary>An RPC: only sp_executesql, whose first parameter is the statement and third on the values.</summary>
        void Call(byte[] message, TdsWriter answer)
        {
            var reader = new RpcReader(message, Headers(message));
            string procedure = reader.Procedure();
            // Any procedure but sp_executesql gets error 2812, which SQL Server gives only for a
            // procedure that does not exist.
            if (procedure != "sp_executesql")
            {
                answer.Error(2812, "Could not find stored procedure '" + procedure + "'.");
                answer.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneError, 0, 0);
                return;
            }
            var parameters = new List<SqliteParameter>();
            string sql = null;
            try
            {
                for (int i = 0; reader.More; i++)
                {
                    string name = reader.Parameter(out object value);
                    if (i == 0) sql = (string)value;
                    else if (i > 1) parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
                }
            }
            catch (NotSupportedException ex)
            {
                answer.Error(50000, ex.Message);
                answer.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneError, 0, 0);
                return;
            }
            Execute(sql, parameters, answer, true);
        }

        void Execute(string sql, List<SqliteParameter> parameters, TdsWriter answer, bool rpc)
        {
            byte done = rpc ? TdsWriter.DoneInProc : TdsWriter.Done;
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    // The text goes to SQLite unchanged, so it runs in SQLite's SQL dialect, not
                    // as T-SQL.
                    command.CommandText = sql;
                    command.Transaction = transaction;
                    command.Parameters.AddRange(parameters);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            var rows = new List<object[]>();
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                            ColumnKind[] kinds = Enumerable.Range(0, names.Length).Select(c => Kind(rows.Select(r => r[c]))).ToArray();
                            answer.ColMetadata(names, kinds);
                            foreach (object[] row in rows) answer.Row(row, kinds);
                            answer.DoneToken(done, TdsWriter.DoneCount | TdsWriter.DoneMore, TdsWriter.CmdSelect, rows.Count);
                        }
                        while (reader.NextResult());
                        int affected = reader.RecordsAffected;
                        answer.DoneToken(done, (ushort)((affected >= 0 ? TdsWriter.DoneCount : 0) | (rpc ? TdsWriter.DoneMore : 0)), 0, Math.Max(affected, 0));
                    }
                }
            }
            catch (SqliteException ex)
            {
                // Error numbers are 50000 plus the SQLite code, not SQL Server's own numbers.
                answer.Error(50000 + ex.SqliteErrorCode, ex.Message);
                answer.DoneToken(done, (ushort)(TdsWriter.DoneError | (rpc ? TdsWriter.DoneMore : 0)), 0, 0);
            }
            if (rpc)
            {
                answer.ReturnStatus(0);
                answer.DoneToken(TdsWriter.DoneProc, 0, 0, 0);
            }
        }

        /// <summary>The TDS type of a column, from the values SQLite gave for it.</summary>
        static ColumnKind Kind(IEnumerable<object> values)
        {
            // Column types are guessed from the returned values, where SQL Server reports each
            // column's declared type; a column holding only NULLs is sent as NVARCHAR.
            var present = values.Where(v => !(v is DBNull)).ToList();
            if (present.Count == 0 || present.Any(v => v is string || v is byte[]))
                return present.Any(v => Convert.ToString(v).Length > 4000) ? ColumnKind.NVarCharMax : ColumnKind.NVarChar;
            if (present.Any(v => v is double)) return ColumnKind.Float;
            return present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? ColumnKind.Int : ColumnKind.BigInt;
        }

        public void Dispose()
        {
            transaction?.Dispose();
            db?.Dispose();
        }
    }
}
