/*
 * Exercises the running program's SSDP/UPnP discovery from outside, as another host on the LAN
 * would. The first test sends a raw M-SEARCH multicast and checks that each of three description
 * paths is advertised in a LOCATION header. It then walks every service in each description over
 * HTTP: the SCPD document, an empty SOAP POST to the control URL, and the event URL. The second
 * test drives the program's own typed search command and checks its console output and device
 * list, first while a TV process runs and again after it is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using Xunit;

namespace GarroTra.Tests
{
    public class DiscoveryTests
    {
        public DiscoveryTests()
        {
            // xUnit builds a new instance for every test, so each test starts only after
            // Started.Ensure has returned.
            Started.Ensure();
        }

        [Fact]
        public void PublishedDevicesAnswerASearchAndServeTheirDescriptions()
        {
            // ssdp:all asks every published device to answer, so all three locations checked below
            // should come back from this one search.
            var locations = SearchLocations("ssdp:all");

            foreach (var path in new[] { "/ssdp", "/fenneRelServer", "/transfer" })
            {
                // Locations are compared as text, so the advertised URL must carry exactly the
                // local IP, the running port and the path.
                var location = new Uri(string.Format("http://{0}:{1}{2}", IPHelper.GetLocalIPStr(), ServerManager.RunningPort, path));
                Assert.Contains(location.ToString(), locations);
                // Services are matched by local name so the UPnP device namespace does not affect
                // the match.
                var services = XDocument.Parse(Client().DownloadString(location)).Descendants().Where(e => e.Name.LocalName == "service").ToList();
                Assert.NotEmpty(services);
                foreach (var service in services)
                {
                    // SCPDURL is resolved against the description's own location, so both relative
                    // and absolute URLs work.
                    Assert.Equal("scpd", XDocument.Parse(Client().DownloadString(new Uri(location, Child(service, "SCPDURL")))).Root.Name.LocalName);
                    // Even an empty request body must produce a SOAP envelope whose single Body
                    // child is an element named like an action response, ending in Response.
                    var answer = XDocument.Parse(Client().UploadString(new Uri(location, Child(service, "controlURL")), ""));
                    Assert.EndsWith("Response", answer.Descendants().First(e => e.Name.LocalName == "Body").Elements().Single().Name.LocalName);
                    // Only checks that the event URL answers; WebClient throws on an error status,
                    // which fails the test.
                    Client().DownloadString(new Uri(location, Child(service, "eventSubURL")));
                }
            }
        }

        [Fact]
        public void SearchFindsTheTvWhileItRunsAndBuildsItsTargetFromGetConnectionInfo()
        {
            using (var tv = new TvProcess("Living room"))
            {
                var printed = Search();

                var target = Assert.Single(UPNPSearchHelper.Instance.GetAvailableDevice());
                Assert.Equal(IPHelper.GetLocalIPStr(), target.Host);
                Assert.Equal(tv.Port, target.Port);
                Assert.Equal("Living room", target.DeviceName);
                Assert.Equal(ClientType.AndroidTV, target.DeviceType);
                Assert.Equal("2.0.0.0", target.TargetVersion);
                // The printed list numbers devices from 1 and shows host:port, name and type.
                Assert.Contains(string.Format("1. {0}:{1} Living room AndroidTV", target.Host, tv.Port), printed);
            }

            // Once the TV is disposed, a new search must find nothing rather than keep the earlier
            // result.
            Assert.Contains("search completed: no device found", Search());
            Assert.Empty(UPNPSearchHelper.Instance.GetAvailableDevice());
        }

        /// <summary>
        /// Types "search" and returns what the program printed until the search completed.
        /// </summary>
        private static string Search()
        {
            var console = Console.Out;
            var printed = new StringWriter();
            // Synchronized serializes writes so that output written from other threads and the
            // ToString polling below don't interleave.
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                Program.Execute("search");
                // Waits at most 30 seconds; on timeout the partial output is returned and the
                // caller's assertions fail on it.
                var until = DateTime.UtcNow.AddSeconds(30);
                while (!printed.ToString().Contains("search completed") && DateTime.UtcNow < until)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Restored in finally so a failing command cannot leave the console redirected for
                // later tests.
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        /// <summary>
        /// The LOCATION of each answer to an M-SEARCH for st, as another program on the LAN sends it.
        /// </summary>
        private static List<string> SearchLocations(string st)
        {
            var locations = new List<string>();
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Port 0 lets the OS pick a free port; answers come back unicast to it.
                socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                // MX: 1 lets responders wait up to one second, so the two-second collect window
                // below covers every answer.
                var request = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: " + st + "\r\n\r\n";
                socket.SendTo(Encoding.ASCII.GetBytes(request), new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));
                var buffer = new byte[8192];
                var until = DateTime.UtcNow.AddSeconds(2);
                while (DateTime.UtcNow < until)
                {
                    // Poll takes microseconds: 100 * 1000 is 100 ms, so the deadline is checked
                    // about ten times a second.
                    if (!socket.Poll(100 * 1000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    // Each datagram is one answer; LOCATION is matched without regard to case, its
                    // value is trimmed, and duplicates are kept.
                    var answer = Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer));
                    locations.AddRange(answer.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .Where(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring("LOCATION:".Length).Trim()));
                }
            }
            return locations;
        }

        private static WebClient Client()
        {
            // A null proxy sends requests straight to the LAN address rather than through any
            // system proxy.
            return new WebClient { Proxy = null };
        }

        private static string Child(XElement element, string name)
        {
            // Single throws when the element has no child of that name or has more than one, which
            // fails the test.
            return element.Elements().Single(e => e.Name.LocalName == name).Value;
        }
    }
}
