/*
 * Parses Intel HEX text into contiguous memory blocks and records the highest data end address.
 * Every constructor except the block one ends in the string-array Initialize. That method keeps
 * the raw lines and parses each colon line as an IntelHexRecord. It tracks a base from extended
 * segment or linear records and adds it to each data record's 16-bit address. A data record
 * starting past the current block's end plus one opens a new block. Otherwise its bytes are
 * written into the current block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{

    public class IntelHexData
    {
        #region Constants

        /// <summary>
        /// Record type that contains data
        /// </summary>
        public const byte DATA_RECORD = 0x00;

        /// <summary>
        /// Record type that indicates the end of the file
        /// </summary>
        public const byte EOF_RECORD = 0x01;

        /// <summary>
        /// Record type that indicates an extended segment address
        /// </summary>
        public const byte EXT_SEG_ADDR_RECORD = 0x02;

        /// <summary>
        /// Record type that contains a start segment address.
        /// </summary>
        public const byte START_SEG_ADDR_RECORD = 0x03;

        /// <summary>
        /// Record type that contains an extended linear address.
        /// </summary>
        public const byte EXT_LINEAR_ADDR_RECORD = 0x04;

        /// <summary>
        /// Record type that conatins a 32 bit linear start address.
        /// </summary>
        public const byte START_LINEAR_ADDR_RECORD = 0x05;

        /// <summary>
        /// Used as chunkSize when Initialize receives a memorySize of zero.
        /// </summary>
        private const int CHUNK_SIZE = 0x1000;

        #endregion

        #region Properties

        /// <summary>
        /// Set from the baseAddress argument, which every constructor here passes as zero.
        /// </summary>
        public long BaseAddress { get; protected set; }

        public long EndingAddress { get; protected set; }

        /// <summary>
        /// While parsing, this holds the current base from extended address records. It stays -1
        /// only if no line starts with a colon.
        /// </summary>
        public long StartingAddress { get; protected set; }

        protected IntelHexBlock[] mBlocks;
        public IntelHexBlock[] Blocks
        { get { return mBlocks; } }

        public String Name { get; set; }

        /// <summary>
        /// Kept so that FileOperations can rebuild a flat binary from the original lines through
        /// IntelHex2BinConverter.
        /// </summary>
        private string[] _RawDataArray;
        /// <summary>
        /// Gives access to the raw hex strings parsed from the file.
        /// </summary>
        public string[] RawDataArray
        {
            get { return _RawDataArray; }
        }

        public bool ZipFile { get; set; }


        #endregion

        #region Constructors

        /// <summary>
        /// Wraps an existing block without parsing, so RawDataArray and the address properties keep
        /// their defaults.
        /// </summary>
        public IntelHexData(IntelHexBlock block)
        {
            mBlocks = new IntelHexBlock[] { block };
        }

        /// <summary>
        /// Creates an IntelHexData file from a file by streaming it.
        /// </summary>
        public IntelHexData(FileInfo file)
        {
            // The whole file is read into memory before parsing, and the reader is closed here.
            // The Stream constructor below does not close its reader.
            StreamReader rdr = file.OpenText();
            Initialize(rdr, 0x00, 0x00);
            rdr.Close();
            rdr.Dispose();
        }

        /// <summary>
        /// Creates an IntelHexData file by using a stream.
        /// </summary>
        public IntelHexData(Stream strm)
        {
            StreamReader rdr = new StreamReader(strm, Encoding.UTF8);
            Initialize(rdr, 0x00, 0x00);
        }

        /// <summary>
        /// Creates an IntelHexData file from an array of bytes.
        /// </summary>
        /// <param name="data">A byte array of data which should be an IntelHex file.</param>
        public IntelHexData(byte[] data)
        {
            // The bytes are decoded as UTF-8, which covers the ASCII text of an Intel HEX file.
            string strValue = Encoding.UTF8.GetString(data);
            Initialize(strValue, 0x00, 0x00);
        }

        public IntelHexData(string data)
        {
            Initialize(data, 0x00, 0x00);
        }

        private void Initialize(StreamReader rdr, long baseAddress, int memorySize)
        {
            string line = rdr.ReadToEnd();
            this.Initialize(line, baseAddress, memorySize);
        }

        /// <summary>
        /// Creates an IntelHexData file from an array of strings representing raw intelHex data
        /// </summary>
        public IntelHexData(String[] lines)
        {
            Initialize(lines, 0x00, 0x00);
        }

        private void Initialize(String data, long baseAddress, int memorySize)
        {
            // All three line-ending styles are accepted, and RemoveEmptyEntries drops blank lines.
            String[] Lines = data.Split(new String[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            Initialize(Lines, baseAddress, memorySize);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sums the block lengths, so gaps between blocks are not counted. For example, blocks of
        /// 16 and 32 bytes give 48.
        /// </summary>
        public int TotalBytes
        {
            get
            {
                int iRetVal = 0;
                for (int i = 0; i < this.Blocks.Length; i++)
                {
                    iRetVal += this.Blocks[i].Data.Length;
                }
                return iRetVal;
            }
        }

        protected virtual void Initialize(String[] hexData, long baseAddress, int memorySize)
        {
            long iAddr = 0;
            long intEndAddr = 0;
            long chunkSize = 0;
            List<IntelHexBlock> blocks = new List<IntelHexBlock>();
            bool NewBlock = false;
            IntelHexBlock block = null;


            _RawDataArray = hexData;

            BaseAddress = baseAddress;
            StartingAddress = -1;
            if (memorySize == 0)
            {
                chunkSize = CHUNK_SIZE;
            }
            else
            {
                chunkSize = memorySize;
            }


            for (int i = 0; i < hexData.Length; i++)
            {
                String line = hexData[i];
                // Lines without a leading colon are skipped here, whereas IntelHex2BinConverter
                // returns null for them.
                if (line.StartsWith(":"))
                {
                    IntelHexRecord rec = new IntelHexRecord(line);

                    if (StartingAddress < 0)
                        StartingAddress = 0;

                    switch (rec.RecordType)
                    {
                        case IntelHexData.DATA_RECORD:
                            {
                                // The int cast limits the base to 32 bits before the record offset
                                // is added. For example, base 0x00010000 plus 0x0010 gives
                                // 0x00010010.
                                iAddr = (int)StartingAddress + rec.Address;
                                intEndAddr = iAddr + rec.Data.Length - 1;

                                if (blocks.Count == 0)
                                {
                                    NewBlock = true;
                                }
                                else
                                {
                                    // Only a gap starts a new block. A record at or before the
                                    // current end is written into the current block, and
                                    // overlapping bytes overwrite. An address below the block
                                    // start makes AddData throw.
                                    if (iAddr > (block.EndAddress + 1))
                                    {
                                        NewBlock = true;
                                    }
                                    else
                                    {
                                        NewBlock = false;
                                    }
                                }
                                if (NewBlock)
                                {
                                    block = new IntelHexBlock(iAddr);
                                    blocks.Add(block);
                                }
                                block.AddData(iAddr, rec.Data);
                            }
                            break;
                        case IntelHexData.EXT_SEG_ADDR_RECORD:
                            {
                                // Segment base: the two data bytes form a big-endian value that is
                                // shifted left by 4, so 0x1000 gives 0x10000.
                                StartingAddress = (long)(rec.Data[1] + (rec.Data[0] * 256)) << 4;
                            }
                            break;
                        case IntelHexData.EXT_LINEAR_ADDR_RECORD:
                            {
                                // Linear base: the big-endian value is shifted left by 16, so
                                // 0x0001 gives 0x10000.
                                StartingAddress = (long)(rec.Data[1] + (rec.Data[0] * 256)) << 16;
                            }
                            break;
                    }

                    // intEndAddr keeps the last data record's value across other record types, so
                    // EndingAddress ends as the highest last-byte address of any data record.
                    if (intEndAddr > this.EndingAddress)
                    {
                        this.EndingAddress = intEndAddr;
                    }
                }
            }
            this.mBlocks = blocks.ToArray();
        }

        #endregion
    }
}
