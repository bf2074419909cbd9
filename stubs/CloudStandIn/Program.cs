/*
 * A stand-in for the vendor's cloud on loopback, written for this project; not the real service.
 *   CloudStandIn SOCKET-PORT WEB-PORT FOLDER VERSION PACKAGE
 * plays the relay socket server on SOCKET-PORT and the web API on WEB-PORT (upload, feedback,
 * tickets, update config offering VERSION and the file PACKAGE), and stores what it receives in
 * FOLDER. It runs until it is stopped. It speaks through the program's own classes.
 */
using System;
using System.IO;
using System.Threading;

namespace CloudStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("usage: CloudStandIn SOCKET-PORT WEB-PORT FOLDER VERSION PACKAGE");
                return 2;
            }
            Directory.CreateDirectory(args[2]);
            var relay = new Relay(int.Parse(args[0]), args[2]);
            var web = new Web(int.Parse(args[1]), args[2], new Version(args[3]), args[4]);
            Console.WriteLine("relay on port {0}, web on port {1}, storing in {2}", relay.Port, web.Port, args[2]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
