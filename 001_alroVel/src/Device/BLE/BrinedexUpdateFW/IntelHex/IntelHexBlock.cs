/*
 * Holds one contiguous run of memory as a start address plus a byte array whose length fixes the
 * end address. AddData writes bytes at an absolute address and grows the array when the write
 * reaches past the current end. The one-argument overload appends directly after EndAddress.
 */
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    public class IntelHexBlock
    {
        private byte[] mbData;
        private long mlStartAddress = -1;

        public IntelHexBlock(long startAddress)
        {
            mlStartAddress = startAddress;
            mbData = new byte[0];
        }
        public IntelHexBlock(long startAddress, byte[] data)
        {
            mlStartAddress = startAddress;
            mbData = data;
        }

        public void AddData(byte[] data)
        {
            AddData(this.EndAddress + 1, data);
        }
        public void AddData(long startAddress, byte[] data)
        {
            long fileEndAddress = startAddress + data.Length - 1;
            // The array only grows, and any skipped bytes stay zero. Example: start 0x100 with 16
            // bytes written at 0x110 gives a size of 0x20. An address below StartAddress gives a
            // negative offset, which makes Array.Copy throw.
            if ((fileEndAddress - this.StartAddress) + 1 > mbData.Length)
            {
                byte[] NewData = new byte[(fileEndAddress - this.StartAddress) + 1];
                mbData.CopyTo(NewData, 0);
                mbData = NewData;
            }

            Array.Copy(data, 0, mbData, startAddress - this.StartAddress, data.Length);
        }
        public byte[] Data
        {
            get
            {
                return mbData;
            }
        }
        public long EndAddress
        {
            get
            {
                // For an empty block this is StartAddress - 1, so Size is 0.
                return StartAddress + Data.Length - 1;
            }

        }
        public long StartAddress
        {
            get
            {
                return mlStartAddress;
            }
        }

        public int Size
        {
            get { return (int)((EndAddress - StartAddress) + 1); }
        }

    }
}
