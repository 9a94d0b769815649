// Stand-in for the Cyclus2 ergometer: a TCP server on 127.0.0.1 (the ergometer's port 25000 by default) that answers
// the lines of its text protocol with "ok" (slave, ctrl, data, cycle1, user1, text, rings, cassette, load), the firmware
// version (vers?), and, once asked for data, sends a data line every half second: time, distance, cadence, heart rate,
// speed (km/h), power and the gear. The rider pedals at Cadence with HeartRate; the brake holds the power of "load=5,W"
// or, after "load=6,S", the power the slope S (%) takes at the speed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cyclus2
{
    public class Cyclus2Ergometer : IDisposable
    {
        public const int DefaultPort = 25000;
        public const string Firmware = "4.2.4262.17043";

        private readonly TcpListener listener;
        private readonly object sync = new object();
        private readonly List<string> commands = new List<string>();
        private readonly DateTime started = DateTime.Now;
        private double perimeter = 2.1;
        private int front = 53, rear = 12;
        private double distance;
        private DateTime lastData = DateTime.Now;
        private bool disposed;

        public Cyclus2Ergometer(int port = DefaultPort)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "Cyclus2 stand-in" }.Start();
        }

        public int Cadence { get; set; } = 90;
        public int HeartRate { get; set; } = 130;

        /// <summary>The power the brake holds (load=5) or null while it follows a slope.</summary>
        public int? TargetPower { get; private set; }

        /// <summary>The slope in % the brake follows (load=6).</summary>
        public double Slope { get; private set; }

        /// <summary>The commands received, in order.</summary>
        public string[] Commands
        {
            get { lock (sync) return commands.ToArray(); }
        }

        private void Accept()
        {
            while (!disposed)
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                        Serve(client);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var line = new StringBuilder();
            var buffer = new byte[512];
            bool sending = false;
            DateTime lastAnswer = DateTime.MinValue;
            while (!disposed)
            {
                int n = 0;
                if (client.Available > 0)
                    n = stream.Read(buffer, 0, buffer.Length);
                else if (client.Client.Poll(0, SelectMode.SelectRead))
                    return; // closed by the program
                else
                    Thread.Sleep(20);
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                {
                    if (c != '\n')
                    {
                        line.Append(c);
                        continue;
                    }
                    string command = line.ToString().Trim();
                    line.Clear();
                    if (command.Length == 0)
                        continue;
                    lock (sync)
                        commands.Add(command);
                    if (command.StartsWith("data=", StringComparison.Ordinal))
                        sending = command != "data=0";
                    Write(stream, Answer(command));
                    lastAnswer = DateTime.Now;
                }
                // data lines go between the answers, so that each one arrives alone
                var now = DateTime.Now;
                if (sending && (now - lastData).TotalSeconds >= 0.5 && (now - lastAnswer).TotalSeconds > 0.15)
                {
                    Write(stream, Data(now));
                }
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private string Answer(string command)
        {
            int eq = command.IndexOf('=');
            string name = eq < 0 ? command : command.Substring(0, eq);
            string[] args = eq < 0 ? new string[0] : command.Substring(eq + 1).Split(',');
            switch (name)
            {
                case "vers?":
                    return "vers: version " + Firmware;
                case "load":
                    double value = double.Parse(args[1], CultureInfo.InvariantCulture);
                    if (args[0] == "5")
                        TargetPower = (int)value;
                    else
                    {
                        TargetPower = null;
                        Slope = value;
                    }
                    return "ok";
                case "cycle1":
                    // 0, perimeter, crank, weight, real front, real rear, front, rear
                    perimeter = double.Parse(args[1], CultureInfo.InvariantCulture);
                    front = int.Parse(args[6], CultureInfo.InvariantCulture);
                    rear = int.Parse(args[7], CultureInfo.InvariantCulture);
                    return "ok";
                case "slave":
                case "ctrl":
                case "data":
                case "user1":
                case "text":
                case "rings":
                case "cassette":
                    return "ok";
            }
            return "error";
        }

        private string Data(DateTime now)
        {
            double seconds = (now - lastData).TotalSeconds;
            lastData = now;
            double speed = Cadence / 60.0 * front / rear * perimeter; // m/s
            distance += speed * seconds;
            int power = Cadence < 10 ? 0 : TargetPower ?? (int)Math.Max(0, (80 * 9.81 * (Slope / 100 + 0.005) + 0.3 * speed * speed) * speed);
            var fields = new object[]
            {
                "data", (int)(now - started).TotalSeconds, distance / 1000, 0, 0, Cadence, HeartRate, speed * 3.6, 0, 0, power, 0, 0, front, rear
            };
            return string.Join(",", fields.Select(f => string.Format(CultureInfo.InvariantCulture, f is double ? "{0:0.000}" : "{0}", f)));
        }

        public void Dispose()
        {
            disposed = true;
            listener.Stop();
        }
    }
}
