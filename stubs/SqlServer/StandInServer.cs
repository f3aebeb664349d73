// A stand-in for Microsoft SQL Server, for tests. SQL Server can't run on these machines and no
// package registry serves it, so this library listens on a loopback address and speaks the part of
// TDS 7.4 that System.Data.SqlClient uses: prelogin (no TLS), login, SQL batches, RPCs (named
// procedures, sp_executesql, parameter discovery), transaction manager requests and attention.
// It is not a SQL engine: it answers only what its starter declares with Procedure and Query,
// and it records every request it gets.

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>How the transaction a request ran in has ended, as far as the stand-in knows.</summary>
    public enum TransactionOutcome
    {
        None,
        Open,
        Committed,
        RolledBack,
    }

    /// <summary>What a declared body is asked: the text or procedure name and the parameter values.</summary>
    public sealed class Call
    {
        internal Call(string text, IReadOnlyList<KeyValuePair<string, object>> parameters)
        {
            Text = text;
            Parameters = parameters;
        }

        /// <summary>The SQL text (batch or sp_executesql statement) or the procedure name as sent.</summary>
        public string Text { get; }

        /// <summary>Parameter names (with '@') and values; SQL NULL is DBNull.Value.</summary>
        public IReadOnlyList<KeyValuePair<string, object>> Parameters { get; }

        /// <summary>A parameter value by name, case-insensitive, '@' optional.</summary>
        public object this[string name] => Lookup(Parameters, name);

        internal static object Lookup(IReadOnlyList<KeyValuePair<string, object>> parameters, string name)
        {
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                if (SameName(pair.Key, name))
                {
                    return pair.Value;
                }
            }
            throw new KeyNotFoundException("No parameter " + name + " was sent.");
        }

        internal static bool SameName(string a, string b) => string.Equals((a ?? "").TrimStart('@'), (b ?? "").TrimStart('@'), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>What the stand-in sends back for a call.</summary>
    public sealed class Answer
    {
        /// <summary>Result sets, in order.</summary>
        public List<DataTable> Tables { get; } = new List<DataTable>();

        /// <summary>Output parameter values by name (with '@'); an output not set here echoes its input.</summary>
        public Dictionary<string, object> Outputs { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The return status of a procedure.</summary>
        public int ReturnStatus { get; set; }

        /// <summary>The rows-affected count of a non-query; -1 sends no count.</summary>
        public int RowsAffected { get; set; } = -1;

        /// <summary>The error number to raise; an answer fails when this or ErrorMessage is set.</summary>
        public int ErrorNumber { get; set; }

        /// <summary>The error class; 10 or less sends an informational message and the rest of the answer.</summary>
        public int ErrorSeverity { get; set; } = 16;

        /// <summary>The error message to raise.</summary>
        public string ErrorMessage { get; set; }

        /// <summary>An answer with these result sets.</summary>
        public static Answer Rows(params DataTable[] tables)
        {
            var answer = new Answer();
            answer.Tables.AddRange(tables);
            return answer;
        }

        /// <summary>An answer to a non-query that affected this many rows.</summary>
        public static Answer Affected(int rows) => new Answer { RowsAffected = rows };

        /// <summary>One result set with one column and one row.</summary>
        public static Answer Scalar(object value)
        {
            var table = new DataTable();
            table.Columns.Add("", value == null || value is DBNull ? typeof(object) : value.GetType());
            table.Rows.Add(value ?? DBNull.Value);
            return Rows(table);
        }

        /// <summary>An error with this number and message, severity 16.</summary>
        public static Answer Fail(int number, string message) => new Answer { ErrorNumber = number, ErrorMessage = message };

        /// <summary>A new answer with no result set and no count.</summary>
        public static Answer Empty => new Answer();

        internal bool Failed => ErrorNumber != 0 || ErrorMessage != null;
    }

    /// <summary>One recorded request.</summary>
    public sealed class Request
    {
        internal Request(string database, string text, bool isProcedure, IReadOnlyList<KeyValuePair<string, object>> parameters, long transactionId, TransactionOutcome outcome)
        {
            Database = database;
            Text = text;
            IsProcedure = isProcedure;
            Parameters = parameters;
            TransactionId = transactionId;
            Outcome = outcome;
        }

        /// <summary>The database the connection logged in to (its Initial Catalog).</summary>
        public string Database { get; }

        /// <summary>The SQL text or the procedure name as sent.</summary>
        public string Text { get; }

        /// <summary>Whether a named procedure was called.</summary>
        public bool IsProcedure { get; }

        /// <summary>Parameter names (with '@') and values; SQL NULL is DBNull.Value.</summary>
        public IReadOnlyList<KeyValuePair<string, object>> Parameters { get; }

        /// <summary>A parameter value by name, case-insensitive, '@' optional.</summary>
        public object this[string name] => Call.Lookup(Parameters, name);

        /// <summary>The transaction descriptor the request ran in; 0 when none.</summary>
        public long TransactionId { get; }

        /// <summary>How that transaction stood when Requests was read.</summary>
        public TransactionOutcome Outcome { get; }
    }

    /// <summary>The stand-in server: declarations, the record of requests, and the listener.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly object _gate = new object();
        private readonly IPAddress _address;
        private readonly int _port;
        private readonly Dictionary<string, Declared> _procedures = new Dictionary<string, Declared>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Declared> _queries = new List<Declared>();
        private readonly List<Request> _record = new List<Request>();
        private readonly Dictionary<long, TransactionOutcome> _transactions = new Dictionary<long, TransactionOutcome>();
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _listener;
        private long _lastTransaction;
        private int _lastSpid = 50;
        private bool _disposed;

        static StandInServer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>A server for this address (parsed with IPAddress.Parse) and port; Start listens.</summary>
        public StandInServer(string address, int port)
        {
            _address = IPAddress.Parse(address);
            _port = port;
        }

        /// <summary>Starts listening and serving connections on background threads.</summary>
        public void Start()
        {
            lock (_gate)
            {
                if (_disposed || _listener != null)
                {
                    throw new InvalidOperationException("The stand-in server is already started or disposed.");
                }
                _listener = new TcpListener(_address, _port);
                _listener.Start();
            }
            new Thread(Accept) { IsBackground = true, Name = "SqlServerStandIn accept" }.Start();
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Dispose()
        {
            List<Session> sessions;
            lock (_gate)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _listener?.Stop();
                sessions = new List<Session>(_sessions);
            }
            foreach (Session session in sessions)
            {
                session.Close();
            }
        }

        /// <summary>
        /// Declares a procedure: its name, its parameter list as in T-SQL ("@A int, @B nvarchar(50) output"),
        /// and its body. Calls match by the last part of the name, case-insensitive, [] and schema ignored;
        /// declaring a name again replaces it. The parameter list answers SqlCommandBuilder.DeriveParameters.
        /// </summary>
        public void Procedure(string name, string parameters, Func<Call, Answer> body)
        {
            var declared = new Declared(name, body, ParameterSpec.ParseList(parameters));
            lock (_gate)
            {
                _procedures[ProcedureKey(name)] = declared;
            }
        }

        /// <summary>
        /// Declares a body for SQL texts (batches and sp_executesql statements) containing this fragment,
        /// case-insensitive, runs of white space counting as one space. When several fragments match, the
        /// longest wins (a later declaration wins a tie); declaring a fragment again replaces it.
        /// </summary>
        public void Query(string fragment, Func<Call, Answer> body)
        {
            var declared = new Declared(Squeeze(fragment), body, null);
            lock (_gate)
            {
                _queries.RemoveAll(q => string.Equals(q.Name, declared.Name, StringComparison.OrdinalIgnoreCase));
                _queries.Add(declared);
            }
        }

        /// <summary>Drops every declaration and the record.</summary>
        public void Clear()
        {
            lock (_gate)
            {
                _procedures.Clear();
                _queries.Clear();
                _record.Clear();
            }
        }

        /// <summary>A copy of the record, in arrival order, with transaction outcomes as they stand now.</summary>
        public IReadOnlyList<Request> Requests
        {
            get
            {
                lock (_gate)
                {
                    return _record.Select(r => new Request(r.Database, r.Text, r.IsProcedure, r.Parameters, r.TransactionId, OutcomeOf(r.TransactionId))).ToList();
                }
            }
        }

        internal static string ProcedureKey(string name) => (name ?? "").Split('.').Last().Trim().Trim('[', ']', '"');

        internal static string Squeeze(string text) => Regex.Replace((text ?? "").Trim(), @"\s+", " ");

        internal Declared FindProcedure(string name)
        {
            lock (_gate)
            {
                return _procedures.TryGetValue(ProcedureKey(name), out Declared declared) ? declared : null;
            }
        }

        internal Declared FindQuery(string text)
        {
            string squeezed = Squeeze(text);
            lock (_gate)
            {
                Declared best = null;
                foreach (Declared query in _queries)
                {
                    if (squeezed.IndexOf(query.Name, StringComparison.OrdinalIgnoreCase) >= 0 && (best == null || query.Name.Length >= best.Name.Length))
                    {
                        best = query;
                    }
                }
                return best;
            }
        }

        internal void Record(string database, string text, bool isProcedure, IReadOnlyList<KeyValuePair<string, object>> parameters, long transactionId)
        {
            lock (_gate)
            {
                _record.Add(new Request(database, text, isProcedure, parameters, transactionId, TransactionOutcome.None));
            }
        }

        internal long BeginTransaction()
        {
            lock (_gate)
            {
                long id = ++_lastTransaction;
                _transactions[id] = TransactionOutcome.Open;
                return id;
            }
        }

        internal void EndTransaction(long id, TransactionOutcome outcome)
        {
            lock (_gate)
            {
                if (_transactions.TryGetValue(id, out TransactionOutcome now) && now == TransactionOutcome.Open)
                {
                    _transactions[id] = outcome;
                }
            }
        }

        internal void Forget(Session session)
        {
            lock (_gate)
            {
                _sessions.Remove(session);
            }
        }

        /// <summary>The answer to sp_procedure_params_100_managed: one row per parameter, @RETURN_VALUE first.</summary>
        internal Answer DescribeProcedure(string name)
        {
            var table = new DataTable();
            string[] names =
            {
                "PARAMETER_NAME", "PARAMETER_TYPE", "ORDINAL_POSITION", "MANAGED_DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION", "NUMERIC_SCALE",
                "TYPE_CATALOG_NAME", "TYPE_SCHEMA_NAME", "TYPE_NAME", "XML_CATALOGNAME", "XML_SCHEMANAME", "XML_SCHEMACOLLECTIONNAME", "SS_DATETIME_PRECISION",
            };
            Type[] types = { typeof(string), typeof(short), typeof(int), typeof(short), typeof(int), typeof(short), typeof(short), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) };
            for (int i = 0; i < names.Length; i++)
            {
                table.Columns.Add(names[i], types[i]);
            }
            Declared declared = FindProcedure(name);
            if (declared != null)
            {
                var parameters = new List<ParameterSpec> { ParameterSpec.ReturnValue };
                parameters.AddRange(declared.Parameters);
                for (int i = 0; i < parameters.Count; i++)
                {
                    ParameterSpec p = parameters[i];
                    bool isDecimal = p.Type == SqlDbType.Decimal;
                    table.Rows.Add(
                        p.Name,
                        p.Direction,
                        i,
                        (short)p.Type,
                        p.Length.HasValue ? p.Length.Value : DBNull.Value,
                        isDecimal ? p.Precision : DBNull.Value,
                        isDecimal ? p.Scale : DBNull.Value,
                        DBNull.Value,
                        DBNull.Value,
                        p.TypeName,
                        DBNull.Value,
                        DBNull.Value,
                        DBNull.Value,
                        p.TimeScale.HasValue ? p.TimeScale.Value : DBNull.Value);
                }
            }
            return Answer.Rows(table);
        }

        private TransactionOutcome OutcomeOf(long id)
        {
            if (id == 0)
            {
                return TransactionOutcome.None;
            }
            return _transactions.TryGetValue(id, out TransactionOutcome outcome) ? outcome : TransactionOutcome.Open;
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Session session;
                lock (_gate)
                {
                    if (_disposed)
                    {
                        client.Close();
                        return;
                    }
                    session = new Session(this, client, ++_lastSpid);
                    _sessions.Add(session);
                }
                new Thread(session.Run) { IsBackground = true, Name = "SqlServerStandIn session" }.Start();
            }
        }
    }

    /// <summary>A declared procedure (Name is its key) or query (Name is the squeezed fragment).</summary>
    internal sealed class Declared
    {
        internal Declared(string name, Func<Call, Answer> body, List<ParameterSpec> parameters)
        {
            Name = name;
            Body = body;
            Parameters = parameters;
        }

        internal string Name { get; }

        internal Func<Call, Answer> Body { get; }

        internal List<ParameterSpec> Parameters { get; }
    }

    /// <summary>One parameter of a declared procedure, read from its T-SQL declaration.</summary>
    internal sealed class ParameterSpec
    {
        private static readonly Dictionary<string, SqlDbType> OtherTypeNames = new Dictionary<string, SqlDbType>(StringComparer.OrdinalIgnoreCase)
        {
            ["numeric"] = SqlDbType.Decimal,
            ["sysname"] = SqlDbType.NVarChar,
            ["sql_variant"] = SqlDbType.Variant,
            ["rowversion"] = SqlDbType.Timestamp,
        };

        private static readonly Regex Shape = new Regex(
            @"^\s*@?(?<name>[\w@#$]+)\s+(?:as\s+)?(?<type>\w+)\s*(?:\(\s*(?<a>\w+)\s*(?:,\s*(?<b>\d+)\s*)?\))?(?<rest>.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static readonly ParameterSpec ReturnValue = new ParameterSpec
        {
            Name = "@RETURN_VALUE",
            TypeName = "int",
            Type = SqlDbType.Int,
            Direction = 4,
        };

        internal string Name { get; private set; }

        internal string TypeName { get; private set; }

        internal SqlDbType Type { get; private set; }

        /// <summary>OLE DB direction: 1 input, 2 input/output, 4 return value.</summary>
        internal short Direction { get; private set; } = 1;

        /// <summary>CHARACTER_MAXIMUM_LENGTH: characters or bytes, -1 for max; none for other types.</summary>
        internal int? Length { get; private set; }

        internal short Precision { get; private set; }

        internal short Scale { get; private set; }

        internal int? TimeScale { get; private set; }

        /// <summary>Reads "@A int, @B nvarchar(50), @C bit output, @D decimal(18,2)".</summary>
        internal static List<ParameterSpec> ParseList(string text)
        {
            var list = new List<ParameterSpec>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return list;
            }
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    list.Add(Parse(text.Substring(start, i - start)));
                    start = i + 1;
                }
                else if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')')
                {
                    depth--;
                }
            }
            return list;
        }

        private static ParameterSpec Parse(string part)
        {
            Match m = Shape.Match(part);
            string typeName = m.Groups["type"].Value.ToLowerInvariant();
            SqlDbType type = SqlDbType.Int;
            bool known = m.Success && (OtherTypeNames.TryGetValue(typeName, out type)
                || (!char.IsDigit(typeName[0]) && Enum.TryParse(typeName, true, out type) && type != SqlDbType.Udt && type != SqlDbType.Structured));
            if (!known)
            {
                throw new ArgumentException("The stand-in cannot read the parameter declaration '" + part.Trim() + "'.");
            }
            string a = m.Groups["a"].Value;
            string b = m.Groups["b"].Value;
            var spec = new ParameterSpec { Name = "@" + m.Groups["name"].Value, TypeName = typeName, Type = type };
            if (Regex.IsMatch(m.Groups["rest"].Value, @"\bout(put)?\b", RegexOptions.IgnoreCase))
            {
                spec.Direction = 2;
            }
            switch (type)
            {
                case SqlDbType.Char: case SqlDbType.VarChar: case SqlDbType.NChar: case SqlDbType.NVarChar: case SqlDbType.Binary: case SqlDbType.VarBinary:
                    spec.Length = a.Length == 0 ? (typeName == "sysname" ? 128 : 1) : a.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(a);
                    break;
                case SqlDbType.Text: case SqlDbType.NText: case SqlDbType.Image: case SqlDbType.Xml:
                    spec.Length = -1;
                    break;
                case SqlDbType.Decimal:
                    spec.Precision = a.Length == 0 ? (short)18 : short.Parse(a);
                    spec.Scale = b.Length == 0 ? (short)0 : short.Parse(b);
                    break;
                case SqlDbType.Time: case SqlDbType.DateTime2: case SqlDbType.DateTimeOffset:
                    spec.TimeScale = a.Length == 0 ? 7 : int.Parse(a);
                    break;
            }
            return spec;
        }
    }
}
