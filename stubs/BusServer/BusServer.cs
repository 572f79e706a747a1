// Stand-in for the bus server that the app asks (bus-query.example and transit-proxy.example, which do
// not exist here): an HTTP proxy on a loopback port that answers GET http://<any host>/bus.php?... from
// its data file, lines.txt, read again for each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BusServer
{
    public static class Program
    {
        /// <summary>Usage: BusServer.exe [PORT]; prints the port it listens on.</summary>
        public static void Main(string[] args)
        {
            Console.WriteLine(Start(args.Length > 0 ? int.Parse(args[0]) : 0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lines.txt")));
            Thread.Sleep(Timeout.Infinite);
        }

        public static int Start(int port, string dataFile)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client, dataFile));
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client, string dataFile)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = reader.ReadLine().Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                var url = new Uri(request[1]);
                var body = Encoding.UTF8.GetBytes(url.AbsolutePath == "/bus.php" ? Answer(url.Query, dataFile) : "not found");
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        class Direction
        {
            public string[] Fields;
            public List<string[]> Stations;             // id, name
            public Dictionary<string, string> Buses;    // id of the station a bus stands at, when it reached it
        }

        static List<Direction> Load(string dataFile) => File.ReadAllLines(dataFile).Where(l => l != "" && !l.StartsWith("#")).Select(l =>
        {
            var f = l.Split('|');
            return new Direction
            {
                Fields = f,
                Stations = f[5].Split(',').Select(s => s.Split(':')).ToList(),
                Buses = f[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(b => b.Split('@')).ToDictionary(b => b[0], b => b[1])
            };
        }).ToList();

        static string Answer(string query, string dataFile)
        {
            var q = query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            Func<string, string> get = k => q.ContainsKey(k) ? q[k] : "";
            var lines = Load(dataFile);
            switch (get("a"))
            {
                case "bn":      // one row per line direction whose number begins with no
                    if (get("no") == "") return "0";
                    var found = lines.Where(d => d.Fields[1].StartsWith(get("no"))).Select(d =>
                        string.Join("|", d.Fields[0], d.Fields[1], d.Stations.Count + "站", d.Fields[2], "-", d.Fields[3], d.Fields[4])).ToList();
                    return found.Any() ? string.Join("\n", found) : "1";
                case "st":      // the stations of the direction with that href ('&' sent as '~'), and when a bus reached each
                    var line = lines.FirstOrDefault(d => d.Fields[0] == get("url").Replace('~', '&'));
                    return line == null ? "" : string.Join("\n", line.Stations.Select(s =>
                        s[0] + "|" + s[1] + "|" + (line.Buses.ContainsKey(s[0]) ? line.Buses[s[0]] : "")));
                case "sl":      // where the nearest bus at or before the station is
                case "l":
                    var dir = lines.FirstOrDefault(d => d.Fields[1] == get("line") + "路" && d.Stations.Any(s => s[0] == get("no")));
                    if (dir == null) return "no such line or station";
                    var at = dir.Stations.FindIndex(s => s[0] == get("no"));
                    var bus = dir.Stations.FindLastIndex(at, s => dir.Buses.ContainsKey(s[0]));
                    if (get("a") == "sl") return bus < 0 ? "-2" : bus == at ? "-1" : (at - bus).ToString();
                    return bus < 0 ? "暂无车辆开往" + dir.Stations[at][1]
                        : string.Format("最近一班车{0}到达{1}，距{2}还有{3}站", dir.Buses[dir.Stations[bus][0]], dir.Stations[bus][1], dir.Stations[at][1], at - bus);
                default:
                    return "unknown request";
            }
        }
    }
}
