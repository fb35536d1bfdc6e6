// Stand-in for the maker's driver database server: runs it as a program. The argument is the
// base URL to listen on, e.g. http://localhost:8080/api/; point the scanner's Scanner/ServerUrl
// setting at it.
using System;
using System.Threading;

namespace DriverServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://localhost:8080/api/";
            var server = new Server(url, AppDomain.CurrentDomain.BaseDirectory);
            server.Start();
            Console.WriteLine("Driver server stand-in listening on " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
