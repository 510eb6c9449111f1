// Replacement for the ARDI server: command line entry (dotnet run --project stubs/ArdiServer -- --port PORT --site DIR)
using System;
using System.IO;

namespace ArdiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080, livePort = 0;
            string site = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--site") site = args[++i];
                else if (args[i] == "--live-port") livePort = int.Parse(args[++i]);
            }
            if (site == null)
            {
                // site/ beside the project (dotnet run runs from the project folder or bin/...)
                string dir = AppContext.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "ArdiServer.csproj"))) dir = Path.GetDirectoryName(dir);
                site = Path.Combine(dir ?? Directory.GetCurrentDirectory(), "site");
            }
            SiteServer s = new SiteServer();
            s.Start(port, site, livePort);
            Console.WriteLine("ARDI replacement on http://127.0.0.1:" + s.Port + " (live data port " + s.LivePort + "), site " + Path.GetFullPath(site));
            Console.CancelKeyPress += (o, e) => { s.Stop(); };
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
