// Part of the SQL Server stand-in: writes the TDS tokens of one answer (ENVCHANGE, LOGINACK, COLMETADATA, ROW,
// RETURNSTATUS and the DONE family). The answer's last DONE clears DONE_MORE, as the client waits for that.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServer
{
    sealed class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        long lastDoneStatus = -1;

        public TokenWriter()
        {
            w = new BinaryWriter(ms);
        }

        /// <summary>ENVCHANGE: a string value is B_VARCHAR (a count of characters), a binary one B_VARBYTE.</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool characters)
        {
            int unit = characters ? 2 : 1;
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
            w.Write(type);
            w.Write((byte)(newValue.Length / unit));
            w.Write(newValue);
            w.Write((byte)(oldValue.Length / unit));
            w.Write(oldValue);
        }

        public void LoginAck(string serverName, byte[] version)
        {
            byte[] name = Encoding.Unicode.GetBytes(serverName);
            w.Write((byte)0xAD);
            // The TDS version in LOGINACK is fixed at 7.4 whatever the client asked for; SQL
            // Server answers with the version it agreed with the client.
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)serverName.Length);
            w.Write(name);
            w.Write(version);
        }

        /// <summary>COLMETADATA and, when asked, the one ROW of the columns' values.</summary>
        public void Result(List<ResultColumn> columns, bool row, byte[] collation)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            foreach (ResultColumn c in columns)
            {
                // Every column is described as nullable, text as NVARCHAR(4000) with the given
                // collation and numerics at precision 38, whatever the expression; SQL Server
                // reports each column's own type, length, precision and nullability.
                w.Write(0u);
                w.Write((ushort)0x0001);
                switch (c.Type)
                {
                    case ColumnType.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                    case ColumnType.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                    case ColumnType.Numeric: w.Write((byte)0x6C); w.Write((byte)17); w.Write((byte)38); w.Write((byte)Scale((decimal?)c.Value ?? 0m)); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(collation); break;
                }
                w.Write((byte)c.Name.Length);
                w.Write(Encoding.Unicode.GetBytes(c.Name));
            }
            if (!row) return;
            w.Write((byte)0xD1);
            foreach (ResultColumn c in columns)
            {
                if (c.Value == null)
                {
                    if (c.Type == ColumnType.NVarChar) w.Write((ushort)0xFFFF);
                    else w.Write((byte)0);
                    continue;
                }
                switch (c.Type)
                {
                    case ColumnType.Int: w.Write((byte)4); w.Write((int)c.Value); break;
                    case ColumnType.BigInt: w.Write((byte)8); w.Write((long)c.Value); break;
                    case ColumnType.Numeric:
                        int[] bits = decimal.GetBits((decimal)c.Value);
                        w.Write((byte)17);
                        w.Write((byte)(bits[3] < 0 ? 0 : 1));
                        w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                        break;
                    default:
                        byte[] text = Encoding.Unicode.GetBytes((string)c.Value);
                        w.Write((ushort)text.Length);
                        w.Write(text);
                        break;
                }
            }
        }

        static int Scale(decimal value) => (decimal.GetBits(value)[3] >> 16) & 0xFF;

        public void ReturnStatus(int status)
        {
            w.Write((byte)0x79);
            w.Write(status);
        }

        public void Done(byte token, ushort status, ushort curCmd, long rowCount)
        {
            w.Write(token);
            lastDoneStatus = ms.Position;
            w.Write(status);
            w.Write(curCmd);
            w.Write(rowCount);
        }

        /// <summary>The answer's bytes, its last DONE marked final (one is added when none was written).</summary>
        public byte[] Finish()
        {
            if (lastDoneStatus < 0) Done(0xFD, 0, 0, 0);
            w.Flush();
            byte[] bytes = ms.ToArray();
            bytes[lastDoneStatus] &= unchecked((byte)~0x01);
            return bytes;
        }
    }
}
