// Stand-in for Microsoft SQL Server (not the real server): a small TDS 7.4 server on 127.0.0.1 that
// answers the project's System.Data.SqlClient calls (PRELOGIN without encryption, LOGIN7, SQL batches,
// sp_executesql RPC calls) by running every statement in SQLite (Microsoft.Data.Sqlite); under SET FMTONLY ON it
// only compiles them.
// Usage: SqlServerStandIn <port> <database file> [<script run when the file does not exist yet>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static SqliteConnection db;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static void Main(string[] args)
    {
        bool isNew = !File.Exists(args[1]);
        db = new SqliteConnection("Data Source=" + args[1]);
        db.Open();
        if (isNew && args.Length > 2)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = File.ReadAllText(args[2]);
            cmd.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using var stream = client.GetStream();
            while (true)
            {
                byte[] message = ReadMessage(stream, out byte type);
                if (message == null) return;
                var output = new BinaryWriter(new MemoryStream());
                switch (type)
                {
                    case 0x12: WritePrelogin(output); break;
                    // Every LOGIN7 is acknowledged without being read, so any user name and
                    // password are accepted and the database is always reported as master; a real
                    // SQL Server authenticates the login and switches to the requested database.
                    case 0x10: WriteLoginAck(output); break;
                    case 0x01: Execute(output, Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null); break;
                    case 0x03: ExecuteRpc(output, message); break;
                    // An attention message gets a DONE with the attention bit and nothing is
                    // cancelled, because each batch has already finished before the next message
                    // is read; SQL Server stops the batch that is running.
                    case 0x06: WriteDone(output, 0x20, 0, 0); break;
                    default: WriteError(output, "Request type " + type + " is not served by the SQL Server stand-in."); WriteDone(output, 0x02, 0, 0); break;
                }
                WritePackets(stream, ((MemoryStream)output.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
        finally { client.Close(); }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        type = 0;
        while (true)
        {
            byte[] header = ReadExactly(stream, 8);
            if (header == null) return null;
            type = header[0];
            message.Write(ReadExactly(stream, (header[2] << 8 | header[3]) - 8));
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    static byte[] ReadExactly(Stream stream, int count)
    {
        byte[] buffer = new byte[count];
        for (int read = 0; read < count;)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return null;
            read += n;
        }
        return buffer;
    }

    static void WritePackets(Stream stream, byte[] data)
    {
        const int size = 4096 - 8;
        byte packetId = 1;
        for (int offset = 0; offset < data.Length || offset == 0; offset += size)
        {
            int length = Math.Min(size, data.Length - offset);
            bool last = offset + size >= data.Length;
            byte[] packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet);
            if (last) break;
        }
    }

    static int HeadersLength(byte[] message) => BitConverter.ToInt32(message, 0);

    static void WritePrelogin(BinaryWriter w)
    {
        // options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS, then the terminator
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            w.Write((byte)i);
            w.Write(BigEndian(offset));
            w.Write(BigEndian(values[i].Length));
            offset += values[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] value in values) w.Write(value);
    }

    static byte[] BigEndian(int value) => new[] { (byte)(value >> 8), (byte)value };

    static void WriteLoginAck(BinaryWriter w)
    {
        WriteEnvChange(w, 1, BVarChar("master"), BVarChar("master"));
        WriteEnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        WriteEnvChange(w, 4, BVarChar("4096"), BVarChar("4096"));
        byte[] name = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write(name);
        w.Write(new byte[] { 16, 0, 0, 0 });
        WriteDone(w, 0, 0, 0);
    }

    static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] BVarChar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

    static void WriteDone(BinaryWriter w, ushort status, ushort command, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void WriteError(BinaryWriter w, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = BVarChar("localhost");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
        // Every error goes out with number 50000, state 1 and severity 16, whatever SQLite
        // reported, whereas SQL Server sends the number of the specific error.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }

    // sp_executesql: the statement, its parameter declarations, then the values, bound by name
    static void ExecuteRpc(BinaryWriter w, byte[] message)
    {
        var r = new BinaryReader(new MemoryStream(message));
        r.ReadBytes(HeadersLength(message));
        ushort nameLength = r.ReadUInt16();
        // Only RPC calls by procedure id 10 (sp_executesql) are run; SQL Server runs any stored
        // procedure called by name or id.
        if (nameLength != 0xFFFF || r.ReadUInt16() != 10)
        {
            WriteError(w, "Only sp_executesql is served by the SQL Server stand-in.");
            WriteDone(w, 0x02, 0, 0);
            return;
        }
        r.ReadUInt16();
        var values = new List<KeyValuePair<string, object>>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
        }
        // The parameter declarations in the second value are skipped, so SQLite binds each value
        // with the type it was sent as, not the declared one.
        Execute(w, (string)values[0].Value, values.Skip(2));
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                ushort maxLength = r.ReadUInt16();
                r.ReadBytes(5);
                Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (maxLength == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var text = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) text.Write(r.ReadBytes(chunk));
                    return encoding.GetString(text.ToArray());
                }
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : encoding.GetString(r.ReadBytes(length));
            case 0x26: case 0x68: case 0x6D:
                r.ReadByte();
                byte size = r.ReadByte();
                if (size == 0) return null;
                byte[] bytes = r.ReadBytes(size);
                if (type == 0x68) return bytes[0] != 0 ? 1L : 0L;
                if (type == 0x6D) return size == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes);
                return size == 1 ? bytes[0] : size == 2 ? BitConverter.ToInt16(bytes) : size == 4 ? BitConverter.ToInt32(bytes) : BitConverter.ToInt64(bytes);
            default:
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served by the SQL Server stand-in.");
        }
    }

    // T-SQL forms of the given SQL that SQLite does not parse
    static string Rewrite(string sql) =>
        Regex.Replace(sql, @"convert\s*\(\s*int\s*,\s*([^()]*?)\s*\)", "cast($1 as integer)", RegexOptions.IgnoreCase);

    // SET FMTONLY ON / OFF (SqlClient's CommandBehavior.SchemaOnly): with ON the statements are compiled, not run
    static readonly Regex FormatOnly = new Regex(@"\s*set\s+fmtonly\s+(on|off)\s*;", RegexOptions.IgnoreCase);

    static void Execute(BinaryWriter w, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
    {
        // One SQLite connection serves every client, one batch at a time, so session settings and
        // transactions are shared across client connections instead of being kept per connection
        // as in SQL Server.
        lock (db)
        {
            try
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = Rewrite(FormatOnly.Replace(sql, ""));
                foreach (var p in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                if (FormatOnly.Matches(sql).Any(m => m.Groups[1].Value.ToLowerInvariant() == "on"))
                {
                    // Under FMTONLY ON only a DONE comes back, with no column metadata, whereas
                    // SQL Server returns the metadata of each result set the statements would
                    // produce.
                    cmd.Prepare();
                    WriteDone(w, 0, 0, 0);
                    return;
                }
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0) WriteResult(w, reader);
                } while (reader.NextResult());
                WriteDone(w, 0x10, 0, Math.Max(reader.RecordsAffected, 0));
            }
            catch (Exception exc) when (exc is SqliteException || exc is InvalidOperationException || exc is NotSupportedException)
            {
                WriteError(w, Regex.Replace(exc.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", RegexOptions.Singleline));
                WriteDone(w, 0x02, 0, 0);
            }
        }
    }

    // A column declared bit goes out as BIT, whole numbers as BIGINT, reals as FLOAT, the rest as NVARCHAR(MAX)
    static void WriteResult(BinaryWriter w, SqliteDataReader reader)
    {
        int count = reader.FieldCount;
        var rows = new List<object[]>();
        var declared = new string[count];
        for (int i = 0; i < count; i++) declared[i] = reader.GetDataTypeName(i).ToLowerInvariant();
        while (reader.Read())
        {
            var row = new object[count];
            reader.GetValues(row);
            rows.Add(row);
        }
        var types = new byte[count];
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            var values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
            types[i] = declared[i].Contains("bit") ? (byte)0x68
                : values.Count > 0 && values.All(v => v is long) ? (byte)0x26
                : values.Count > 0 && values.All(v => v is long || v is double) ? (byte)0x6D : (byte)0xE7;
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write(types[i]);
            if (types[i] == 0xE7) { w.Write((ushort)0xFFFF); w.Write(Collation); }
            else w.Write((byte)(types[i] == 0x68 ? 1 : 8));
            w.Write(BVarChar(reader.GetName(i)));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++) WriteValue(w, types[i], row[i]);
        }
        WriteDone(w, 0x11, 0xC1, rows.Count);
    }

    static void WriteValue(BinaryWriter w, byte type, object value)
    {
        if (type == 0xE7)
        {
            if (value == DBNull.Value) { w.Write(ulong.MaxValue); return; }
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            w.Write((ulong)text.Length);
            if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
            w.Write(0);
        }
        else if (value == DBNull.Value) w.Write((byte)0);
        else if (type == 0x68)
        {
            string text = value.ToString().ToLowerInvariant();
            w.Write((byte)1);
            w.Write((byte)(text == "1" || text == "true" ? 1 : 0));
        }
        else if (type == 0x26) { w.Write((byte)8); w.Write((long)value); }
        else { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
    }
}
