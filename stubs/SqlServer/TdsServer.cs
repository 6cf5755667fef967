// Stand-in for Microsoft SQL Server, a host these machines lack: a TDS 7.4 server on 127.0.0.1 whose databases hold
// no rows and keep nothing. It takes any SQL login and any database name, answers each statement of a batch or an
// RPC as an empty server would (SqlText), begins, commits and rolls back transactions, and prints each statement it
// receives on one line of its standard output.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public sealed class TdsServer
    {
        readonly TcpListener listener;

        /// <summary>A server on 127.0.0.1 at the given port; 0 takes a free one.</summary>
        public TdsServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => new TdsSession(client).Run()) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }

    /// <summary>One client connection: reads its messages and writes the answers.</summary>
    sealed class TdsSession
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TransactionManager = 0x0E, Attention = 0x06;
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort DoneMore = 0x01, DoneInXact = 0x04, DoneCount = 0x10, DoneAttn = 0x20;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly string[] ProcNames = { null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
            "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute",
            "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };
        static long lastTransaction;

        readonly TcpClient client;
        readonly Stream stream;
        int packetSize = 4096;
        byte packetId;
        string database = "master";
        long transaction;

        public TdsSession(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                using (client)
                {
                    for (byte[] body; (body = ReadMessage(out byte type)) != null; )
                    {
                        var w = new TokenWriter();
                        switch (type)
                        {
                            case PreLogin: Send(PreLoginAnswer()); continue;
                            case Login7: Login(body, w); break;
                            case SqlBatch: int headers = Headers(body); Statements(Encoding.Unicode.GetString(body, headers, body.Length - headers), w, Done); break;
                            case Rpc: CallProcedure(body, w); break;
                            case TransactionManager: Transaction(body, w); break;
                            case Attention: w.Done(Done, DoneAttn, 0, 0); break;
                        }
                        Send(w.Finish());
                        if (type == Login7) packetSize = NegotiatedSize(body);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.WriteLine("-- connection closed: " + e.Message); }
        }

        static int Headers(byte[] body) => BitConverter.ToInt32(body, 0);

        static int NegotiatedSize(byte[] login)
        {
            int size = BitConverter.ToInt32(login, 8);
            return size >= 512 && size <= 32767 ? size : 4096;
        }

        static byte[] PreLoginAnswer()
        {
            // VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID (empty), MARS off.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int k = 0; k < options.Length; k++)
            {
                ms.WriteByte((byte)k);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte((byte)(options[k].Length >> 8)); ms.WriteByte((byte)options[k].Length);
                offset += options[k].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] o in options) ms.Write(o, 0, o.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Any login succeeds here: the user name and password are never read, and the requested
        /// database is taken as given. SQL Server rejects a login with wrong credentials or a
        /// database it cannot open.
        /// </summary>
        void Login(byte[] body, TokenWriter w)
        {
            int at = BitConverter.ToUInt16(body, 68), length = BitConverter.ToUInt16(body, 70);
            if (length > 0) database = Encoding.Unicode.GetString(body, at, length * 2);
            w.EnvChange(1, Encoding.Unicode.GetBytes(database), Encoding.Unicode.GetBytes("master"), true);
            w.EnvChange(7, Collation, new byte[0], false);
            w.EnvChange(4, Encoding.Unicode.GetBytes(NegotiatedSize(body).ToString()), Encoding.Unicode.GetBytes("4096"), true);
            // The version is fixed at 15.0.2000, whatever the client expects; SQL Server reports
            // its own build.
            w.LoginAck("SQL Server stand-in", new byte[] { 15, 0, 0x07, 0xD0 });
            w.Done(Done, 0, 0, 0);
            Console.WriteLine("-- login to " + database);
        }

        void Statements(string sql, TokenWriter w, byte doneToken)
        {
            var tokens = SqlText.Tokenize(sql);
            foreach (SqlStatement st in SqlText.Split(tokens))
            {
                Console.WriteLine(SqlText.OneLine(sql, tokens, st));
                foreach (StatementAnswer a in SqlText.Answers(tokens, st))
                {
                    if (a.Database != null)
                    {
                        w.EnvChange(1, Encoding.Unicode.GetBytes(a.Database), Encoding.Unicode.GetBytes(database), true);
                        database = a.Database;
                    }
                    if (a.Columns != null) w.Result(a.Columns, a.HasRow, Collation);
                    ushort status = (ushort)(DoneMore | (a.RowCount.HasValue ? DoneCount : 0) | (transaction != 0 ? DoneInXact : 0));
                    w.Done(doneToken, status, a.CurCmd, a.RowCount ?? 0);
                }
            }
        }

        void CallProcedure(byte[] body, TokenWriter w)
        {
            int p = Headers(body);
            int nameLength = BitConverter.ToUInt16(body, p);
            string name;
            if (nameLength == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(body, p + 2);
                name = id < ProcNames.Length ? ProcNames[id] : "proc " + id;
                p += 4;
            }
            else
            {
                name = Encoding.Unicode.GetString(body, p + 2, nameLength * 2);
                p += 2 + nameLength * 2;
            }
            p += 2;
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                Statements(FirstParameterText(body, p), w, DoneInProc);
            else
                Console.WriteLine("EXEC " + name);
            // Any procedure other than sp_executesql is only printed and answered with return
            // status 0 and no rows or output parameters; SQL Server would run it and could return
            // results or errors.
            w.ReturnStatus(0);
            w.Done(DoneProc, (ushort)(transaction != 0 ? DoneInXact : 0), 0, 0);
        }

        /// <summary>The text of the RPC's first parameter: NVARCHAR (PLP when long), NTEXT, or their single-byte kinds.</summary>
        static string FirstParameterText(byte[] body, int p)
        {
            p += 1 + body[p] * 2 + 1;
            byte type = body[p++];
            bool wide = type == 0xE7 || type == 0xEF || type == 0x63;
            Encoding encoding = wide ? Encoding.Unicode : Encoding.GetEncoding(1252);
            var data = new MemoryStream();
            if (type == 0x63 || type == 0x23)
            {
                p += 4 + 5;
                int length = BitConverter.ToInt32(body, p);
                if (length > 0) data.Write(body, p + 4, length);
            }
            else if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF)
            {
                int max = BitConverter.ToUInt16(body, p);
                p += 2 + 5;
                if (max != 0xFFFF)
                {
                    int length = BitConverter.ToUInt16(body, p);
                    if (length != 0xFFFF) data.Write(body, p + 2, length);
                }
                else if (BitConverter.ToUInt64(body, p) != ulong.MaxValue)
                {
                    for (p += 8; ; )
                    {
                        int chunk = BitConverter.ToInt32(body, p);
                        if (chunk == 0) break;
                        data.Write(body, p + 4, chunk);
                        p += 4 + chunk;
                    }
                }
            }
            return encoding.GetString(data.ToArray());
        }

        void Transaction(byte[] body, TokenWriter w)
        {
            int request = BitConverter.ToUInt16(body, Headers(body));
            // Only begin (5), commit (7) and rollback (8) change state here; any other
            // transaction-manager request, such as a save point or a promote, gets only a DONE,
            // where SQL Server acts on it.
            if (request == 5)
            {
                transaction = Interlocked.Increment(ref lastTransaction);
                w.EnvChange(8, BitConverter.GetBytes(transaction), new byte[0], false);
                Console.WriteLine("BEGIN TRANSACTION");
            }
            else if (request == 7 || request == 8)
            {
                w.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transaction), false);
                transaction = 0;
                Console.WriteLine(request == 7 ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION");
            }
            w.Done(Done, 0, 0, 0);
        }

        byte[] ReadMessage(out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadFully(header)) return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(data)) return null;
                message.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) <= 0) return false;
            return true;
        }

        void Send(byte[] payload)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(packetSize - 8, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = ++packetId;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
            stream.Flush();
        }
    }
}
