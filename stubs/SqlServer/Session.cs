// Part of the SQL Server stand-in (see StandInServer.cs): a stand-in for SQL Server, which can't run
// on these machines and no registry serves. This file is one client connection: it reads TDS
// messages, answers what the starter declared, and records the requests. Not a SQL engine.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>One client connection, served on its own thread.</summary>
    internal sealed class Session
    {
        private const byte PacketBatch = 1, PacketRpc = 3, PacketAttention = 6, PacketTransaction = 14, PacketLogin = 16, PacketPrelogin = 18;
        private const int StatusEnd = 0x01, StatusIgnore = 0x02, StatusReset = 0x08, StatusResetKeepTransaction = 0x10;
        private const int InsertCommand = 0xC3;
        private const int TmGetDtcAddress = 0, TmBegin = 5, TmCommit = 7, TmRollback = 8, TmSave = 9;

        private readonly StandInServer _server;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly int _spid;
        private int _packetSize = 4096;
        private long _transaction;
        private string _database = "master";
        private int _nesting;
        private string _transactionName = "";
        private bool _cancelled;

        internal Session(StandInServer server, TcpClient client, int spid)
        {
            _server = server;
            _client = client;
            _client.NoDelay = true;
            _stream = client.GetStream();
            _spid = spid;
        }

        /// <summary>Serves messages until the client goes away.</summary>
        internal void Run()
        {
            try
            {
                while (true)
                {
                    Message message = ReadMessage();
                    if (message == null)
                    {
                        break;
                    }
                    Dispatch(message);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServerStandIn: connection dropped: " + e);
            }
            finally
            {
                EndTransaction(TransactionOutcome.RolledBack);
                Close();
                _server.Forget(this);
            }
        }

        internal void Close() => _client.Close();

        private void Dispatch(Message message)
        {
            var w = new TdsWriter();
            if ((message.Status & (StatusReset | StatusResetKeepTransaction)) != 0)
            {
                if ((message.Status & StatusReset) != 0)
                {
                    EndTransaction(TransactionOutcome.RolledBack);
                }
                w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
            }
            try
            {
                switch (message.Type)
                {
                    case PacketPrelogin:
                        // The client's prelogin options are not read, and the same fixed reply
                        // goes back every time, unlike SQL Server, which answers the options the
                        // client sent, including its encryption request.
                        Send(Prelogin());
                        return;
                    case PacketLogin:
                        Login(message.Payload);
                        return;
                    case PacketBatch:
                        Batch(new TdsReader(message.Payload), w);
                        break;
                    case PacketRpc:
                        Rpc(new TdsReader(message.Payload), w);
                        break;
                    case PacketTransaction:
                        TransactionRequest(new TdsReader(message.Payload), w);
                        break;
                    case PacketAttention:
                        _cancelled = true;
                        break;
                    default:
                        throw new InvalidDataException("The stand-in does not handle TDS packet type " + message.Type + ".");
                }
            }
            catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException))
            {
                w = new TdsWriter();
                Tds.WriteMessage(w, 50000, 16, "The stand-in could not handle the request: " + e.Message, "");
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
            if (_cancelled)
            {
                _cancelled = false;
                w = new TdsWriter();
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneAttention, 0, 0);
            }
            Send(w.ToArray());
        }

        private static byte[] Prelogin()
        {
            return new byte[]
            {
                0x00, 0x00, 0x10, 0x00, 0x06,
                0x01, 0x00, 0x16, 0x00, 0x01,
                0x04, 0x00, 0x17, 0x00, 0x01,
                0xFF,
                13, 0, 0x0F, 0xA1, 0x00, 0x00,
                0x02,
                0x00,
            };
        }

        /// <summary>
        /// No credentials are checked, and any database name is accepted and echoed back, unlike
        /// SQL Server, which rejects a bad login and fails a login to a database that does not
        /// exist.
        /// </summary>
        private void Login(byte[] login)
        {
            int requested = BitConverter.ToInt32(login, 8);
            int databaseOffset = BitConverter.ToUInt16(login, 68);
            int databaseLength = BitConverter.ToUInt16(login, 70);
            string database = databaseLength > 0 ? Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2) : "master";
            _database = database;
            int packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            var w = new TdsWriter();
            w.EnvChange(1, database, "master");
            w.EnvChange(7, Tds.Collation, Array.Empty<byte>());
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Sized(0xAD, x =>
            {
                x.Byte(1);
                x.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                x.BVarChar("Microsoft SQL Server");
                x.Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });
            });
            w.Done(TdsWriter.TokenDone, 0, 0, 0);
            Send(w.ToArray());
            _packetSize = packetSize;
        }

        private void Batch(TdsReader r, TdsWriter w)
        {
            long transaction = ReadAllHeaders(r);
            string text = r.Unicode(r.Remaining / 2);
            Declared query = _server.FindQuery(text);
            // A batch of only SET statements gets a bare DONE, and no session option changes,
            // unlike SQL Server, which applies each SET to the connection.
            if (query == null && IsSetOnly(text))
            {
                w.Done(TdsWriter.TokenDone, 0, 0, 0);
                return;
            }
            var call = new Call(text, Array.Empty<KeyValuePair<string, object>>());
            _server.Record(_database, text, false, call.Parameters, transaction);
            // Nothing is parsed or run: text with no declared fragment always gets error 208,
            // whatever it says, unlike SQL Server, which executes any valid batch and reports its
            // own errors.
            Answer answer = query == null ? Answer.Fail(208, "Invalid object name '" + GuessTable(text) + "'.") : RunBody(query.Body, call);
            if (!_cancelled)
            {
                WriteAnswer(w, answer, false, null, "");
            }
        }

        private void Rpc(TdsReader r, TdsWriter w)
        {
            long transaction = ReadAllHeaders(r);
            while (r.Remaining > 0 && !_cancelled)
            {
                int nameLength = r.UInt16();
                string name = nameLength == 0xFFFF ? Tds.ProcedureIdName(r.UInt16()) : r.Unicode(nameLength);
                r.UInt16();
                var parameters = new List<RpcParameter>();
                while (r.Remaining > 0)
                {
                    byte next = r.Peek();
                    if (next == 0xFF || next == 0xFE || next == 0x80)
                    {
                        r.Byte();
                        break;
                    }
                    parameters.Add(RpcParameter.Read(r));
                }
                OneRpc(name, parameters, transaction, w);
            }
        }

        private void OneRpc(string name, List<RpcParameter> parameters, long transaction, TdsWriter w)
        {
            string key = StandInServer.ProcedureKey(name);
            if (key.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string text = parameters.Count > 0 ? parameters[0].Value as string ?? "" : "";
                List<RpcParameter> user = parameters.Skip(2).ToList();
                var call = new Call(text, Pairs(user));
                _server.Record(_database, text, false, call.Parameters, transaction);
                Declared query = _server.FindQuery(text);
                Answer answer = query == null ? Answer.Fail(208, "Invalid object name '" + GuessTable(text) + "'.") : RunBody(query.Body, call);
                if (!_cancelled)
                {
                    WriteAnswer(w, answer, true, user, "");
                }
            }
            else if (key.StartsWith("sp_procedure_params", StringComparison.OrdinalIgnoreCase))
            {
                RpcParameter procedure = parameters.FirstOrDefault(p => Call.SameName(p.Name, "procedure_name")) ?? parameters.FirstOrDefault();
                WriteAnswer(w, _server.DescribeProcedure(procedure?.Value as string ?? ""), true, null, "");
            }
            else if (key.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase))
            {
                EndTransaction(TransactionOutcome.RolledBack);
                w.Done(TdsWriter.TokenDoneProc, 0, 0, 0);
            }
            else
            {
                var call = new Call(name, Pairs(parameters));
                _server.Record(_database, name, true, call.Parameters, transaction);
                // The lookup uses only the last part of the name, with brackets and quotes
                // stripped, so procedures that differ only in schema or database are one procedure
                // here, unlike SQL Server.
                Declared procedure = _server.FindProcedure(name);
                Answer answer = procedure == null ? Answer.Fail(2812, "Could not find stored procedure '" + name + "'.") : RunBody(procedure.Body, call);
                if (!_cancelled)
                {
                    WriteAnswer(w, answer, true, parameters, name);
                }
            }
        }

        private void TransactionRequest(TdsReader r, TdsWriter w)
        {
            long transaction = ReadAllHeaders(r);
            int request = r.UInt16();
            switch (request)
            {
                case TmBegin:
                    r.Byte();
                    string name = TransactionName(r);
                    if (_transaction != 0)
                    {
                        // nested, as SQL Server counts it in @@TRANCOUNT: no new transaction
                        _nesting++;
                    }
                    else
                    {
                        BeginTransaction(w);
                        _transactionName = name;
                    }
                    break;
                case TmCommit: case TmRollback:
                    string savepoint = TransactionName(r);
                    if (request == TmRollback && savepoint.Length > 0 && savepoint != _transactionName)
                    {
                        // rolling back to a savepoint: the transaction goes on
                        break;
                    }
                    if (request == TmCommit && _nesting > 1)
                    {
                        // an inner commit only lowers the count; the outermost one commits
                        _nesting--;
                        break;
                    }
                    long id = _transaction != 0 ? _transaction : transaction;
                    // A commit or rollback with no open transaction just ends with DONE here,
                    // unlike SQL Server, which raises an error when no BEGIN TRANSACTION matches.
                    if (id != 0)
                    {
                        _server.EndTransaction(id, request == TmCommit ? TransactionOutcome.Committed : TransactionOutcome.RolledBack);
                        w.EnvChange(request == TmCommit ? 9 : 10, Array.Empty<byte>(), BitConverter.GetBytes(id));
                    }
                    _transaction = 0;
                    _nesting = 0;
                    if (r.Remaining > 0 && (r.Byte() & 1) != 0)
                    {
                        BeginTransaction(w);
                    }
                    break;
                case TmSave:
                    break;
                case TmGetDtcAddress:
                    var address = new DataTable();
                    address.Columns.Add("", typeof(byte[]));
                    address.Rows.Add(new object[] { Array.Empty<byte>() });
                    Tds.WriteTable(w, address, TdsWriter.TokenDone);
                    break;
                default:
                    Tds.WriteMessage(w, 8509, 16, "The stand-in does not support transaction manager request " + request + ".", "");
                    w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                    return;
            }
            w.Done(TdsWriter.TokenDone, 0, 0, 0);
        }

        /// <summary>A transaction or savepoint name; SqlClient sends its length in bytes.</summary>
        private static string TransactionName(TdsReader r) => r.Remaining > 0 ? r.Unicode(r.Byte() / 2) : "";

        private void BeginTransaction(TdsWriter w)
        {
            EndTransaction(TransactionOutcome.RolledBack);
            _transaction = _server.BeginTransaction();
            _nesting = 1;
            _transactionName = "";
            w.EnvChange(8, BitConverter.GetBytes(_transaction), Array.Empty<byte>());
        }

        private void EndTransaction(TransactionOutcome outcome)
        {
            if (_transaction != 0)
            {
                _server.EndTransaction(_transaction, outcome);
                _transaction = 0;
                _nesting = 0;
            }
        }

        /// <summary>Runs a body on the pool, watching the connection for an attention meanwhile.</summary>
        private Answer RunBody(Func<Call, Answer> body, Call call)
        {
            Task<Answer> task = Task.Run(() => body(call));
            while (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(20))
            {
                if (_client.Available > 0)
                {
                    Message message = ReadMessage() ?? throw new EndOfStreamException();
                    if (message.Type == PacketAttention)
                    {
                        _cancelled = true;
                        return null;
                    }
                }
            }
            if (task.IsFaulted)
            {
                Exception e = task.Exception.InnerException ?? task.Exception;
                return Answer.Fail(50000, e.Message);
            }
            return task.Result ?? Answer.Empty;
        }

        /// <summary>Writes an answer; one that cannot be written becomes error 50000.</summary>
        private static void WriteAnswer(TdsWriter w, Answer answer, bool rpc, List<RpcParameter> parameters, string procedure)
        {
            var part = new TdsWriter();
            try
            {
                WriteAnswerTokens(part, answer, rpc, parameters, procedure);
            }
            catch (Exception e)
            {
                part = new TdsWriter();
                WriteAnswerTokens(part, Answer.Fail(50000, "The stand-in could not send the answer: " + e.Message), rpc, null, procedure);
            }
            w.Append(part);
        }

        private static void WriteAnswerTokens(TdsWriter w, Answer answer, bool rpc, List<RpcParameter> parameters, string procedure)
        {
            if (answer.Failed)
            {
                Tds.WriteMessage(w, answer.ErrorNumber, answer.ErrorSeverity, answer.ErrorMessage ?? "", procedure);
                if (answer.ErrorSeverity > 10)
                {
                    w.Done(rpc ? TdsWriter.TokenDoneProc : TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                    return;
                }
            }
            byte inner = rpc ? TdsWriter.TokenDoneInProc : TdsWriter.TokenDone;
            List<DataTable> tables = answer.Tables.Where(t => t != null && t.Columns.Count > 0).ToList();
            foreach (DataTable table in tables)
            {
                Tds.WriteTable(w, table, inner);
            }
            if (answer.RowsAffected >= 0)
            {
                // Every count is sent with the same command code, whatever the statement was,
                // unlike SQL Server, which reports the kind of statement that produced the count.
                w.Done(inner, TdsWriter.DoneCount, InsertCommand, answer.RowsAffected);
            }
            if (rpc)
            {
                w.Byte(0x79);
                w.Int32(answer.ReturnStatus);
                for (int i = 0; parameters != null && i < parameters.Count; i++)
                {
                    RpcParameter p = parameters[i];
                    if ((p.Status & 1) == 0)
                    {
                        continue;
                    }
                    object value = p.Value;
                    foreach (KeyValuePair<string, object> output in answer.Outputs)
                    {
                        if (Call.SameName(output.Key, p.Name))
                        {
                            value = output.Value;
                        }
                    }
                    w.Byte(0xAC);
                    w.UInt16(i);
                    w.BVarChar(p.Name);
                    w.Byte(1);
                    w.Int32(0);
                    w.UInt16(0);
                    p.Type.WriteInfo(w);
                    p.Type.WriteValue(w, value);
                }
                w.Done(TdsWriter.TokenDoneProc, 0, 0, 0);
            }
            else if (tables.Count == 0 && answer.RowsAffected < 0)
            {
                w.Done(TdsWriter.TokenDone, 0, 0, 0);
            }
        }

        private static IReadOnlyList<KeyValuePair<string, object>> Pairs(List<RpcParameter> parameters)
        {
            return parameters.Select((p, i) => new KeyValuePair<string, object>(p.Name.Length > 0 ? p.Name : "@" + i, p.Value)).ToList();
        }

        /// <summary>Reads ALL_HEADERS and returns the transaction descriptor (0 when none).</summary>
        private static long ReadAllHeaders(TdsReader r)
        {
            int start = r.Position;
            int total = r.Int32();
            long transaction = 0;
            while (r.Position < start + total)
            {
                int at = r.Position;
                int length = Math.Max(r.Int32(), 6);
                if (r.UInt16() == 2)
                {
                    transaction = r.Int64();
                }
                r.Position = at + length;
            }
            r.Position = start + total;
            return transaction;
        }

        private static bool IsSetOnly(string text)
        {
            string[] statements = text.Split(new[] { ';', '\n' }).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            return statements.Length > 0 && statements.All(s => s.StartsWith("SET ", StringComparison.OrdinalIgnoreCase) && s.IndexOf('=') < 0);
        }

        private static string GuessTable(string text)
        {
            Match m = Regex.Match(text, @"\b(?:FROM|INTO|UPDATE|JOIN)\s+([^\s,;()]+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                return m.Groups[1].Value;
            }
            m = Regex.Match(text, @"\S+");
            return m.Success ? m.Value : "";
        }

        private Message ReadMessage()
        {
            var payload = new MemoryStream();
            var header = new byte[8];
            Message message = null;
            while (true)
            {
                int got = _stream.ReadAtLeast(header, 8, throwOnEndOfStream: false);
                if (got == 0)
                {
                    return null;
                }
                if (got < 8)
                {
                    throw new EndOfStreamException();
                }
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                _stream.ReadExactly(body);
                message ??= new Message { Type = header[0], Status = header[1] };
                payload.Write(body, 0, body.Length);
                if ((header[1] & StatusIgnore) != 0)
                {
                    payload.SetLength(0);
                    message = null;
                    continue;
                }
                if ((header[1] & StatusEnd) != 0)
                {
                    message.Payload = payload.ToArray();
                    return message;
                }
            }
        }

        private void Send(byte[] payload)
        {
            int room = _packetSize - 8;
            var output = new MemoryStream();
            int offset = 0;
            byte packet = 1;
            do
            {
                int n = Math.Min(room, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                output.Write(new byte[] { 4, (byte)(last ? StatusEnd : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(_spid >> 8), (byte)_spid, packet++, 0 });
                output.Write(payload, offset, n);
                offset += n;
            }
            while (offset < payload.Length);
            _stream.Write(output.GetBuffer(), 0, (int)output.Length);
            _stream.Flush();
        }

        private sealed class Message
        {
            internal byte Type;
            internal byte Status;
            internal byte[] Payload;
        }
    }

    /// <summary>One RPC parameter as sent: name, status flags (1 = output), type and value.</summary>
    internal sealed class RpcParameter
    {
        internal string Name;
        internal byte Status;
        internal WireType Type;
        internal object Value;

        internal static RpcParameter Read(TdsReader r)
        {
            var p = new RpcParameter { Name = r.BVarChar(), Status = r.Byte() };
            p.Type = WireType.Read(r);
            p.Value = p.Type.ReadValue(r);
            return p;
        }
    }
}
