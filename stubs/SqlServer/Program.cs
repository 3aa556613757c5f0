// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// Program.cs: arguments, database build from SQL/Build/*.sql, TCP listener, and one TDS 7.4 conversation per client.
// Usage: dotnet SqlServer.dll <port> <SQL/Build folder or -> [dbfile]
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

/// <summary>
/// Builds or reopens a SQLite-backed database, running the build scripts only when it holds no
/// tables yet. It then accepts loopback TCP clients, each on its own background thread, and answers
/// their TDS messages through a Session made at login.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: SqlServer <port> <SQL/Build folder or -> [dbfile]"); return 2;
        }
        string build = args.Length > 1 ? args[1] : "-";
        string file = args.Length > 2 ? args[2] : null;
        bool fresh = true;
        if (file == null)
        {   // "in memory": a file on the RAM disk when there is one, removed at start
            file = Path.Combine(Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath(), $"sqlserver-stub-{port}.db");
            foreach (var x in new[] { "", "-wal", "-shm" }) if (File.Exists(file + x)) File.Delete(file + x);
        }
        else fresh = !File.Exists(file) || new FileInfo(file).Length == 0;
        Session.Init(file);
        if (!fresh && HasBuilt()) Console.WriteLine($"using existing database {file} (build scripts not re-run)");
        else if (build != "-") BuildDatabase(build);
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start(100);
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
        }
    }

    static bool HasBuilt()
    {
        var s = new Session();
        using var cmd = s.Db.CreateCommand(); cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '__stub%'";
        return (long)cmd.ExecuteScalar() > 0;
    }

    /// <summary>Runs every *.sql file of the folder in name order, batch by batch (GO lines), as a real server would.</summary>
    static void BuildDatabase(string dir)
    {
        if (!Directory.Exists(dir)) { Console.Error.WriteLine($"warning: build folder {dir} not found; starting with an empty database"); return; }
        var s = new Session(); int ok = 0, bad = 0;
        foreach (var f in Directory.GetFiles(dir, "*.sql").OrderBy(x => Path.GetFileName(x), StringComparer.OrdinalIgnoreCase))
        {
            var text = File.ReadAllText(f, Encoding.UTF8);
            foreach (var batch in TSql.SplitGo(text))
            {
                s.Out = new TdsWriter();
                s.RunBatch(batch);
                var err = FirstError(s.Out.M.ToArray());
                if (err != null) { bad++; Console.Error.WriteLine($"{Path.GetFileName(f)}: {err}\n  in batch: {Short(batch)}"); } else ok++;
            }
        }
        if (s.TranCount > 0) s.Reset();
        Console.WriteLine($"database built from {dir}: {ok} batches ok, {bad} with errors");
    }
    static string Short(string s) { s = s.Trim().Replace('\n', ' '); return s.Length > 160 ? s.Substring(0, 160) + "..." : s; }

    static string FirstError(byte[] tokens)
    {
        for (int i = 0; i + 3 < tokens.Length; i++)
            if (tokens[i] == 0xAA)
            {
                var r = new TdsReader(tokens, i + 3); int num = (int)r.U32(); r.U8(); r.U8();
                return $"error {num}: {r.UStr(r.U16())}";
            }
        return null;
    }

    static readonly byte[] PreloginReply = {
        0x00, 0x00, 0x1a, 0x00, 0x06, 0x01, 0x00, 0x20, 0x00, 0x01, 0x02, 0x00, 0x21, 0x00, 0x01, 0x03,
        0x00, 0x22, 0x00, 0x00, 0x04, 0x00, 0x22, 0x00, 0x01, 0xff, 0x0d, 0x00, 0x0f, 0xa1, 0x00, 0x00,
        0x02, 0x00, 0x00 };

    static void Serve(TcpClient client)
    {
        client.NoDelay = true;
        Session s = null; int packetSize = 4096;
        try
        {
            using var ns = client.GetStream();
            while (true)
            {
                var msg = TdsIO.ReadMessage(ns);
                if (msg == null) break;
                var (type, status, data) = msg.Value;
                if ((status & 0x02) != 0) continue; // IGNORE: the client cancelled this message
                var w = s?.Out ?? new TdsWriter();
                switch (type)
                {
                    case 0x12: w.Raw(PreloginReply); w.Send(ns, 4096); continue;
                    case 0x10:
                        {
                            var r = new TdsReader(data);
                            r.P = 8; packetSize = (int)r.U32(); if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
                            r.P = 68; int ib = r.U16(), cch = r.U16();
                            string db = cch > 0 ? Encoding.Unicode.GetString(data, ib, cch * 2) : "AXData";
                            // Any LOGIN7 is accepted because the user name and password are never
                            // read, whereas SQL Server authenticates the login. When the login
                            // names no database, a fixed one is used instead of the login's
                            // default database.
                            s = new Session { Database = db, LoginDb = db }; w = s.Out;
                            w.EnvChangeStr(1, db, "master");
                            w.EnvChange(7, ColType.Collation, Array.Empty<byte>());
                            w.EnvChangeStr(2, "us_english", "");
                            var ack = new TdsWriter(); ack.U8(1); ack.Raw(new byte[] { 0x74, 0, 0, 4 }); ack.BVarChar("Microsoft SQL Server"); ack.Raw(new byte[] { 13, 0, 0x0f, 0xa1 });
                            w.U8(0xAD); w.U16((int)ack.M.Length); w.Raw(ack.M.ToArray());
                            w.EnvChangeStr(4, packetSize.ToString(), "4096");
                            w.Done(0xFD, 0, 0, 0);
                            w.Send(ns, packetSize);
                            continue;
                        }
                    case 0x06: w.M.SetLength(0); w.Done(0xFD, TdsWriter.DONE_ATTN, 0, 0); w.Send(ns, packetSize); continue;
                }
                if (s == null) { w.Error(18456, 1, 14, "Login failed: LOGIN7 expected."); w.Done(0xFD, 2, 0, 0); w.Send(ns, packetSize); break; }
                if ((status & 0x08) != 0 || (status & 0x10) != 0) s.Reset();
                bool rpc = type == 0x03;
                try
                {
                    switch (type)
                    {
                        case 0x01:
                            {
                                var r = new TdsReader(data); int hl = (int)r.U32(); r.P = hl;
                                s.RunBatch(Encoding.Unicode.GetString(data, hl, data.Length - hl));
                                break;
                            }
                        case 0x03: Rpc(s, data); break;
                        case 0x0E: Tm(s, data); break;
                        case 0x07: s.BulkLoad(data); break;
                        default: throw new TdsException(8009, $"Unsupported TDS message type 0x{type:X2}.", 20);
                    }
                }
                catch (Exception ex)
                {
                    var e = Session.Wrap(ex);
                    s.Out.Error(e.Number, 1, e.Class, e.Message);
                    s.Out.Done(rpc ? (byte)0xFE : (byte)0xFD, TdsWriter.DONE_ERROR, 0, 0);
                }
                if (!s.Out.EndsWithDone) s.Out.Done(rpc ? (byte)0xFE : (byte)0xFD, 0, 0, 0);
                s.Out.ClearLastMore();
                s.Out.Send(ns, packetSize);
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
        finally
        {
            try { if (s != null) { s.Reset(); s.Db.Dispose(); } } catch { }
            client.Close();
        }
    }

    /// <summary>RPC: sp_executesql (ProcID 10) or a named procedure, with typed and output parameters.</summary>
    static void Rpc(Session s, byte[] data)
    {
        var r = new TdsReader(data); int hl = (int)r.U32(); r.P = hl;
        while (!r.End)
        {
            string name; int nl = r.U16();
            if (nl == 0xFFFF)
            {
                int id = r.U16();
                name = id switch { 10 => "sp_executesql", 1 => "sp_cursor", 2 => "sp_cursoropen", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_proc" + id };
            }
            else name = r.UStr(nl);
            r.U16(); // option flags
            var ps = new List<(string name, object value, bool output, string outVar)>(); var types = new List<ColType>();
            while (!r.End && r.B[r.P] != 0xFF && r.B[r.P] != 0xFE && r.B[r.P] != 0x80)
            {
                var pn = r.BVarChar(); byte st = r.U8(); var ct = ColType.Read(r); var v = ct.ReadValue(r);
                ps.Add((pn == "" ? null : pn, v, (st & 1) != 0, null)); types.Add(ct);
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && ps.Count > 0) { ps[0] = (null, ps[0].value, false, null); if (ps.Count > 1 && ps[1].name == null) ps[1] = (null, ps[1].value, false, null); }
            var (ret, outs) = s.CallProc(TSql.CleanName(name), ps, new Frame(), fromRpc: true);
            s.Out.ReturnStatus((int)ret);
            for (int i = 0; i < ps.Count; i++)
            {
                if (!ps[i].output) continue;
                outs.TryGetValue(ps[i].name ?? "", out var ov);
                var ct = types[i]; if (ct.Kind is TK.VarChar or TK.Text or TK.NText) ct = new ColType { Kind = TK.NVarChar, Size = 8000, Max = ct.Max };
                if (ct.Kind == TK.Image) ct = ColType.Of(TK.VarBinary);
                object cv; try { cv = ct.Convert(ov); } catch { cv = null; }
                s.Out.ReturnValue(i, ps[i].name, ct, cv);
            }
            bool more = !r.End;
            s.Out.Done(0xFE, (more ? TdsWriter.DONE_MORE : 0) | (s.TranCount > 0 ? TdsWriter.DONE_INXACT : 0), 0xE0, 0);
            if (more) r.U8();
        }
    }

    /// <summary>Transaction manager request (SqlTransaction): begin 5, commit 7, rollback 8, save 9.</summary>
    static void Tm(Session s, byte[] data)
    {
        var r = new TdsReader(data); int hl = (int)r.U32(); r.P = hl;
        int req = r.U16();
        switch (req)
        {
            case 5: s.BeginTran(); break;
            case 7:
                {
                    r.Bytes(r.U8()); int flags = r.End ? 0 : r.U8();
                    while (s.TranCount > 1) s.CommitTran();
                    s.CommitTran(); if ((flags & 1) != 0) s.BeginTran(); break;
                }
            case 8:
                {
                    // The transaction name is read but not used, so the whole transaction is
                    // rolled back. SQL Server, by contrast, rolls back only to the named savepoint
                    // when a name is given.
                    var name = Encoding.Unicode.GetString(r.Bytes(r.U8())); int flags = r.End ? 0 : r.U8();
                    s.RollbackTran(); if ((flags & 1) != 0) s.BeginTran(); break;
                }
            // A save request does nothing here, whereas SQL Server sets a savepoint.
            case 9: break;
            default: break;
        }
        s.Out.Done(0xFD, 0, 0, 0);
    }
}
