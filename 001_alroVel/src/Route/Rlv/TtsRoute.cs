/*
 * Reads a binary file of 14-byte header records, each followed by a data record, and fills the
 * route name, product, video details, geometry points and video points. LoadContent splits the
 * stream into a list of raw records. ParseContent then walks that list: it derives a key from each
 * header and XORs the following data with it, and it uses the header's tag to treat the data as a
 * string, a CRC, an image or a block. Block data is passed on to readers for profile, GPS and
 * distance-to-frame data. GPS data is only merged when ProgramData has already set GeometryPoints,
 * since the merge skips a null list. Load logs any error instead of throwing, so callers must
 * check IsLoaded.
 */
using alroVel.Route.RoutePoint;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace alroVel.Route.Rlv
{
    public class TtsRoute
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        // Placeholder for the file format key.
        private static int[] key = new int[]
    {
        0,
        0
    };

        /// <summary>
        /// Block tags are read from bytes 2–3 of a header. Any tag not handled by ParseContent is
        /// cast to this type, so values outside the named members can occur and are logged as
        /// unidentified.
        /// </summary>
        private enum BlockType
        {
            Unknown = -1,

            ProgramData = 1032,
            DistanceFrame = 5020,
            GpsData = 5050,
            GeneralInfo = 1031,
            TrainingType = 5010,

            SegmentInfo = 1041,
            SegmentRange = 1050,

            VideoInfoHeader = 5000,
            VideoInfo = 2010
        }

        /// <summary>
        /// Chosen from each header's tag, this decides how the next data record is handled;
        /// Nonprintable data is decrypted and then ignored.
        /// </summary>
        private enum DataType
        {
            Nonprintable = 0,
            Block = 1,
            String = 2,
            Image = 3,
            Crc = 4
        }

        /// <summary>
        /// A string's type is the current block type plus the id in the string header's bytes 0–1.
        /// For example, id 2 after a block tagged 5000 gives 5002, VideoFileName.
        /// </summary>
        private enum StringType
        {
            RouteName = 1001,
            RouteDescription = 1002,

            SegmentName = 1041,
            SegmentDescription = 1042,

            Company = 2001,
            Serial = 2004,
            Time = 2005,
            Link = 2007,

            Product = 5001,
            VideoFileName = 5002,
            VideoDescription = 5003,

            Infobox1 = 6001
        }

        /// <summary>
        /// Holds raw records in file order, a header followed by its data. It is filled by
        /// LoadContent and set to null at the end of ParseContent.
        /// </summary>
        private List<byte[]> _content;

        public TtsRoute() { }
        public string Name { get; private set; }
        public string Product { get; private set; }
        public bool ProductRequiresLicence { get; private set; }

        public List<dravivioRouteGeometryPoint> GeometryPoints { get; private set; }
        public string VideoFileName { get; private set; }
        public string VideoDescription { get; private set; }
        public List<dravivioRouteVideoPoint> VideoPoints { get; private set; }

        /// <summary>
        /// Name, geometry and video points must all be present; the product and video name are not
        /// checked.
        /// </summary>
        public bool IsLoaded { get { return !string.IsNullOrEmpty(Name) && GeometryPoints != null && GeometryPoints.Count > 0 && VideoPoints != null && VideoPoints.Count > 0; } }

        /// <summary>
        /// A null or missing file leaves every property unset. After an exception, properties
        /// already parsed stay set, so IsLoaded decides whether the result can be used.
        /// </summary>
        public void Load(FileInfo file)
        {
            if (file == null || !file.Exists)
                return;
            if (log.IsDebugEnabled) log.Debug("Loading file: " + file);
            try
            {
                LoadContent(file);
                ParseContent();
            }
            catch (Exception e)
            {
                log.Error("Error when loading file:" + file, e);
            }
        }

        /// <summary>
        /// Reads 2 bytes at a time. If IsHeader accepts them they start a header and the remaining
        /// 12 bytes are read; the data length is the product of the uint32 values at offsets 6 and
        /// 10, e.g. 4 × 3 = 12. Otherwise the 2 bytes are the start of the data announced by the
        /// previous header. The loop ends when fewer than 2 bytes remain.
        /// </summary>
        private void LoadContent(FileInfo file)
        {
            _content = new List<byte[]>();

            byte[] hd = new byte[2];
            int datalength = -1;
            int bytes = 0;

            using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                while (true)
                {
                    if (!ReadData(fs, hd, null)) return;
                    if (IsHeader(hd))
                    {
                        var header = new byte[14];
                        if (log.IsDebugEnabled) log.Debug("LoadContent bytes: " + (bytes += 14));
                        if (ReadData(fs, header, hd))
                        {
                            _content.Add(header);
                            datalength = (int)(BitConverter.ToUInt32(header, 6) * BitConverter.ToUInt32(header, 10));
                        }
                        else
                            throw new ArgumentException("Cannot read header");
                        // A length of 0 or 1 cannot be recognised by the 2-byte peek, so that data
                        // is read at once, possibly as an empty array.
                        if (datalength < 2)
                        {
                            // more headers without data, write empty data
                            var data = new byte[datalength];
                            if (log.IsDebugEnabled) log.Debug("LoadContent bytes: " + (bytes += datalength));
                            if (ReadData(fs, data, null))
                                _content.Add(data);
                            else
                                throw new ArgumentException(string.Format("Cannot read {0}b data", datalength));
                            datalength = -1;
                        }
                    }
                    else
                    {
                        // Data is only accepted right after a header that announced at least 2
                        // bytes; resetting datalength to -1 after each record enforces one data
                        // record per header.
                        if (datalength < 2)
                            throw new ArgumentException(string.Format("Data not allowed, header {0}", BitConverter.ToUInt16(hd, 0)));

                        var data = new byte[datalength];
                        if (log.IsDebugEnabled) log.Debug("LoadContent bytes: " + (bytes += datalength));
                        if (ReadData(fs, data, hd))
                            _content.Add(data);
                        else
                            throw new ArgumentException(string.Format("Cannot read {0}b data", datalength));
                        datalength = -1;
                    }
                }
            }
        }

        /// <summary>
        /// When copyPre is given, its 2 bytes fill the start of the buffer and only the rest comes
        /// from the stream. The result is true only if a single Read returns exactly the missing
        /// count.
        /// </summary>
        private bool ReadData(FileStream fs, byte[] buffer, byte[] copyPre)
        {
            int dataRead = 0;
            if (copyPre != null)
            {
                buffer[0] = copyPre[0];
                buffer[1] = copyPre[1];
                dataRead = 2;
            }
            return fs.Read(buffer, dataRead, buffer.Length - dataRead) == buffer.Length - dataRead;
        }

        /// <summary>
        /// A record counts as a header when its first 16-bit value is at most 20. ParseContent
        /// applies the same test to stored records to tell headers from data.
        /// </summary>
        private static bool IsHeader(byte[] buffer)
        {
            if (buffer.Length < 2)
                return false;
            return BitConverter.ToUInt16(buffer, 0) <= 20;
        }

        /// <summary>
        /// The base key is derived once. Each header is XORed with it to make a per-record key,
        /// which decrypts only the next data record and is then cleared. LoadContent ensures every
        /// data record follows a header.
        /// </summary>
        private void ParseContent()
        {
            int[] key1 = RehashKey(key, 17);
            int[] key2 = null;

            BlockType blockType = BlockType.Unknown;
            int version = -1;
            int stringType = -1;
            DataType dataType = DataType.Block;

            int byteCount = 0;
            foreach (var data in _content)
            {
                byteCount += data.Length;

                if (IsHeader(data))
                {
                    if (log.IsDebugEnabled)
                    {
                        var msg = string.Format("Parsing header {0} [{1}]: {2}.{3} v{4} {5}x{6}",
                            byteCount - data.Length, BitConverter.ToString(data), BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), BitConverter.ToUInt16(data, 4), BitConverter.ToUInt32(data, 6), BitConverter.ToUInt32(data, 10));
                        log.Debug(msg);
                    }

                    key2 = EncryptHeader(ByteToIntArray(data), key1);

                    // Tags 121 (end of file) and 120 (image info) keep Nonprintable, so their data
                    // is decrypted but not used.
                    dataType = DataType.Nonprintable;
                    ushort tag = BitConverter.ToUInt16(data, 2);
                    switch (tag)
                    {
                        case 121: // if EOF
                            break;
                        case 10: // if NEXT_IS_CRC
                            dataType = DataType.Crc;
                            break;
                        case 110: // if TEXT_INFO || TEXT_AREA
                            dataType = DataType.String;
                            stringType = BitConverter.ToUInt16(data, 0);
                            break;
                        case 120: // if IMAGE_INFO
                            // The 1000 offset marks image ids; it is removed again when an image
                            // is logged.
                            stringType = BitConverter.ToUInt16(data, 0) + 1000;
                            break;
                        case 122: // if IMAGE_AREA
                            dataType = DataType.Image;
                            break;
                        default:
                            // Block type and version persist for the string headers that follow,
                            // so string types and the licence check refer to the latest block.
                            dataType = DataType.Block;
                            blockType = (BlockType)tag;
                            version = BitConverter.ToUInt16(data, 4);
                            if (log.IsDebugEnabled) log.Debug("block type: " + blockType + ", version: " + version);
                            stringType = -1;
                            break;
                    }
                    continue;
                }

                var buffer = IntToByteArray(DecryptData(ByteToIntArray(data), key2));
                key2 = null;

                log.Debug("Parsing data " + dataType);

                string str = null;
                switch (dataType)
                {
                    case DataType.Crc:
                        break;
                    case DataType.Image:
                        if (log.IsDebugEnabled) log.Debug("[" + blockType + "." + (stringType - 1000) + "]");
                        break;
                    case DataType.String:
                        // The sum of the block tag and the string id is cast straight to
                        // StringType; a sum without a named member just matches no case below.
                        StringType strType = (StringType)blockType + stringType;

                        // Decodes the text as UTF-16, two bytes per character in the machine's
                        // byte order, as BitConverter.ToChar reads them.
                        var sb = new StringBuilder(buffer.Length / 2);
                        for (int i = 0; i < buffer.Length; i += 2)
                        {
                            sb.Append(BitConverter.ToChar(buffer, i));
                        }
                        str = sb.ToString();
                        if (log.IsDebugEnabled) log.Debug("[" + strType + ": " + str + "]");

                        switch (strType)
                        {
                            case StringType.RouteName:
                                Name = str;
                                break;
                            case StringType.Product:
                                Product = str;
                                // The licence flag depends on the version of the block that holds
                                // the product string.
                                ProductRequiresLicence = (version >= 1108);
                                break;
                            case StringType.VideoFileName:
                                VideoFileName = str;
                                break;
                            case StringType.VideoDescription:
                                VideoDescription = str;
                                break;
                        }
                        break;
                    case DataType.Block:
                        blockProcessing(blockType, version, buffer);
                        break;
                }
            }
            _content = null;
        }

        /// <summary>
        /// Segment and video-info blocks are recognised but skipped; other unknown tags are only
        /// logged.
        /// </summary>
        private void blockProcessing(BlockType blockType, int version, byte[] data)
        {
            switch (blockType)
            {
                case BlockType.ProgramData:
                    ProgramData(version, data);
                    break;
                case BlockType.DistanceFrame:
                    DistanceFrameData(version, data);
                    break;
                case BlockType.GpsData:
                    GpsData(version, data);
                    break;
                case BlockType.GeneralInfo:
                    GeneralInfo(version, data);
                    break;
                case BlockType.TrainingType:
                    TrainingType(version, data);
                    break;
                case BlockType.SegmentInfo:
                case BlockType.SegmentRange:
                case BlockType.VideoInfo:
                    break;
                default:
                    log.Debug("Unidentified block type " + blockType);
                    break;
            }
        }

        /// <summary>
        /// Each 6-byte record holds a signed grade in hundredths (bytes 0–1) and an unsigned
        /// segment length in hundredths (bytes 2–3); bytes 4–5 are not read. Altitude starts at 0
        /// and rises by length × grade / 100. For example, raw values 250 and 10000 give grade 2.5
        /// and length 100, so the point at distance 100 has altitude 2.5. Each call replaces
        /// GeometryPoints.
        /// </summary>
        private void ProgramData(int version, byte[] data)
        {
            if (data.Length % 6 != 0)
                throw new ArgumentException("ProgramData wrong data length: " + data.Length);

            int points = data.Length / 6;
            if (log.IsDebugEnabled) log.Debug("[points: " + points + ", format: dist/slope/alt]");
            double distance = 0;
            double altitude = 0;

            double accAltitude = altitude;

            GeometryPoints = new List<dravivioRouteGeometryPoint>(points + 1);

            for (int i = 0; i < points; i++)
            {
                double grade = BitConverter.ToInt16(data, i * 6) / 100.0;
                double dist = BitConverter.ToUInt16(data, i * 6 + 2) / 100.0;
                double slope = dist * (grade / 100.0);

                accAltitude += slope;
                distance += dist;
                if (log.IsDebugEnabled) log.Debug(String.Format("[{0}/{1}/{2}]", distance, grade, accAltitude));

                // A start point at distance 0 is added only when the first segment has a length,
                // so the profile begins at the origin.
                if (i == 0 && dist > 0)
                    GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 0, Altitude = altitude });

                GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = distance, Altitude = accAltitude });
            }
        }

        /// <summary>
        /// Each 16-byte record is an unsigned distance in hundredths followed by three floats:
        /// latitude, longitude and altitude. These points are merged into the existing
        /// GeometryPoints, which gives them coordinates and shifts their relative altitudes by the
        /// first GPS altitude.
        /// </summary>
        private void GpsData(int version, byte[] data)
        {
            if (data.Length == 0) return;

            if (data.Length % 16 != 0)
                throw new ArgumentException("GpsData wrong data length: " + data.Length);

            int points = data.Length / 16;
            if (log.IsDebugEnabled) log.Debug("[points: " + points + ", format: dist/alt lat/lon]");

            List<dravivioRouteGeometryPoint> list = new List<dravivioRouteGeometryPoint>(points);
            for (int i = 0; i < points; i++)
            {
                double distance = BitConverter.ToUInt32(data, i * 16) / 100.0;
                float lat = BitConverter.ToSingle(data, i * 16 + 4);
                float lon = BitConverter.ToSingle(data, i * 16 + 8);
                double alt = BitConverter.ToSingle(data, i * 16 + 12);
                if (log.IsDebugEnabled) log.Debug(String.Format("[{0}/{1} {2}/{3}]", distance, alt, lat, lon));
                list.Add(new dravivioRouteGeometryPoint { Distance = distance, Latitude = lat, Longitude = lon, Altitude = alt });
            }

            RlvLoader.FillGpxToRoute(GeometryPoints, list);
        }

        /// <summary>
        /// Each 8-byte record is an unsigned distance in hundredths followed by a frame number. No
        /// frame rate is stored, so it is estimated as the last frame divided by the number of
        /// records.
        /// </summary>
        private void DistanceFrameData(int version, byte[] data)
        {
            if (data.Length % 8 != 0)
                throw new ArgumentException("VideoSyncData wrong data length: " + data.Length);

            int points = data.Length / 8;
            var lastFrame = BitConverter.ToUInt32(data, data.Length - 4);
            if (log.IsDebugEnabled) log.Debug(String.Format("[points: {0}, last dist/frame: {1}/{2}]", points, BitConverter.ToUInt32(data, data.Length - 8) / 100.0, lastFrame));

            // Estimates between 30 and 100 are halved, and those of 100 or more are divided by 10.
            // For example, 1000 records ending at frame 50000 give 50, which becomes 25; a record
            // at frame 750 then maps to VideoTime 30.
            var frameRate = (double)lastFrame / (double)points;
            if (frameRate > 30.0 && frameRate < 100.0)
                frameRate = frameRate / 2.0;
            else if (frameRate >= 100.0)
                frameRate = frameRate / 10.0;
            log.Info("Frame rate: " + frameRate);

            VideoPoints = new List<dravivioRouteVideoPoint>(points);
            for (int i = 0; i < points; i++)
            {
                double dist = BitConverter.ToUInt32(data, i * 8) / 100.0;
                double video = BitConverter.ToUInt32(data, i * 8 + 4) / frameRate;

                VideoPoints.Add(new dravivioRouteVideoPoint { Distance = dist, VideoTime = video });
            }
        }

        /// <summary>
        /// Byte 0 gives the program kind and byte 1 the scale. Any pair other than slope/distance
        /// throws, which stops parsing of the remaining records, and Load only logs the exception.
        /// </summary>
        private void GeneralInfo(int version, byte[] data)
        {
            string program;
            string scale;

            switch (data[0])
            {
                case 0:
                    program = "slope";
                    break;
                case 1:
                    program = "watt";
                    break;
                case 2:
                    program = "heartRate";
                    break;
                default:
                    program = data[0].ToString();
                    break;
            }

            switch (data[1])
            {
                case 0:
                    scale = "distance";
                    break;
                case 1:
                    scale = "time";
                    break;
                default:
                    scale = data[1].ToString();
                    break;
            }
            if (log.IsDebugEnabled) log.Debug("[program type] " + program + "/" + scale);
            if (program != "slope" || scale != "distance")
                throw new ArgumentException("Only slope/distance files are supported: " + program + "/" + scale);
        }

        /// <summary>
        /// Only logs the training type, read from byte 5 when the block version is at least 1004.
        /// </summary>
        private void TrainingType(int version, byte[] data)
        {
            if (version >= 1004)
            {
                switch (data[5])
                {
                    case 1:
                        log.Debug("[training type] RLV");
                        return;
                    case 2:
                        log.Debug("[training type] ERGO");
                        return;
                }
            }
            if (log.IsDebugEnabled) log.Debug("[training type] unknown " + data[5] + "." + version);
        }

        /// <summary>
        /// Joins each pair of source values into one 16-bit value (first + 256 × second). Both
        /// bytes of each value are XORed with a counter that starts at a fixed constant plus seed
        /// and rises by one per byte, and the two bytes are then swapped. The result has half as
        /// many entries as source.
        /// </summary>
        private static int[] RehashKey(int[] source, int seed)
        {
            char[] chars = new char[source.Length / 2];
            for (int i = 0; i < chars.Length; ++i)
                chars[i] = (char)(source[2 * i] + 256 * source[2 * i + 1]);

            int counter = 1000170181 + seed;
            for (int i = 0; i < chars.Length; ++i)
            {
                char ch = chars[i];
                byte low = (byte)((ch & 0xFF) ^ counter++);
                byte high = (byte)((ch >> 8) ^ counter++);
                chars[i] = (char)((low << 8 | high) & 0xFFFF);
            }

            var result = new int[chars.Length];
            for (int i = 0; i < result.Length; ++i)
                result[i] = chars[i];
            return result;
        }

        /// <summary>
        /// The result is as long as the key. Header bytes are reused cyclically if the key is
        /// longer, so entry i is header[i mod header length] XOR key[i].
        /// </summary>
        private static int[] EncryptHeader(int[] header, int[] key2)
        {
            var result = new int[key2.Length];
            int headerIndex = 0;
            for (int keyIndex = 0; keyIndex < key2.Length; ++keyIndex)
            {
                result[keyIndex] = header[headerIndex] ^ key2[keyIndex];
                if (headerIndex++ >= header.Length - 1)
                    headerIndex = 0;
            }
            return result;
        }

        /// <summary>
        /// XORs each data byte with the key, cycling through it; with a key of length 3, data index
        /// 4 uses key[1].
        /// </summary>
        private static int[] DecryptData(int[] data, int[] dataKey)
        {
            var result = new int[data.Length];
            int keyIndex = 0;
            for (int index = 0; index < data.Length; ++index)
            {
                result[index] = dataKey[keyIndex] ^ data[index];
                if (keyIndex++ >= dataKey.Length - 1)
                    keyIndex = 0;
            }
            return result;
        }

        private static int[] ByteToIntArray(byte[] a)
        {
            return Array.ConvertAll(a, c => (int)c);
        }

        /// <summary>
        /// The byte cast keeps only the low 8 bits, so key values wider than a byte affect the
        /// output only through their low byte.
        /// </summary>
        private static byte[] IntToByteArray(int[] a)
        {
            return Array.ConvertAll(a, c => (byte)c);
        }
    }
}
