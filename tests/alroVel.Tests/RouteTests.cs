/*
 * Tests route geometry math and the loaders for trainer video routes. The files are an XML
 * description, a binary PGMF profile with a binary RLV frame map and a GPX track beside it, and a
 * TTS file. Helpers write the binary files as a header followed by blocks of fixed-size records.
 * Every file goes into a temporary folder made for the test instance and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using alroVel.Route;
using alroVel.Route.Rlv;
using alroVel.Route.RoutePoint;
using Xunit;

namespace alroVel.Tests
{
    public class RouteTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sydenor-routes-" + Guid.NewGuid().ToString("N")));

        public void Dispose() => dir.Delete(true);

        /// <summary>
        /// Points differ only in latitude and altitude, so distances run along the meridian at
        /// longitude 14.
        /// </summary>
        private static dravivioRouteGeometryPoint P(double lat, double alt) => new dravivioRouteGeometryPoint { Latitude = lat, Longitude = 14.0, Altitude = alt };

        [Fact]
        public void RouteMathGivesDistanceSlopeAltitudePositionClimbAndPower()
        {
            var points = new List<dravivioRouteGeometryPoint> { P(50.0, 200), P(50.001, 205), P(50.002, 203), P(50.003, 206) };

            dravivioRouteMath.FillDistance(points);

            // The spacing between neighbouring points is 0.001 degree of latitude on a 6371000 m
            // sphere, about 111.19 m.
            double segment = 0.001 * Math.PI / 180 * 6371000;
            Assert.Equal(segment, points[1].Distance, 3);
            Assert.Equal(3 * segment, points[3].Distance, 3);
            // Halfway along the first segment the climb is 5 m over one segment, that is 500 /
            // segment percent.
            Assert.Equal(500 / segment, dravivioRouteMath.GetSlopeInDistance(points, segment / 2), 6);
            // 1.5 segments lies midway between 205 and 203 m, giving 204.
            Assert.Equal(204, dravivioRouteMath.GetAltitudeInDistance(points, 1.5 * segment), 6);
            // 2.25 segments is a quarter into the third segment: latitude 50.002 + 0.00025 and
            // altitude 203 + 0.25 * 3 = 203.75.
            Assert.True(dravivioRouteMath.GetLatLonFromDest(points, 2.25 * segment, out double lat, out double lon, out double alt));
            Assert.Equal(50.00225, lat, 9);
            Assert.Equal(203.75, alt, 6);
            // Only rises count: 5 + 3 = 8 m over the whole route, while from 1.5 segments on only
            // the rise from 203 to 206 adds 3.
            Assert.Equal(8, dravivioRouteMath.GetTotalAscended(points, 0, 3 * segment), 6);
            Assert.Equal(3, dravivioRouteMath.GetTotalAscended(points, 1.5 * segment, 3 * segment), 6);

            // Turning the watts for speed 8 back into a speed gives about 8, and the same speed
            // costs more with 0.05 as the last argument than with 0.
            double watts = dravivioRouteMath.GetWattFromSpeed(8, 80, 0.05);
            Assert.InRange(dravivioRouteMath.GetSpeedFromWat(watts, 80, 0.05), 7.99, 8.11);
            Assert.True(dravivioRouteMath.GetWattFromSpeed(8, 80, 0.05) > dravivioRouteMath.GetWattFromSpeed(8, 80, 0));
        }

        [Fact]
        public void LoadsRlvXmlAndPgmfRouteWithItsGpxTrack()
        {
            // Altitudes at 0, 500 and 1000 become the three geometry points, with the position at
            // 500 interpolated to latitude 50.0045. Frame 2500 at 25 frames per second maps 1000 m
            // to video time 100.
            File.WriteAllText(Path.Combine(dir.FullName, "climb.xml"),
                "<kwt><title en=\"Test climb\" de=\"Anstieg\"/><framerate>25</framerate>" +
                "<altitudes><altitude distance=\"0\" height=\"100\"/><altitude distance=\"500\" height=\"120\"/><altitude distance=\"1000\" height=\"110\"/></altitudes>" +
                "<positions><position distance=\"0\" lat=\"50.0\" lon=\"14.0\"/><position distance=\"1000\" lat=\"50.009\" lon=\"14.0\"/></positions>" +
                "<mappings><mapping distance=\"0\" frame=\"0\"/><mapping distance=\"1000\" frame=\"2500\"/></mappings></kwt>");

            dravivioRoute climb = RlvLoader.LoadAnyRlv(Path.Combine(dir.FullName, "climb.xml")).Route;

            Assert.Equal("Test climb", climb.OverView.Name);
            Assert.Equal(1000, climb.OverView.Length);
            Assert.Equal(new[] { 100.0, 120, 110 }, climb.GeometryPoints.Select(p => p.Altitude));
            Assert.Equal(50.0045, climb.GeometryPoints[1].Latitude, 9);
            Assert.Equal(new[] { 0.0, 100 }, climb.VideoPoints.Select(p => p.VideoTime));

            // PGMF segments of 100 m at slope 2 and 100 m at slope 0 give points at 0, 100 and 200
            // m, with a 2 m rise and then none.
            WritePgmf(Path.Combine(dir.FullName, "flat.pgmf"), "Flat", 50, new[] { (100f, 2f), (100f, 0f) });
            // 2500 frames of 0.08 m each cover 200 m and, at 25 frames per second, end at video
            // time 100.
            WriteRlv(Path.Combine(dir.FullName, "flat.rlv"), 25, new[] { (0u, 0.08f), (2500u, 0.08f) });
            // The GPX track beside the RLV, under the same base name, supplies coordinates. Its
            // span of 0.0018 degree, about 200 m, puts the 100 m point near 50.0009.
            File.WriteAllText(Path.Combine(dir.FullName, "flat.gpx"),
                "<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>" +
                "<trkpt lat=\"50.0\" lon=\"14.0\"><ele>10</ele></trkpt><trkpt lat=\"50.0018\" lon=\"14.0\"><ele>12</ele></trkpt></trkseg></trk></gpx>");

            dravivioRoute flat = RlvLoader.LoadAnyRlv(Path.Combine(dir.FullName, "flat.rlv")).Route;

            Assert.Equal("Flat", flat.OverView.Name);
            Assert.Equal(new[] { 0.0, 100, 200 }, flat.GeometryPoints.Select(p => p.Distance));
            Assert.Equal(new[] { 60.0, 62, 62 }, flat.GeometryPoints.Select(p => p.Altitude));
            Assert.True(flat.OverView.HasGps);
            Assert.Equal(50.0009, flat.GeometryPoints[1].Latitude, 4);
            Assert.Equal(new[] { 0.0, 200 }, flat.VideoPoints.Select(p => Math.Round(p.Distance, 3)));
            Assert.Equal(100, flat.VideoPoints[1].VideoTime);
        }

        [Fact]
        public void LoadsTtsRoute()
        {
            string file = Path.Combine(dir.FullName, "hill.tts");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                TtsBlock(w, 0, 1000, new byte[0]);
                TtsString(w, 1, "Hill");
                TtsBlock(w, 0, 1031, new byte[] { 0, 0 });
                // Six-byte records: (250, 10000) yields a 100 m step rising 2.5 m and (-100, 5000)
                // a 50 m step falling 0.5 m, so points at 0, 100 and 150 m have altitudes 0, 2.5
                // and 2.0.
                TtsBlock(w, 0, 1032, Pack(6, (250, 10000), (-100, 5000)));
                // Eight-byte records become video points at 0, 50, 100 and 150 m with video times
                // 0, 1, 2 and 4 s.
                TtsBlock(w, 0, 5020, Pack(8, (0, 0), (5000, 25), (10000, 50), (15000, 100)));
            }

            RlvRoute loaded = RlvLoader.LoadAnyRlv(file);

            Assert.Equal("Hill", loaded.Route.OverView.Name);
            Assert.IsType<TtsRoute>(loaded.Data);
            Assert.Equal(new[] { 0.0, 100, 150 }, loaded.Route.GeometryPoints.Select(p => p.Distance));
            Assert.Equal(new[] { 0.0, 2.5, 2.0 }, loaded.Route.GeometryPoints.Select(p => Math.Round(p.Altitude, 6)));
            Assert.Equal(150, loaded.Route.OverView.Length);
            Assert.Equal(new[] { 0.0, 50, 100, 150 }, loaded.Route.VideoPoints.Select(p => p.Distance));
            Assert.Equal(new[] { 0.0, 1, 2, 4 }, loaded.Route.VideoPoints.Select(p => p.VideoTime));
        }

        /// <summary>
        /// PGMF layout: header block 1000, then info block 1010 holding one 66-byte record (4 + a
        /// 34-byte name + 4 + 4 + 8 + 8 + a 4-byte start height), then block 1020 with an 8-byte
        /// length and slope pair per segment.
        /// </summary>
        private static void WritePgmf(string file, string name, float startHeight, (float length, float slope)[] segments)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write((short)1000); w.Write(new byte[6]);
                Segment(w, 1010, 1, 66);
                w.Write(0u); w.Write(Fixed(name, 34)); w.Write(0); w.Write(0); w.Write(0d); w.Write(0d); w.Write(startHeight);
                Segment(w, 1020, segments.Length, 8);
                foreach (var s in segments) { w.Write(s.length); w.Write(s.slope); }
            }
        }

        /// <summary>
        /// RLV layout: header block 2000, then info block 2010 holding one 534-byte record (a
        /// 522-byte video file name, the frame rate and two more 4-byte fields), then block 2020
        /// with an 8-byte frame and metres-per-frame pair per point.
        /// </summary>
        private static void WriteRlv(string file, float frameRate, (uint frame, float metresPerFrame)[] points)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write((short)2000); w.Write(new byte[6]);
                Segment(w, 2010, 1, 534);
                w.Write(Fixed("flat.avi", 522)); w.Write(frameRate); w.Write(0f); w.Write(0);
                Segment(w, 2020, points.Length, 8);
                foreach (var p in points) { w.Write(p.frame); w.Write(p.metresPerFrame); }
            }
        }

        /// <summary>
        /// Block header: block id, a zero short, the record count and the record length in bytes.
        /// </summary>
        private static void Segment(BinaryWriter w, short block, int count, int length)
        {
            w.Write(block); w.Write((short)0); w.Write(count); w.Write(length);
        }

        /// <summary>
        /// Puts UTF-16 text at the start of a zero-padded buffer of fixed length; text longer than
        /// the buffer makes CopyTo throw.
        /// </summary>
        private static byte[] Fixed(string text, int length)
        {
            var bytes = new byte[length];
            Encoding.Unicode.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Packs pairs into records of recordSize bytes in BitConverter's machine byte order. Size
        /// 6 takes a short and an ushort in its first four bytes; any other size takes two uints in
        /// its first eight. Bytes past the values stay zero.
        /// </summary>
        internal static byte[] Pack(int recordSize, params (int a, int b)[] records)
        {
            var bytes = new List<byte>();
            foreach (var r in records)
            {
                var rec = new byte[recordSize];
                if (recordSize == 6) { BitConverter.GetBytes((short)r.a).CopyTo(rec, 0); BitConverter.GetBytes((ushort)r.b).CopyTo(rec, 2); }
                else { BitConverter.GetBytes((uint)r.a).CopyTo(rec, 0); BitConverter.GetBytes((uint)r.b).CopyTo(rec, 4); }
                bytes.AddRange(rec);
            }
            return bytes.ToArray();
        }

        // a TTS header: id (<= 20), tag, version, count, size; the data after it is XOR-ed with a key derived from the
        // header's first byte and the format key (a placeholder of zeros in this build).
        internal static void TtsBlock(BinaryWriter w, ushort id, ushort tag, byte[] data, uint size = 1, ushort version = 1104)
        {
            // The count is the data length over size, so a string block with size 2 counts UTF-16
            // characters.
            w.Write(id); w.Write(tag); w.Write(version); w.Write((uint)(data.Length / size)); w.Write(size);
            byte key = (byte)(id ^ ((1000170181 + 17 + 1) & 0xFF));
            w.Write(data.Select(b => (byte)(b ^ key)).ToArray());
        }

        /// <summary>
        /// A string is a block with tag 110 whose id carries the string type.
        /// </summary>
        internal static void TtsString(BinaryWriter w, ushort stringType, string text)
        {
            TtsBlock(w, stringType, 110, Encoding.Unicode.GetBytes(text), 2);
        }
    }
}
