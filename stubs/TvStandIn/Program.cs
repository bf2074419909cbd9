/*
 * A stand-in for a TV and a phone on loopback, written for this project; not a real device.
 *   TvStandIn tv NAME PORT FOLDER [audio] [refuse]  plays a TV: published by SSDP, answers
 *       GetConnectionInfo, and receives a PC's mirror on PORT, writing each JPEG frame to FOLDER.
 *   TvStandIn phone HOST PORT ID  plays a phone that mirrors its screen to the PC at HOST:PORT.
 * It speaks the program's own protocol through the program's own classes.
 */
using System;

namespace TvStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "tv":
                    return Tv.Run(args[1], int.Parse(args[2]), args[3], Array.IndexOf(args, "audio") > 3, Array.IndexOf(args, "refuse") > 3);
                case "phone":
                    return Phone.Run(args[1], int.Parse(args[2]), args[3]);
                default:
                    Console.WriteLine("usage: TvStandIn tv NAME PORT FOLDER [audio] [refuse] | phone HOST PORT ID");
                    return 2;
            }
        }
    }
}
