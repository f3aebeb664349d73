// Part of the SQL Server stand-in (see StandInServer.cs): a stand-in for SQL Server, which can't run
// on these machines and no registry serves. This file is the TDS wire format the stand-in needs:
// byte reading and writing, tokens, and the data types SqlClient sends and reads. Not a SQL engine.

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Token helpers and the server's collation.</summary>
    internal static class Tds
    {
        /// <summary>
        /// LCID 0x0804 (Chinese, PRC), case-insensitive, with SQL sort order 198, whose code page (936) SqlClient
        /// takes from its own table: unlike sort order 0 it needs no culture data, so it works with invariant globalization.
        /// </summary>
        internal static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 198 };

        private static readonly string[] ProcedureIds =
        {
            "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec", "sp_cursorunprepare",
            "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec",
            "sp_prepexecrpc", "sp_unprepare",
        };

        internal static string ProcedureIdName(int id) => id < ProcedureIds.Length ? ProcedureIds[id] : "sp_" + id;

        /// <summary>The encoding of varchar data in a collation: UTF-8, or the ANSI code page of its LCID.</summary>
        internal static Encoding EncodingOf(byte[] collation)
        {
            if (collation == null)
            {
                return Encoding.GetEncoding(936);
            }
            if ((collation[3] & 0x04) != 0)
            {
                return Encoding.UTF8;
            }
            int lcid = collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16);
            try
            {
                return Encoding.GetEncoding(CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(936);
            }
        }

        /// <summary>An ERROR token (class over 10) or an INFO token.</summary>
        internal static void WriteMessage(TdsWriter w, int number, int severity, string message, string procedure)
        {
            // The server name in every ERROR and INFO token is the fixed text STANDIN, and the
            // state and line number are always 1. A real SQL Server sends its own name, the
            // error's state and the line of the statement that raised it.
            w.Sized((byte)(severity > 10 ? 0xAA : 0xAB), x =>
            {
                x.Int32(number);
                x.Byte(1);
                x.Byte(severity);
                x.UsVarChar(message);
                x.BVarChar("STANDIN");
                x.BVarChar(procedure ?? "");
                x.Int32(1);
            });
        }

        /// <summary>COLMETADATA, one ROW per row, and a DONE token with the row count.</summary>
        internal static void WriteTable(TdsWriter w, DataTable table, byte doneToken)
        {
            WireType[] types = table.Columns.Cast<DataColumn>().Select(WireType.ForColumn).ToArray();
            w.Byte(0x81);
            w.UInt16(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // Every column is sent with user type 0 and flags 0x0001 (nullable), whatever the
                // DataColumn's AllowDBNull or key settings. A real server sets these flags from
                // the column definition, including nullability, identity and updatability.
                w.Int32(0);
                w.UInt16(0x0001);
                types[i].WriteInfo(w);
                w.BVarChar(table.Columns[i].ColumnName);
            }
            int count = 0;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                w.Byte(0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    types[i].WriteValue(w, row[i]);
                }
                count++;
            }
            // The DONE token carries the same command code 0xC1 however the table was produced. A
            // real server reports the command of the statement that produced the rows.
            w.Done(doneToken, TdsWriter.DoneCount, 0xC1, count);
        }
    }

    /// <summary>Reads little-endian TDS data from a message.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] _data;

        internal TdsReader(byte[] data)
        {
            _data = data;
        }

        internal int Position { get; set; }

        internal int Remaining => _data.Length - Position;

        internal byte Peek() => _data[Position];

        internal byte Byte() => _data[Position++];

        internal int UInt16() => BitConverter.ToUInt16(Bytes(2));

        internal int Int32() => BitConverter.ToInt32(Bytes(4));

        internal long Int64() => BitConverter.ToInt64(Bytes(8));

        internal byte[] Bytes(int count)
        {
            if (count < 0 || count > Remaining)
            {
                throw new InvalidDataException("A TDS message ended early.");
            }
            byte[] bytes = _data.AsSpan(Position, count).ToArray();
            Position += count;
            return bytes;
        }

        internal string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        internal string BVarChar() => Unicode(Byte());

        internal string UsVarChar() => Unicode(UInt16());

        internal byte[] Slice(int start, int length) => _data.AsSpan(start, length).ToArray();
    }

    /// <summary>Builds a response; DONE and DONEPROC tokens get DONE_MORE except the last.</summary>
    internal sealed class TdsWriter
    {
        internal const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
        internal const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly MemoryStream _data = new MemoryStream();
        private readonly List<int> _finals = new List<int>();

        internal void Byte(int value) => _data.WriteByte((byte)value);

        internal void Bytes(byte[] value) => _data.Write(value, 0, value.Length);

        internal void UInt16(int value)
        {
            Byte(value);
            Byte(value >> 8);
        }

        internal void Int32(int value)
        {
            UInt16(value);
            UInt16(value >> 16);
        }

        internal void Int64(long value)
        {
            Int32((int)value);
            Int32((int)(value >> 32));
        }

        internal void BVarChar(string value)
        {
            value = value.Length > 255 ? value.Substring(0, 255) : value;
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        internal void UsVarChar(string value)
        {
            value = value.Length > 65535 ? value.Substring(0, 65535) : value;
            UInt16(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>A token with a two-byte length before its content.</summary>
        internal void Sized(byte token, Action<TdsWriter> content)
        {
            Byte(token);
            int at = (int)_data.Length;
            UInt16(0);
            content(this);
            int length = (int)_data.Length - at - 2;
            byte[] buffer = _data.GetBuffer();
            buffer[at] = (byte)length;
            buffer[at + 1] = (byte)(length >> 8);
        }

        internal void EnvChange(int type, string newValue, string oldValue)
        {
            Sized(0xE3, x =>
            {
                x.Byte(type);
                x.BVarChar(newValue);
                x.BVarChar(oldValue);
            });
        }

        internal void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, x =>
            {
                x.Byte(type);
                x.Byte(newValue.Length);
                x.Bytes(newValue);
                x.Byte(oldValue.Length);
                x.Bytes(oldValue);
            });
        }

        internal void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            if (token == TokenDoneInProc)
            {
                status |= DoneMore;
            }
            else
            {
                _finals.Add((int)_data.Length);
            }
            UInt16(status);
            UInt16(command);
            Int64(count);
        }

        internal void Append(TdsWriter other)
        {
            int offset = (int)_data.Length;
            _finals.AddRange(other._finals.Select(f => f + offset));
            other._data.WriteTo(_data);
        }

        internal byte[] ToArray()
        {
            byte[] buffer = _data.GetBuffer();
            for (int i = 0; i < _finals.Count - 1; i++)
            {
                buffer[_finals[i]] |= DoneMore;
            }
            return _data.ToArray();
        }
    }

    /// <summary>A TDS TYPE_INFO, with reading and writing of values of that type.</summary>
    internal sealed class WireType
    {
        internal const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F;
        internal const byte Guid = 0x24, Date = 0x28, Time = 0x29, DateTime2 = 0x2A, DateTimeOffset = 0x2B, Null = 0x1F;
        internal const byte BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF;
        internal const byte Xml = 0xF1, Text = 0x23, NText = 0x63, Image = 0x22;

        private static readonly Dictionary<byte, (byte Code, int Length)> FixedTypes = new Dictionary<byte, (byte, int)>
        {
            [0x30] = (IntN, 1), [0x34] = (IntN, 2), [0x38] = (IntN, 4), [0x7F] = (IntN, 8), [0x32] = (BitN, 1), [0x3B] = (FltN, 4),
            [0x3E] = (FltN, 8), [0x3C] = (MoneyN, 8), [0x7A] = (MoneyN, 4), [0x3D] = (DateTimeN, 8), [0x3A] = (DateTimeN, 4),
        };

        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        /// <summary>The nullable type code (a fixed-length type maps to its nullable form).</summary>
        internal byte Code;

        /// <summary>A fixed-length type as sent: values carry no length.</summary>
        internal bool Fixed;

        internal int MaxLength;
        internal byte Precision;
        internal byte Scale;
        internal byte[] Collation;

        /// <summary>The TYPE_INFO bytes as the client sent them, echoed in RETURNVALUE.</summary>
        internal byte[] Raw;

        private bool Plp => Code == Xml || (MaxLength == 0xFFFF && (Code == BigVarChar || Code == NVarChar || Code == BigVarBinary));

        private bool ShortLength => Code == BigVarChar || Code == BigChar || Code == NVarChar || Code == NChar || Code == BigVarBinary || Code == BigBinary;

        internal static WireType Read(TdsReader r)
        {
            int start = r.Position;
            byte code = r.Byte();
            var t = new WireType { Code = code };
            if (FixedTypes.TryGetValue(code, out (byte Code, int Length) f))
            {
                t.Code = f.Code;
                t.MaxLength = f.Length;
                t.Fixed = true;
            }
            else
            {
                switch (code)
                {
                    case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid:
                        t.MaxLength = r.Byte();
                        break;
                    case DecimalN: case NumericN:
                        t.MaxLength = r.Byte();
                        t.Precision = r.Byte();
                        t.Scale = r.Byte();
                        break;
                    case Time: case DateTime2: case DateTimeOffset:
                        t.Scale = r.Byte();
                        break;
                    case Date: case Null:
                        break;
                    case BigVarChar: case BigChar: case NVarChar: case NChar:
                        t.MaxLength = r.UInt16();
                        t.Collation = r.Bytes(5);
                        break;
                    case BigVarBinary: case BigBinary:
                        t.MaxLength = r.UInt16();
                        break;
                    case Text: case NText:
                        t.MaxLength = r.Int32();
                        t.Collation = r.Bytes(5);
                        break;
                    case Image:
                        t.MaxLength = r.Int32();
                        break;
                    case Xml:
                        // When the xml TYPE_INFO names a schema collection, its database, owner
                        // and collection names are read and dropped, so values are never checked
                        // against a schema. A real server validates typed xml against that
                        // collection.
                        if (r.Byte() != 0)
                        {
                            r.BVarChar();
                            r.BVarChar();
                            r.UsVarChar();
                        }
                        break;
                    default:
                        // Types outside this switch are rejected, including sql_variant,
                        // user-defined types and table-valued parameters, all of which a real SQL
                        // Server accepts.
                        throw new NotSupportedException("The stand-in does not support TDS type 0x" + code.ToString("X2") + ".");
                }
            }
            t.Raw = r.Slice(start, r.Position - start);
            return t;
        }

        /// <summary>The column type for a DataColumn, from its .NET type and, for some, its values.</summary>
        internal static WireType ForColumn(DataColumn column)
        {
            // A real server describes result columns by the SQL types the query declares. Here the
            // type comes from the column's .NET type and the values present in non-deleted rows.
            // Decimal is always precision 38, with the largest scale found among the values.
            // DateTime becomes datetime only if every value fits it exactly, and datetime2(7)
            // otherwise. byte[] becomes varbinary(8000), or varbinary(max) if any value is longer
            // than 8000 bytes. Every other type is sent as nvarchar(4000) text, or nvarchar(max)
            // once any value exceeds 4000 characters.
            Type type = column.DataType;
            List<object> values = column.Table.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted)
                .Select(row => row[column])
                .Where(v => v != null && !(v is DBNull))
                .ToList();
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
            {
                return new WireType { Code = IntN, MaxLength = type == typeof(int) ? 4 : type == typeof(long) ? 8 : type == typeof(short) ? 2 : 1 };
            }
            if (type == typeof(bool))
            {
                return new WireType { Code = BitN, MaxLength = 1 };
            }
            if (type == typeof(decimal))
            {
                byte scale = values.Select(v => (byte)((decimal.GetBits((decimal)v)[3] >> 16) & 0xFF)).DefaultIfEmpty((byte)0).Max();
                return new WireType { Code = DecimalN, MaxLength = 17, Precision = 38, Scale = scale };
            }
            if (type == typeof(double) || type == typeof(float))
            {
                return new WireType { Code = FltN, MaxLength = type == typeof(double) ? 8 : 4 };
            }
            if (type == typeof(DateTime))
            {
                bool exact = values.All(v => (DateTime)v >= SqlDateTime.MinValue.Value && new SqlDateTime((DateTime)v).Value == (DateTime)v);
                return exact ? new WireType { Code = DateTimeN, MaxLength = 8 } : new WireType { Code = DateTime2, Scale = 7 };
            }
            if (type == typeof(System.DateTimeOffset))
            {
                return new WireType { Code = DateTimeOffset, Scale = 7 };
            }
            if (type == typeof(TimeSpan))
            {
                return new WireType { Code = Time, Scale = 7 };
            }
            if (type == typeof(System.Guid))
            {
                return new WireType { Code = Guid, MaxLength = 16 };
            }
            if (type == typeof(byte[]))
            {
                return new WireType { Code = BigVarBinary, MaxLength = values.Any(v => ((byte[])v).Length > 8000) ? 0xFFFF : 8000 };
            }
            bool max = values.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000);
            return new WireType { Code = NVarChar, MaxLength = max ? 0xFFFF : 8000, Collation = Tds.Collation };
        }

        internal void WriteInfo(TdsWriter w)
        {
            if (Raw != null)
            {
                w.Bytes(Raw);
                return;
            }
            w.Byte(Code);
            switch (Code)
            {
                case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case Guid:
                    w.Byte(MaxLength);
                    break;
                case DecimalN: case NumericN:
                    w.Byte(MaxLength);
                    w.Byte(Precision);
                    w.Byte(Scale);
                    break;
                case Time: case DateTime2: case DateTimeOffset:
                    w.Byte(Scale);
                    break;
                case NVarChar:
                    w.UInt16(MaxLength);
                    w.Bytes(Collation);
                    break;
                case BigVarBinary:
                    w.UInt16(MaxLength);
                    break;
            }
        }

        internal object ReadValue(TdsReader r)
        {
            byte[] data;
            if (Code == Null)
            {
                return DBNull.Value;
            }
            if (Plp)
            {
                data = ReadPlp(r);
            }
            else if (ShortLength)
            {
                int length = r.UInt16();
                data = length == 0xFFFF ? null : r.Bytes(length);
            }
            else if (Code == Text || Code == NText || Code == Image)
            {
                int length = r.Int32();
                data = length < 0 ? null : r.Bytes(length);
            }
            else
            {
                int length = Fixed ? MaxLength : r.Byte();
                data = length == 0 ? null : r.Bytes(length);
            }
            return data == null ? DBNull.Value : Decode(data);
        }

        private object Decode(byte[] b)
        {
            switch (Code)
            {
                case IntN:
                    if (b.Length == 1)
                    {
                        return b[0];
                    }
                    return b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? (object)BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                case BitN:
                    return b[0] != 0;
                case FltN:
                    return b.Length == 4 ? (object)BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                case MoneyN:
                    return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case DateTimeN:
                    if (b.Length == 4)
                    {
                        return SqlEpoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    }
                    return new SqlDateTime(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4)).Value;
                case Guid:
                    return new System.Guid(b);
                case DecimalN: case NumericN:
                    var m = new byte[12];
                    Array.Copy(b, 1, m, 0, Math.Min(12, b.Length - 1));
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, Scale);
                case Date:
                    return DateTime.MinValue.AddDays(Unsigned(b, 0, 3));
                case Time:
                    return new TimeSpan(Unsigned(b, 0, b.Length) * Ticks(Scale));
                case DateTime2:
                    return DateTime.MinValue.AddDays(Unsigned(b, b.Length - 3, 3)).AddTicks(Unsigned(b, 0, b.Length - 3) * Ticks(Scale));
                case DateTimeOffset:
                    int time = b.Length - 5;
                    DateTime utc = DateTime.MinValue.AddDays(Unsigned(b, time, 3)).AddTicks(Unsigned(b, 0, time) * Ticks(Scale));
                    TimeSpan offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, time + 3));
                    return new System.DateTimeOffset(DateTime.SpecifyKind(utc + offset, DateTimeKind.Unspecified), offset);
                case Xml:
                    return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
                case NVarChar: case NChar: case NText:
                    return Encoding.Unicode.GetString(b);
                case BigVarChar: case BigChar: case Text:
                    return Tds.EncodingOf(Collation).GetString(b);
                default:
                    return b;
            }
        }

        internal void WriteValue(TdsWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                WriteNull(w);
                return;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (Code)
            {
                case IntN:
                    Small(w, LittleEndian(Convert.ToInt64(value, inv), MaxLength));
                    break;
                case BitN:
                    Small(w, new[] { (byte)(Convert.ToBoolean(value, inv) ? 1 : 0) });
                    break;
                case FltN:
                    Small(w, MaxLength == 4 ? BitConverter.GetBytes(Convert.ToSingle(value, inv)) : BitConverter.GetBytes(Convert.ToDouble(value, inv)));
                    break;
                case MoneyN:
                    long money = (long)Math.Round(Convert.ToDecimal(value, inv) * 10000m);
                    Small(w, MaxLength == 4 ? BitConverter.GetBytes((int)money) : BitConverter.GetBytes((int)(money >> 32)).Concat(BitConverter.GetBytes((int)money)).ToArray());
                    break;
                case DateTimeN:
                    DateTime moment = Convert.ToDateTime(value, inv);
                    if (MaxLength == 4)
                    {
                        var minutes = (int)Math.Round((moment - SqlEpoch).TotalMinutes);
                        Small(w, LittleEndian(minutes / 1440, 2).Concat(LittleEndian(minutes % 1440, 2)).ToArray());
                    }
                    else
                    {
                        var sql = new SqlDateTime(moment);
                        Small(w, BitConverter.GetBytes(sql.DayTicks).Concat(BitConverter.GetBytes(sql.TimeTicks)).ToArray());
                    }
                    break;
                case Guid:
                    Small(w, (value is System.Guid g ? g : System.Guid.Parse(value.ToString())).ToByteArray());
                    break;
                case DecimalN: case NumericN:
                    Small(w, DecimalBytes(Convert.ToDecimal(value, inv), Scale));
                    break;
                case Date:
                    Small(w, LittleEndian(DaysOf(Convert.ToDateTime(value, inv)), 3));
                    break;
                case Time:
                    TimeSpan span = value is TimeSpan ts ? ts : Convert.ToDateTime(value, inv).TimeOfDay;
                    Small(w, LittleEndian(span.Ticks / Ticks(Scale), TimeLength(Scale)));
                    break;
                case DateTime2:
                    DateTime stamp = Convert.ToDateTime(value, inv);
                    Small(w, LittleEndian(stamp.TimeOfDay.Ticks / Ticks(Scale), TimeLength(Scale)).Concat(LittleEndian(DaysOf(stamp), 3)).ToArray());
                    break;
                case DateTimeOffset:
                    System.DateTimeOffset dto = value is System.DateTimeOffset d ? d : new System.DateTimeOffset(Convert.ToDateTime(value, inv));
                    DateTime u = dto.UtcDateTime;
                    Small(w, LittleEndian(u.TimeOfDay.Ticks / Ticks(Scale), TimeLength(Scale))
                        .Concat(LittleEndian(DaysOf(u), 3))
                        .Concat(LittleEndian((long)dto.Offset.TotalMinutes, 2)).ToArray());
                    break;
                case Xml:
                    WritePlp(w, Encoding.Unicode.GetBytes(Convert.ToString(value, inv)));
                    break;
                case NVarChar: case NChar: case NText:
                    Long(w, Encoding.Unicode.GetBytes(Convert.ToString(value, inv)));
                    break;
                case BigVarChar: case BigChar: case Text:
                    Long(w, Tds.EncodingOf(Collation).GetBytes(Convert.ToString(value, inv)));
                    break;
                default:
                    Long(w, value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, inv)));
                    break;
            }
        }

        private void WriteNull(TdsWriter w)
        {
            if (Plp)
            {
                w.Int64(-1);
            }
            else if (ShortLength)
            {
                w.UInt16(0xFFFF);
            }
            else if (Fixed)
            {
                w.Bytes(new byte[MaxLength]);
            }
            else
            {
                w.Byte(0);
            }
        }

        private void Small(TdsWriter w, byte[] data)
        {
            if (!Fixed)
            {
                w.Byte(data.Length);
            }
            w.Bytes(data);
        }

        private void Long(TdsWriter w, byte[] data)
        {
            if (Plp)
            {
                WritePlp(w, data);
            }
            else if (ShortLength)
            {
                w.UInt16(data.Length);
                w.Bytes(data);
            }
            else
            {
                w.Byte(16);
                w.Bytes(new byte[24]);
                w.Int32(data.Length);
                w.Bytes(data);
            }
        }

        private static void WritePlp(TdsWriter w, byte[] data)
        {
            w.Int64(data.Length);
            if (data.Length > 0)
            {
                w.Int32(data.Length);
                w.Bytes(data);
            }
            w.Int32(0);
        }

        private static byte[] ReadPlp(TdsReader r)
        {
            if (r.Int64() == -1)
            {
                return null;
            }
            var data = new MemoryStream();
            for (int chunk = r.Int32(); chunk != 0; chunk = r.Int32())
            {
                data.Write(r.Bytes(chunk));
            }
            return data.ToArray();
        }

        private static byte[] DecimalBytes(decimal value, int scale)
        {
            value = Math.Round(value, scale, MidpointRounding.AwayFromZero);
            int[] bits = decimal.GetBits(value);
            int valueScale = (bits[3] >> 16) & 0xFF;
            var magnitude = new BigInteger(new ReadOnlySpan<byte>(bits.Take(3).SelectMany(BitConverter.GetBytes).ToArray()), isUnsigned: true);
            magnitude *= BigInteger.Pow(10, scale - valueScale);
            var result = new byte[17];
            result[0] = (byte)(value < 0 ? 0 : 1);
            magnitude.TryWriteBytes(result.AsSpan(1), out _, isUnsigned: true);
            return result;
        }

        private static long Unsigned(byte[] b, int start, int count)
        {
            long value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                value = (value << 8) | b[start + i];
            }
            return value;
        }

        private static byte[] LittleEndian(long value, int count)
        {
            var bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = (byte)(value >> (8 * i));
            }
            return bytes;
        }

        private static long Ticks(int scale)
        {
            long factor = 1;
            for (int i = scale; i < 7; i++)
            {
                factor *= 10;
            }
            return factor;
        }

        private static int TimeLength(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

        private static long DaysOf(DateTime value) => (value.Date - DateTime.MinValue).Days;
    }
}
