/*
 * Runs the UnityHost program as a child process against a loopback TCP listener and plays the
 * desktop app's side of their link. A background thread decodes the socket's UTF-16 text into
 * UnityMessages and queues them, and Expect and the ride loop take from that queue. The test sends
 * environment, route, splits, rider and a malformed update. Every 200 ms it then sends a power
 * sample and a remote-control message until the host sends quit. Finally it checks the slope and
 * gear the host sent and the activity file it wrote.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvriNia.AR.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class AppLinkTests
{
    /// <summary>
    /// The reader thread fills it and the test thread drains it; messages that Expect passes over
    /// are taken and lost.
    /// </summary>
    private readonly BlockingCollection<UnityMessage> received = new BlockingCollection<UnityMessage>();
    private NetworkStream stream;

    // what the app sends: JSON of the desktop's data, framed by the desktop's UnityMessage, in UTF-16
    private void Send(string command, object data)
    {
        // A string is sent as it stands, which lets the test send text that is not JSON; anything
        // else is serialized first.
        byte[] bytes = Encoding.Unicode.GetBytes(UnityMessage.BuildMessage(command, data as string ?? JsonConvert.SerializeObject(data)));
        stream.Write(bytes, 0, bytes.Length);
    }

    private UnityMessage Expect(string command, TimeSpan timeout)
    {
        // Each TryTake waits only for the time left, never less than zero, and other commands are
        // dropped; once the wait runs out TryTake fails, the loop ends and a TimeoutException
        // follows.
        for (DateTime end = DateTime.UtcNow + timeout; received.TryTake(out UnityMessage m, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero);)
            if (m.Command == command)
                return m;
        throw new TimeoutException("No " + command);
    }

    private void Read()
    {
        var parser = new UnityMessageParser();
        var reader = new StreamReader(stream, Encoding.Unicode);
        var buffer = new char[4096];
        // StreamReader decodes UTF-16 across chunk boundaries, and the parser gets each chunk as
        // it is read; the loop ends when Read returns 0 at the end of the stream.
        for (int n = reader.Read(buffer, 0, buffer.Length); n > 0; n = reader.Read(buffer, 0, buffer.Length))
        {
            parser.AddInput(new string(buffer, 0, n));
            foreach (UnityMessage m in parser.ParseAll())
                received.Add(m);
        }
    }

    [Fact]
    public void HostRidesARouteForTheApp()
    {
        string activityPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint and
        // passed to the host on its command line.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start(1);
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string host = Path.Combine(Path.GetDirectoryName(typeof(AppLinkTests).Assembly.Location), "UnityHost.dll");
        using Process unity = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" -app-port {port} -routetest 0") { UseShellExecute = false, RedirectStandardInput = true });
        try
        {
            // Blocks, with no timeout, until the host connects.
            stream = listener.AcceptTcpClient().GetStream();
            new Thread(Read) { IsBackground = true }.Start();
            Expect("connected", TimeSpan.FromSeconds(30));

            Send("set_environment", new { warmUp = false, coolDown = false, saveActivity = true, autoPause = true, appVersion = "6.0.0" });
            Send("set_route", new
            {
                race = true, routeID = 31, routeName = "Test climb", avgSlope = 2f, maxSlope = 2f,
                points = new[] { new { latitude = 50.0, longitude = 14.0, altitude = 200.0, distance = 0.0 }, new { latitude = 50.002, longitude = 14.0, altitude = 206.0, distance = 300.0 } }
            });
            Send("route_splits", new { splits = new object[0] });
            Send("add_rider", new { ID = 501, name = "Eva", weight = 60.0, sex = 1, bikeWeight = 8.0, ftp = 220.0,
                powerZones = new { limits = new[] { 120.0, 200.0, 260.0 } }, heartRateZones = new { limits = new[] { 120.0, 150.0 } },
                mainTrainingFilePath = activityPath, bikeGearCount = 10, bikeGear = 4 });
            Send("update_rider", "{broken");

            UnityMessage slope = null, gear = null;
            bool quit = false;
            // Polls every 200 ms and fails after 90 s if no quit has come.
            for (DateTime end = DateTime.UtcNow.AddSeconds(90); ; Thread.Sleep(200))
            {
                Assert.True(DateTime.UtcNow < end, "the rider did not finish");
                while (received.TryTake(out UnityMessage m))
                {
                    // This is checked before slope is assigned, so "Plus" is written to the host's
                    // standard input for the first set_slope only.
                    if (m.Command == "set_slope" && slope == null)
                        unity.StandardInput.WriteLine("Plus");      // the rider clicks the client's gear up button
                    if (m.Command == "set_slope")
                        slope = m;
                    gear = m.Command == "set_gear" ? m : gear;
                    quit |= m.Command == "quit";
                }
                if (quit)
                    break;
                // FileTime ticks and TimeSpan ticks are both 100 ns, so this gives seconds since
                // the file-time epoch in UTC.
                double timestamp = new TimeSpan(DateTime.UtcNow.ToFileTimeUtc()).TotalSeconds;
                try
                {
                    Send("update_rider", new { ID = 501, samples = new[] { new { type = 6, value = 250.0, timestamp } } });
                    Send("remote_control", new { action = 0 });     // the race goes on; at the finish it ends the ride
                }
                catch (IOException)
                {
                    // the client has quit meanwhile
                }
            }
            // The route rises 6 m over 300 m, (206 - 200) / 300 = 2 %, which matches its avgSlope
            // of 2.
            Assert.Equal(2f, (float)JObject.Parse(slope.Data)["slope"], 2);
            Assert.Equal(501, (int)JObject.Parse(slope.Data)["ID"]);
            Assert.Equal(5, (int)JObject.Parse(gear.Data)["gear"]);     // one up from the rider's gear 4
            Assert.Equal(501, (int)JObject.Parse(gear.Data)["ID"]);

            JObject activity = JObject.Parse(File.ReadAllText(activityPath));
            // 300 is the distance of the route's last point.
            Assert.Equal(300, (double)activity["distance"], 0);
            Assert.True((double)activity["duration_moving"] > 30);
            Assert.Equal(1, (int)activity["activitysourcetype"]);
            Assert.Equal(31, (int)activity["virtualrouteid"]);
            Assert.True((bool)activity["raceMode"]);
            Assert.True(unity.WaitForExit(10000));
        }
        finally
        {
            if (!unity.HasExited)
                unity.Kill();
            listener.Stop();
            File.Delete(activityPath);
        }
    }
}
