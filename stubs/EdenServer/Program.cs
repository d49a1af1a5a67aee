// Stand-in for the Eden home-automation server: command line entry. Listens on 127.0.0.1 only and runs
// until standard input closes or Ctrl+C.
using System;
using System.Threading;

namespace EdenServer
{
    public static class Program
    {
        const string Usage = "usage: EdenServer [--port N] [--user U] [--password P] [--max-clients N] [--parameters FILE] [--db FILE] [--folder DIR]";

        public static int Main(string[] args)
        {
            var o = new Options();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                    switch (args[i])
                    {
                        case "--port": o.Port = int.Parse(Next()); break;
                        case "--user": o.User = Next(); break;
                        case "--password": o.Password = Next(); break;
                        case "--max-clients": o.MaxClients = int.Parse(Next()); break;
                        case "--parameters": o.ParametersFile = Next(); break;
                        case "--db": o.DbFile = Next(); break;
                        case "--folder": o.Folder = Next(); break;
                        case "-h": case "--help": Console.WriteLine(Usage); return 0;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var server = new Server(o);
            int port = server.Start();
            Console.WriteLine("Eden server stand-in listening on 127.0.0.1:" + port);

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
