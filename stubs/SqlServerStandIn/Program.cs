// A stand-in for Microsoft SQL Server, used because none runs here.
// Entry point: listens on 127.0.0.1 and serves each TDS connection on its own thread.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string data = Path.Combine(Directory.GetCurrentDirectory(), "sqldata");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            var engine = new Engine(data, AppContext.BaseDirectory);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SqlServerStandIn listening on 127.0.0.1:" + port + ", data " + data);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var t = new Thread(() => new TdsConnection(client, engine).Run()) { IsBackground = true };
                t.Start();
            }
        }
    }
}
