/*
 * Builds a route from two binary files: a PGMF file that supplies the name and a distance/altitude
 * profile, and an RLV file that supplies the video file name and frame-to-distance points. Load
 * reads PGMF first and reads RLV only when geometry came out, because the RLV pass rescales its
 * distances to the last geometry distance. Both readers locate their blocks through FindSegment,
 * which rescans the block headers from a fixed offset on every call. Any read error is logged and
 * swallowed, which can leave the properties null or partly filled; IsLoaded reports whether both
 * passes produced data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using log4net;
using alroVel.Route.RoutePoint;

namespace alroVel.Route.Rlv
{
    public class PgmfRlvRoute
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public PgmfRlvRoute()
        {
        }

        public string Name { get; private set; }
        public List<dravivioRouteGeometryPoint> GeometryPoints { get; private set; }

        public string VideoFileName { get; private set; }
        public List<dravivioRouteVideoPoint> VideoPoints { get; private set; }
        
        /// <summary>
        /// True only when the name is non-empty and both point lists hold at least one point. A
        /// missing file, a bad header or a caught exception leaves this false.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return !String.IsNullOrEmpty(Name) && GeometryPoints != null && GeometryPoints.Count > 0 && VideoPoints != null && VideoPoints.Count > 0;
            }
        }

        /// <summary>
        /// LoadRlv reads the last element of GeometryPoints, so it is skipped when the PGMF pass
        /// produced no points. In that case VideoPoints stays null.
        /// </summary>
        public void Load(FileInfo pgmfFile, FileInfo rlvFile)
        {
            LoadPgmf(pgmfFile);
            if (GeometryPoints != null && GeometryPoints.Count > 0)
            {
                LoadRlv(rlvFile);
            }
        }

        private void LoadPgmf(FileInfo file)
        {
            // A null or missing file returns without logging and leaves Name and GeometryPoints as
            // they were.
            if (file == null || !file.Exists) return;

            try
            {
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader rd = new BinaryReader(fs))
                {
                    // The first Int16 identifies the file type. A mismatch throws, and the catch
                    // below logs it, so no properties are set.
                    if (1000 != rd.ReadInt16())
                    {
                        throw new ArgumentException("Header info is not PGMF.");
                    }

                    double initialHeight = 0d;
                    int recordCount;
                    // In block 1010 the code skips a UInt32, reads a 34-byte UTF-16 name (at most
                    // 17 characters), skips two Int32 and two doubles, then reads the starting
                    // altitude as a float. If the block is missing, the altitude stays 0.
                    if (FindSegment(fs, rd, 1010, out recordCount))
                    {
                        rd.ReadUInt32();
                        Name = ReadString(rd.ReadBytes(34));
                        rd.ReadInt32();
                        rd.ReadInt32();
                        rd.ReadDouble();
                        rd.ReadDouble();
                        initialHeight = rd.ReadSingle();
                    }

                    // Each record holds two floats, a segment length and a slope in percent.
                    // Altitude changes by slope/100 × length, so a 200 m segment at 5 adds 10 m,
                    // and distance accumulates the lengths.
                    if (FindSegment(fs, rd, 1020, out recordCount))
                    {
                        GeometryPoints = new List<dravivioRouteGeometryPoint>(recordCount);
                        double currentDistance = 0d;
                        double currentAltitude = initialHeight;
                        for (int i = 0; i < recordCount; i++)
                        {
                            float segmentLength = rd.ReadSingle();
                            float segmentSlope = rd.ReadSingle();

                            // Negative lengths are clamped to zero. This keeps cumulative distance
                            // from decreasing; the slope then adds no altitude for that record.
                            if (segmentLength < 0f)
                            {
                                segmentLength = 0;
                            }

                            currentDistance += segmentLength;

                            double altitudeDifference = (segmentSlope / 100.0f) * segmentLength;
                            currentAltitude += altitudeDifference;

                            // Before the first record that moves past distance 0, a starting point
                            // (0, initial height) is inserted, so the profile begins at the
                            // origin. A leading zero-length record already lands at distance 0, so
                            // it gets no extra point.
                            if (GeometryPoints.Count == 0 && currentDistance > 0d)
                            {
                                GeometryPoints.Add(new dravivioRouteGeometryPoint()
                                {
                                    Distance = 0d,
                                    Altitude = initialHeight,
                                });
                            }

                            GeometryPoints.Add(new dravivioRouteGeometryPoint()
                            {
                                Distance = currentDistance,
                                Altitude = currentAltitude
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors part-way leave whatever was assigned before the failure, such as Name or
                // a partly filled GeometryPoints list.
                log.Error("LoadPgmf file:" + file, ex);
            }
        }

        private void LoadRlv(FileInfo file)
        {
            if (file == null || !file.Exists) return;

            float frameRate = 0f;

            try
            {
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader rd = new BinaryReader(fs))
                {
                    if (2000 != rd.ReadInt16())
                    {
                        throw new ArgumentException("Header info is not RLV.");
                    }

                    int recordCount;
                    if (FindSegment(fs, rd, 2010, out recordCount))
                    {
                        // Block 2010 holds a 522-byte UTF-16 video file name (261 characters),
                        // then the frame rate as a float, then a float and an Int32 that are
                        // skipped.
                        VideoFileName = ReadString(rd.ReadBytes(522));
                        frameRate = rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadInt32();
                    }

                    // Each record holds a UInt32 frame number and a float value. Distance grows by
                    // (frames since the previous record) × the previous record's value. For
                    // example, frame 0 with value 8, then frame 50, gives 50 × 8 = 400. The first
                    // record's distance is therefore always 0.
                    if (FindSegment(fs, rd, 2020, out recordCount))
                    {
                        VideoPoints = new List<dravivioRouteVideoPoint>(recordCount);
                        double currentDistance = 0d;
                        uint previousFrame = 0;
                        double currentVelocity = 0d;
                        for (int i = 0; i < recordCount; i++)
                        {
                            uint frameNO = rd.ReadUInt32();
                            // Video time in seconds is the frame number divided by the frame rate
                            // read from block 2010. For example, frame 250 at 25 fps is 10 s.
                            double videoTime = frameNO / (double)frameRate;

                            currentDistance += (frameNO - previousFrame) * currentVelocity;

                            double velocity = rd.ReadSingle();
                            currentVelocity = velocity;
                            
                            VideoPoints.Add(new dravivioRouteVideoPoint()
                            {
                                Distance = currentDistance,
                                VideoTime = videoTime
                            });
                            previousFrame = frameNO;
                        }

                        // When the video distance total differs from the geometry total by 0.1 or
                        // more, every point after the first is scaled by their ratio. For example,
                        // geometry 1000 against video 800 gives a factor of 1.25, so 400 becomes
                        // 500. Index 0 is skipped because it is always 0.
                        double totalRealDistance = GeometryPoints[GeometryPoints.Count - 1].Distance;
                        if (Math.Abs(totalRealDistance - currentDistance) >= .1)
                        {
                            double comparisonPercent = totalRealDistance / currentDistance;
                            for (int i = 1; i < VideoPoints.Count; i++)
                            {
                                VideoPoints[i].Distance = VideoPoints[i].Distance * comparisonPercent;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadRlv file:" + file, ex);
            }
        }

        /// <summary>
        /// Block headers start at offset 8. Each header is 12 bytes: Int16 block id, Int16 group,
        /// Int32 record count and Int32 record length. A non-matching block is skipped by count ×
        /// length bytes. On a match, the stream sits at the block's first record and the count is
        /// returned. Every call rescans from offset 8, so blocks can be looked up in any order.
        /// </summary>
        private bool FindSegment(FileStream fs, BinaryReader rd, Int16 requiredBlockInfo, out int recCount)
        {
            fs.Seek(8, SeekOrigin.Begin);
            while (fs.Position < fs.Length - 1)
            {
                Int16 blockInfo = rd.ReadInt16();
                Int16 groupInfo = rd.ReadInt16();
                recCount = rd.ReadInt32();
                int recLength = rd.ReadInt32();

                if (blockInfo == requiredBlockInfo)
                {
                    return true;
                }
                else
                {
                    fs.Seek(recCount * recLength, SeekOrigin.Current);
                }
            }

            recCount = 0;
            return false;
        }

        /// <summary>
        /// The bytes are decoded as UTF-16 little-endian, and the fixed-width field is cut at the
        /// first NUL character, which drops the padding.
        /// </summary>
        private static string ReadString(Byte[] bytes)
        {
            String val = Encoding.Unicode.GetString(bytes);
            if (val.Contains("\0"))
            {
                val = val.Substring(0, val.IndexOf('\0'));
            }
            return val;
        }
    }
}
