// Stands in for the central SQL Server: a TCP relay in front of PostgreSQL that speaks
// PostgreSQL's wire protocol on both sides and rewrites the T-SQL the program sends
// (in Query 'Q' and Parse 'P' messages only) into PostgreSQL's dialect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIns;

public sealed class SqlServerFront
{
    private readonly TcpListener listener;
    private readonly int backendPort;
    private static readonly bool Trace = Environment.GetEnvironmentVariable("STANDINS_TRACE") == "1";

    public SqlServerFront(int port, int backendPort)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        this.backendPort = backendPort;
    }

    public void Start() => Program.Serve(listener, Relay);

    private void Relay(TcpClient client)
    {
        TcpClient server = null;
        try
        {
            client.NoDelay = true;
            var fromClient = client.GetStream();
            byte[] startup = ReadStartup(fromClient);
            while (startup != null && startup.Length == 8 && (Int(startup, 4) == 80877103 || Int(startup, 4) == 80877104))
            {
                fromClient.WriteByte((byte)'N'); // no SSL, no GSS encryption
                startup = ReadStartup(fromClient);
            }
            if (startup == null) return;

            server = new TcpClient();
            server.NoDelay = true;
            server.Connect(IPAddress.Loopback, backendPort);
            var toServer = server.GetStream();
            toServer.Write(startup, 0, startup.Length);

            var back = server;
            new Thread(() => Copy(back.GetStream(), fromClient, client)) { IsBackground = true }.Start();

            var header = new byte[5];
            while (ReadExactly(fromClient, header, 5))
            {
                int length = Int(header, 1);
                var body = new byte[length - 4];
                if (!ReadExactly(fromClient, body, body.Length)) break;
                char type = (char)header[0];
                if (type == 'Q' || type == 'P')
                    body = RewriteMessage(type, body);
                var outHeader = new byte[5];
                outHeader[0] = header[0];
                PutInt(outHeader, 1, body.Length + 4);
                toServer.Write(outHeader, 0, 5);
                toServer.Write(body, 0, body.Length);
            }
        }
        catch (Exception) { }
        finally
        {
            client.Close();
            server?.Close();
        }
    }

    private static byte[] ReadStartup(Stream s)
    {
        var len = new byte[4];
        if (!ReadExactly(s, len, 4)) return null;
        int n = Int(len, 0);
        var packet = new byte[n];
        Array.Copy(len, packet, 4);
        return ReadExactly(s, packet, n - 4, 4) ? packet : null;
    }

    private static void Copy(Stream from, Stream to, TcpClient other)
    {
        var buffer = new byte[65536];
        try
        {
            int n;
            while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                to.Write(buffer, 0, n);
        }
        catch (Exception) { }
        other.Close();
    }

    private static bool ReadExactly(Stream s, byte[] buffer, int count, int offset = 0)
    {
        int end = offset + count;
        while (offset < end)
        {
            int n = s.Read(buffer, offset, end - offset);
            if (n <= 0) return false;
            offset += n;
        }
        return true;
    }

    private static int Int(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

    private static void PutInt(byte[] b, int at, int v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    // Q body: SQL NUL.  P body: statement name NUL, SQL NUL, parameter types.
    private static byte[] RewriteMessage(char type, byte[] body)
    {
        int start = 0;
        if (type == 'P') start = Array.IndexOf(body, (byte)0) + 1;
        int end = Array.IndexOf(body, (byte)0, start);
        if (start <= 0 && type == 'P' || end < 0) return body;
        string sql = Encoding.UTF8.GetString(body, start, end - start);
        string rewritten = Rewrite(sql);
        if (rewritten == sql) return body;
        if (Trace) Console.Error.WriteLine("T-SQL: " + sql + "\n   PG: " + rewritten);
        var sqlBytes = Encoding.UTF8.GetBytes(rewritten);
        var result = new byte[start + sqlBytes.Length + body.Length - end];
        Array.Copy(body, result, start);
        Array.Copy(sqlBytes, 0, result, start, sqlBytes.Length);
        Array.Copy(body, end, result, start + sqlBytes.Length, body.Length - end);
        return result;
    }

    public static string Rewrite(string sql) => Top(Convert(MapWords(sql)));

    // Word-level rewrites, applied outside string literals and quoted names.
    private static readonly (Regex, string)[] Words =
    {
        (new Regex(@"\bN?VARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "TEXT"),
        (new Regex(@"\bVARBINARY\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "BYTEA"),
        (new Regex(@"\bNVARCHAR\b", RegexOptions.IgnoreCase), "VARCHAR"),
        (new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase), "INT GENERATED BY DEFAULT AS IDENTITY"),
        (new Regex(@"\bDATETIME\b", RegexOptions.IgnoreCase), "TIMESTAMP(0)"),
    };

    /// <summary>
    /// SQL Server's DATETIME keeps fractions of a second, while TIMESTAMP(0) in PostgreSQL rounds
    /// to whole seconds. INT IDENTITY(1,1) becomes GENERATED BY DEFAULT, which accepts explicit ids
    /// that SQL Server refuses unless IDENTITY_INSERT is on. Only the (1,1) seed and step are
    /// rewritten.
    /// </summary>
    private static string MapWords(string sql)
    {
        var sb = new StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            int next = i;
            while (next < sql.Length && sql[next] != '\'' && sql[next] != '"') next++;
            string code = sql.Substring(i, next - i);
            foreach (var (regex, replacement) in Words) code = regex.Replace(code, replacement);
            sb.Append(code);
            int after = SkipQuoted(sql, next);
            sb.Append(sql, next, after - next);
            i = after;
        }
        return sb.ToString();
    }

    // CONVERT(varchar(n), x, 108) -> TO_CHAR(x, 'HH24:MI:SS');  CONVERT(type, x) -> CAST(x AS type)
    private static string Convert(string sql)
    {
        var sb = new StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            int after = SkipQuoted(sql, i);
            if (after > i) { sb.Append(sql, i, after - i); i = after; continue; }
            if (WordAt(sql, i, "CONVERT"))
            {
                int open = i + 7;
                while (open < sql.Length && char.IsWhiteSpace(sql[open])) open++;
                int close = open < sql.Length && sql[open] == '(' ? Close(sql, open) : -1;
                if (close > 0)
                {
                    var args = SplitArgs(sql, open + 1, close);
                    // SQL Server's CONVERT accepts many style codes. Only style 108 becomes a time
                    // string here, so a three-argument CONVERT with any other style reaches
                    // PostgreSQL unchanged.
                    if (args.Count == 3 && args[2].Trim() == "108")
                    {
                        sb.Append("TO_CHAR(").Append(Convert(args[1]).Trim()).Append(", 'HH24:MI:SS')");
                        i = close + 1;
                        continue;
                    }
                    if (args.Count == 2)
                    {
                        sb.Append("CAST(").Append(Convert(args[1]).Trim()).Append(" AS ").Append(args[0].Trim()).Append(')');
                        i = close + 1;
                        continue;
                    }
                }
            }
            sb.Append(sql[i]);
            i++;
        }
        return sb.ToString();
    }

    // SELECT TOP n ... [;]  ->  SELECT ... LIMIT n[;]   (also inside a parenthesised sub-select)
    private static readonly Regex TopClause = new Regex(@"\G\s+TOP\s*(\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);

    private static string Top(string sql)
    {
        int i = 0;
        while (i < sql.Length)
        {
            int after = SkipQuoted(sql, i);
            if (after > i) { i = after; continue; }
            if (WordAt(sql, i, "SELECT"))
            {
                var m = TopClause.Match(sql, i + 6);
                if (m.Success)
                {
                    string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                    int from = m.Index + m.Length;
                    int end = StatementEnd(sql, from);
                    string rest = sql.Substring(from, end - from);
                    string trimmed = rest.TrimEnd();
                    sql = sql.Substring(0, i + 6) + trimmed + " LIMIT " + n + rest.Substring(trimmed.Length) + sql.Substring(end);
                }
                i += 6;
                continue;
            }
            i++;
        }
        return sql;
    }

    // The end of the statement that starts before 'from': a ';' at its own depth, the ')' that
    // closes its enclosing parenthesis, or the end of the text.
    private static int StatementEnd(string sql, int from)
    {
        int depth = 0;
        for (int i = from; i < sql.Length; i++)
        {
            int after = SkipQuoted(sql, i);
            if (after > i) { i = after - 1; continue; }
            char c = sql[i];
            if (c == '(') depth++;
            else if (c == ')' && depth-- == 0) return i;
            else if (c == ';' && depth == 0) return i;
        }
        return sql.Length;
    }

    private static int Close(string sql, int open)
    {
        int depth = 0;
        for (int i = open; i < sql.Length; i++)
        {
            int after = SkipQuoted(sql, i);
            if (after > i) { i = after - 1; continue; }
            if (sql[i] == '(') depth++;
            else if (sql[i] == ')' && --depth == 0) return i;
        }
        return -1;
    }

    private static List<string> SplitArgs(string sql, int from, int to)
    {
        var args = new List<string>();
        int depth = 0, start = from;
        for (int i = from; i < to; i++)
        {
            int after = SkipQuoted(sql, i);
            if (after > i) { i = after - 1; continue; }
            char c = sql[i];
            if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ',' && depth == 0) { args.Add(sql.Substring(start, i - start)); start = i + 1; }
        }
        args.Add(sql.Substring(start, to - start));
        return args;
    }

    // If a quoted literal or name starts at i, the index just past it; otherwise i.
    private static int SkipQuoted(string sql, int i)
    {
        if (i >= sql.Length || (sql[i] != '\'' && sql[i] != '"')) return i;
        char q = sql[i];
        int j = i + 1;
        while (j < sql.Length)
        {
            if (sql[j] == q)
            {
                if (j + 1 < sql.Length && sql[j + 1] == q) { j += 2; continue; }
                return j + 1;
            }
            j++;
        }
        return sql.Length;
    }

    private static bool WordAt(string sql, int i, string word)
    {
        if (i + word.Length > sql.Length || string.Compare(sql, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
            return false;
        bool before = i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_');
        int e = i + word.Length;
        bool afterOk = e == sql.Length || !(char.IsLetterOrDigit(sql[e]) || sql[e] == '_');
        return before && afterOk;
    }
}
