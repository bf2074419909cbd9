// adb stand-in with one emulated device (emulator-5554), written for this project. It answers only
// the command lines that Core/RemoteControl/Adb runs; the run places the built adb.exe at
// <AppData>\Cache\Adb\adb.exe. It is not the Android Debug Bridge and talks to no phone. What the
// device's shell receives is also appended to <serial>.log beside adb.exe, since the program
// reads nothing back from the shell. `connect IP` adds the Wi-Fi device IP:5555, which adb devices
// then lists and -s reaches, until kill-server drops it, as adb's server does; the connections are
// kept in connections.txt beside adb.exe. An empty address is refused, as adb refuses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AdbStandIn
{
    internal static class Program
    {
        private const string Serial = "emulator-5554";

        // The program starts adb.exe by a path with backslashes (Mono maps them with MONO_IOMAP).
        private static readonly string Dir = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
        private static readonly string Connections = Path.Combine(Dir, "connections.txt");

        private static int Main(string[] args)
        {
            var rest = args.ToList();
            var connected = File.Exists(Connections) ? File.ReadAllLines(Connections).ToList() : new List<string>();
            var device = Serial;
            if (rest.Count >= 2 && rest[0] == "-s")
            {
                if (rest[1] != Serial && !connected.Contains(rest[1]))
                {
                    return Fail($"error: device '{rest[1]}' not found");
                }
                device = rest[1];
                rest.RemoveRange(0, 2);
            }

            var line = string.Join(" ", rest);
            switch (rest.FirstOrDefault())
            {
                case "devices":
                    Console.WriteLine("List of devices attached");
                    Console.WriteLine(Serial + "\tdevice");
                    connected.ForEach(c => Console.WriteLine(c + "\tdevice"));
                    Console.WriteLine();
                    return 0;
                case "kill-server":
                    File.Delete(Connections);
                    return 0;
                case "connect" when rest.Count == 2 && rest[1] == "":
                    return Fail("error: empty address");
                case "connect" when rest.Count == 2:
                    var target = rest[1].Contains(':') ? rest[1] : rest[1] + ":5555";
                    if (!connected.Contains(target))
                    {
                        File.AppendAllText(Connections, target + Environment.NewLine);
                    }
                    Console.WriteLine("connected to " + target);
                    return 0;
                case "reverse" when rest.Count == 3 && rest[1].StartsWith("tcp:") && rest[2].StartsWith("tcp:"):
                    return 0;
                case "shell" when rest.Count == 1:
                    return Shell(device);
                case "shell" when line == "shell pm list packages":
                    Console.WriteLine("package:com.android.settings");
                    Console.WriteLine("package:com.android.systemui");
                    Console.WriteLine("package:com.ellemex.garrotra.mirror");
                    return 0;
                case "shell" when rest.Count >= 5 && rest[1] == "am" && rest[2] == "start" && rest[3] == "-n":
                    Console.WriteLine($"Starting: Intent {{ cmp={rest[4]} (has extras) }}");
                    return 0;
                default:
                    return Fail("adb: unknown command " + line);
            }
        }

        // Interactive shell: each line read from stdin is echoed back as received, until "exit" or
        // end of input.
        private static int Shell(string device)
        {
            var log = Path.Combine(Dir, device + ".log");
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                input = input.Trim();
                if (input == "exit")
                {
                    break;
                }
                Console.WriteLine("received: " + input);
                Console.Out.Flush();
                File.AppendAllText(log, "received: " + input + Environment.NewLine);
            }
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
