// Stand-in for a Kettler trainer (ergometer) on a serial line. It opens a pseudo-terminal (Linux) whose other end,
// PortName, takes the place of the trainer's COM port, and answers the Kettler commands line by line (CR LF): the type
// (CA), the id (ID), the name (KI), the status (ST, ES1: pulse, cadence, speed, distance, set power, energy, time, power)
// and the set power (PW). The rider pedals at Cadence with HeartRate; Power is the last power set.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Kettler
{
    public class KettlerTrainer : IDisposable
    {
        private readonly FileStream master;
        private readonly PseudoTerminal terminal = new PseudoTerminal();
        private readonly Thread reader;
        private readonly DateTime started = DateTime.Now;
        private double distance;
        private double energy;
        private DateTime lastStatus = DateTime.Now;

        public KettlerTrainer(string typeId = "506", string id = "KE0042", string name = "E3 Ergometer")
        {
            TypeId = typeId;
            Id = id;
            Name = name;

            master = terminal.Stream;
            reader = new Thread(Read) { IsBackground = true, Name = "Kettler stand-in" };
            reader.Start();
        }

        public string PortName => terminal.PortName;
        public string TypeId { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int Cadence { get; set; } = 90;
        public int HeartRate { get; set; } = 120;
        public int Power { get; private set; } = 25;

        private void Read()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                int n;
                while ((n = master.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        if (c == '\n')
                        {
                            string answer = Answer(line.ToString().Trim());
                            line.Clear();
                            if (answer != null)
                            {
                                var bytes = Encoding.ASCII.GetBytes(answer + "\r\n");
                                master.Write(bytes, 0, bytes.Length);
                                master.Flush();
                            }
                        }
                        else if (c != '\r')
                        {
                            line.Append(c);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private string Answer(string command)
        {
            if (command.Length == 0)
                return null;
            switch (command)
            {
                case "RS":
                case "CM":
                    return "ACK";
                case "CA":
                    return TypeId;
                case "ID":
                    return Id;
                case "KI":
                    return Name;
                case "ST":
                case "ES1":
                    return Status();
            }
            if (command.StartsWith("PW", StringComparison.Ordinal) && int.TryParse(command.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int power))
            {
                Power = Math.Max(25, Math.Min(600, power));
                return Status();
            }
            return command.StartsWith("TI", StringComparison.Ordinal) ? "ACK" : "ERROR";
        }

        /// <summary>
        /// Pulse, cadence, speed (0.1 km/h), distance (0.1 km), set power, energy (kJ), time (mm:ss), power.
        /// </summary>
        private string Status()
        {
            var now = DateTime.Now;
            double seconds = (now - lastStatus).TotalSeconds;
            lastStatus = now;
            int power = Cadence >= 10 ? Power : 0;
            double speed = Cadence * 0.35; // km/h in a middle gear
            distance += speed * seconds / 3600;
            energy += power * seconds / 1000;
            var time = now - started;
            return string.Join("\t", HeartRate, Cadence, (int)(speed * 10), (int)(distance * 10), Power, (int)energy,
                $"{(int)time.TotalMinutes:00}:{time.Seconds:00}", power);
        }

        public void Dispose()
        {
            terminal.Dispose();
        }
    }
}
