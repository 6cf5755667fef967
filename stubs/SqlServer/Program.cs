// Stand-in for Microsoft SQL Server: starts the TDS server of this folder on 127.0.0.1 and serves until killed.
// Its port is the first argument (1433 when none is given).
using System;
using System.Text;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var server = new TdsServer(args.Length > 0 ? int.Parse(args[0]) : 1433);
            server.Start();
            Console.WriteLine("-- SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
